/*
 * Sign-in data carried in GetSignInToResult.respData; every field is a plain string, with no
 * parsing or validation here.
 */
using System;

namespace Ride.net.payresult
{
    public class SignInTo
    {
        public String terminalKey { get; set; }
        public String bizMsg { get; set; }
        public String bizCode { get; set; }
        public String storeName { get; set; }
        public String antShopId { get; set; }
        public String deviceNo { get; set; }
        public String storeId { get; set; }
        public String serialNo { get; set; }
        public String mno { get; set; }
        public String merchantName { get; set; }
    }
}
