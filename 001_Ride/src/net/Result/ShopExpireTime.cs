/*
 * Shop service information response. It holds company, expiry time, industry, service name,
 * contact people and phone, shop id and an edition type, all as strings.
 */
namespace Ride.net.result
{
    public class GetShopExpireInfoResult : Ride.net.Result.BaseResult
    {
        public ExpireInfo result { get; set; }
    }
    public class ExpireInfo
    {
        public string company_name { get; set; }
        /// <summary>
        /// Kept as text, so callers parse it before comparing it with a date.
        /// </summary>
        public string expire_time { get; set; }
        public string industry_name { get; set; }
        public string service_name { get; set; }
        public string service_people { get; set; }
        public string service_tel { get; set; }
        public string shop_id { get; set; }
        /// <summary>
        /// VIP会员 practice 实操版 prac_online 线上实操版
        /// </summary>
        public string type { get; set; }
    }
}
