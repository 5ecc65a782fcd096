/*
 * Pairs a trade bonus amount with a reduced price as two floats. copy returns a new instance with
 * the same two values, so changes to one instance don't touch the other.
 */
namespace Ride.module.promotion.model
{
    public class BonusTrade
    {
        public float trade_bonus { get; set; }
        public float reduce_price { get; set; }

        public BonusTrade copy() {
            return new BonusTrade() {
                trade_bonus = trade_bonus, reduce_price = reduce_price
            };
        }

        public BonusTrade()
        {
        }

        public BonusTrade(float bonus, float price)
        {
            trade_bonus = bonus;
            reduce_price = price;
        }

    }
}
