/*
 * Member grade list response. The Grade entries sit one level down, under result.data, and each
 * gives name, discount rate and price settings as strings.
 */
using System.Collections.Generic;

namespace Ride.net.result
{
    public class MemberGradeListResult : Ride.net.Result.BaseResult
    {
        public GradeListResult result { get; set; }
    }

    public class GradeListResult
    {
        /// <summary>
        /// Read as result.data, not directly from result.
        /// </summary>
        public List<Grade> data { get; set; }
    }

    public class Grade
    {
        public string create_time { get; set; }
        /// <summary>
        /// Kept as text, so callers parse it before applying it as a rate.
        /// </summary>
        public string discount_rate { get; set; }
        public string id { get; set; }
        public string shop_id { get; set; }
        public string type { get; set; }
        public string vip_name { get; set; }
        /// <summary>
        /// 商品价格调整，0按照商品原价，1按照商品会员价1售价，2按照商品会员价2售价，3按照商品会员价3售价
        /// </summary>
        public string vip_price_index { get; set; }
        /// <summary>
        /// 折扣商品分类id
        /// </summary>
        public string vip_shop_group_id { get; set; }
    }
}
