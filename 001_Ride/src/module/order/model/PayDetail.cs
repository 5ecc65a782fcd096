/*
 * Holds one payment line: its method and amount as text.
 */
namespace Ride.module.order.model
{
    public class PayDetail
    {
        public string pay_method { get; set; }
        public string price { get; set; }
    }
}
