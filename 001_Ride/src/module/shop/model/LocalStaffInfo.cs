/*
 * Data holder that pairs shop and staff ids with credentials, session values and shop info, with
 * no behavior of its own.
 */
using Ride.net.Result;

namespace Ride.module.shop.model
{
    public class LocalStaffInfo
    {
        public string shopid { get; set; }
        public string staffid { get; set; }
        public string psw { get; set; }
        public string pswMd5 { get; set; }
        public string token { get; set; }
        public string sessionsid { get; set; }
        public GetShopInfoResult shopInfo { get; set; }
        

    }
}
