/*
 * Stores a count, an amount and a rate as plain float properties. Its getters pass count and
 * amount through DecimalUtils.Trim with 2 places and the rate with 4; setDiscountRate writes the
 * rate.
 */
using Ride.util;

namespace Ride.module.promotion.promotionactivity;

public class FullFold
{
    public void setCount(float count)
    {
        this.count = count;
    }

    public float getCount()
    {
        return DecimalUtils.Trim(this.count, 2);
    }
    public float getAmount()
    {
        return DecimalUtils.Trim(this.amount, 2);
    }
    public void setDiscountRate(float discountRate)
    {
        this.rate = discountRate;
    }

    public float getValue()
    {
        return DecimalUtils.Trim(this.rate, 4);
    }
    public float count
    {
        get; set;
    }
    public float amount
    {
        get; set;
    }
    public float rate
    {
        get; set;
    }
}
