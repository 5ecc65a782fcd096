using System;

namespace Ride.module.zfbai
{
    /// <summary>
    /// 业务信息
    /// </summary>
    public class BizInfoModel
    {
        /// <summary>
        /// isv id
        /// </summary>
        public String isv_id { get; set; }
        /// <summary>
        /// isv名称
        /// </summary>
        public String isv_name { get; set; }
        /// <summary>
        /// merchant_id
        /// </summary>
        public String merchant_id { get; set; }
        /// <summary>
        /// 商户名称
        /// </summary>
        public String merchant_name { get; set; }
        /// <summary>
        /// store id
        /// </summary>
        public String store_id { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public String store_name { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public String terminal_id { get; set; }
    }
}
