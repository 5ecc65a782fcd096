/*
 * Plain data holder for one gift a member right offers.
 */
namespace Ride.module.product.model
{
    /// <summary>
    /// 会员权益赠品：分组、条码和赠送数量
    /// </summary>
    public class RightsProduct
    {
        public string group_id { get; set; }
        public string bar_code { get; set; }
        /// <summary>
        /// This is a float, so the gift quantity can be fractional.
        /// </summary>
        public float handsel_num { get; set; }
    }
}
