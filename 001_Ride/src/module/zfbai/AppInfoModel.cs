using System;

namespace Ride.module.zfbai
{
    /// <summary>
    /// app
    /// </summary>
    public class AppInfoModel
    {
        /// <summary>
        /// app id
        /// </summary>
        public String app_id { get; set; }
        /// <summary>
        /// app名称
        /// </summary>
        public String app_name { get; set; }
        /// <summary>
        /// app 版本
        /// </summary>
        public String app_version { get; set; }
        /// <summary>
        /// App Channel
        /// </summary>
        public String app_channel { get; set; }
    }
}
