/*
 * Holds one discount entry: a name and its price as text.
 */
namespace Ride.module.order.model
{
    public class DiscountDetail
    {
        public string name { get; set; }
        public string price { get; set; }
    }
}
