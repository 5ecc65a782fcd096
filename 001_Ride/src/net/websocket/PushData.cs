using System.Collections.Generic;

namespace Ride.net.websocket {
    /// <summary>
    /// 推送的数据
    /// </summary>
    public class PushData {

        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 简介片
        /// </summary>
        public string subtitle { get; set; }

        /// <summary>
        /// 推送消息id
        /// </summary>
        public string msgid { get; set; }

        /// <summary>
        /// 消息日期
        /// </summary>
        public string date { get; set; }

        /// <summary>
        /// 库存商品信息
        /// </summary>
        public List<ProInfo> stock { get; set; }

        /// <summary>
        /// 商品列表
        /// </summary>
        public List<ProInfo> prolist { get; set; }
    }

    /// <summary>
    /// 商品信息
    /// </summary>
    public class ProInfo {
        /// <summary>
        /// 商品Id
        /// </summary>
        public string proid { get; set; }

        /// <summary>
        /// 库存
        /// </summary>
        public float stock { get; set; }

        /// <summary>
        /// 库存
        /// </summary>
        public float stock_num { get; set; }
    }
}
