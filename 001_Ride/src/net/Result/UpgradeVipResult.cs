/*
 * Models a VIP upgrade reply whose result is a PayOrder with merchant, fee, pay method and number
 * fields, all strings.
 */
using Ride.net.Result;

namespace Ride.net.result
{
    public class UpgradeVipResult : BaseResult
    {
        public PayOrder result { get; set; }

        public UpgradeVipResult()
        {
        }
    }

    public class PayOrder
    {
        public string fee_rate { get; set; }

        public string mch_id { get; set; }

        public string mch_type { get; set; }

        public string fee { get; set; }

        public string pay_method { get; set; }

        public string auth_code { get; set; }

        public string no { get; set; }
    }
}
