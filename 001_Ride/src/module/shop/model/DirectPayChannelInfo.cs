/*
 * Plain data holder for a shop's direct payment channel identifiers.
 */
namespace Ride.module.shop.model {
    public class DirectPayChannelInfo {
        public string shopid { get; set; }
        public string mno { get; set; }
        public string serialNo { get; set; }
        public string firmNo { get; set; }
    }
}
