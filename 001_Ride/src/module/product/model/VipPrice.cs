using Ride.util;

namespace Ride.module.product.model
{
    /// <summary>
    /// One member price level of a product. index is the member's vip_price_index, starting at 1.
    /// </summary>
    public class VipPrice
    {
        public int index { get; set; }
        public string price { get; set; }

        public float GetPrice()
        {
            return DecimalUtils.Trim(price, 2);
        }

        public VipPrice Copy()
        {
            return new VipPrice { index = index, price = price };
        }
    }
}
