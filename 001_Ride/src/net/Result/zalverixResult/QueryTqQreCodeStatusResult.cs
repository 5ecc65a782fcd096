/*
 * Models a TqBaseResult reply to a QR-code status query. Its data carries the merchant number and
 * name, code status, user and role details, refund permission, phone, and terminal binding key and
 * number.
 */
namespace Ride.net.result.zalverixResult
{
    public class QueryTqQreCodeStatusResult : TqBaseResult
    {
        public TqInfoP data { get; set; }
    }

    public class TqInfoP
    {
        /// <summary>
        /// 天阙的参数
        /// </summary>
        public string mno { get; set; }

        public string merchantName { get; set; }

        /// <summary>
        /// qrcodeStatus stays a raw string and is compared as text by its users.
        /// </summary>
        public string qrcodeStatus { get; set; }

        public string userId { get; set; }

        public string roleType { get; set; }

        public string roleName { get; set; }

        public string refundAuth { get; set; }

        public string phone { get; set; }
        /// <summary>
        /// 绑定id
        /// </summary>
        public string terminalKey { get; set; }
        /// <summary>
        /// 绑定号
        /// </summary>
        public string terminalNo { get; set; }



    }
}
