/*
 * Scan payment response holding pay number, method, price and discount as strings, plus an
 * optional nested FeeInfo.
 */
namespace Ride.net.result
{
    public class MicroPayResult : Ride.net.Result.BaseResult
    {
        /// <summary>
        /// 支付宝
        /// </summary>
        public FeeInfo fee_info { get; set; }
        public string pay_no { get; set; }
        public string pay_method { get; set; }
        public string price { get; set; }
        public string first_no { get; set; }
        /// <summary>
        /// 微信支付时候用到
        /// </summary>
        public string openid { get; set; }
        public string discount_price { get; set; }
    }

    /// <summary>
    /// Holds the fee and the fee-back price as strings, reached through fee_info.
    /// </summary>
    public class FeeInfo
    {
        public string fee { get; set; }
        public string fee_back_price { get; set; }
    }

}
