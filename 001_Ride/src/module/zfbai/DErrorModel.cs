using System;

namespace Ride.module.zfbai
{
    /// <summary>
    /// Error body holding a numeric code and its message.
    /// </summary>
    public class DErrorModel
    {
        /// <summary>
        /// 错误码
        /// </summary>
        public int error_code { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public String error_msg { get; set; }
    }
}
