namespace Ride.module.order.model
{
    /// <summary>
    /// 聚合支付参数
    /// </summary>
    public class MchPayOrder
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        public int shop_id { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string no { get; set; }
        /// <summary>
        /// 付款金额
        /// </summary>
        public string price { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_method { get; set; }
        /// <summary>
        /// 用户付款码
        /// </summary>
        public string auth_code { get; set; }
    }
}
