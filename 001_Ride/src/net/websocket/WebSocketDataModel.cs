namespace Ride.net.websocket {
    /// <summary>
    /// websocket 的Model
    /// </summary>
    public class WebSocketDataModel {
        /// <summary>
        /// 推送类型
        /// </summary>
        public string push { set; get; }

        /// <summary>
        /// 推送数据
        /// </summary>
        public object msg { get; set; }

    }
}
