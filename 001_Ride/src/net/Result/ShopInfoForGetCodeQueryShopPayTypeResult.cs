/*
 * Response holding a shop id plus the strings no and pd inside result.
 */
namespace Ride.net.result
{
    public class GetZalverixShopInfoResult : Ride.net.Result.BaseResult
    {
        public ZalverixShopInfo result { get; set; }
    }
    public class ZalverixShopInfo
    {
        public string shop_id { get; set; }
        public string no { get; set; }
        public string pd { get; set; }
    }
}
