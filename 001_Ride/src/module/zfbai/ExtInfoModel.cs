using System;

namespace Ride.module.zfbai
{
    /// <summary>
    /// 扩展信息
    /// </summary>
    public class ExtInfoModel
    {
        /// <summary>
        /// 主控找码目录
        /// </summary>
        public String work_dir { get; set; }
    }
}
