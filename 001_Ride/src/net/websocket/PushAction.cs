namespace Ride.net.websocket {
    /// <summary>
    /// Values for the push field of WebSocketDataModel. String comparison with == or switch is
    /// ordinal and case-sensitive, so mixed casing such as "ForceUserLogout" next to "priceAlter"
    /// must be kept exactly as written.
    /// </summary>
    public class PushAction {
        /// <summary>
        /// 价格变更
        /// </summary>
        public const string PUSH_TYPE_PRICE_ALTER = "priceAlter";
        /// <summary>
        /// 营销方案
        /// </summary>
        public const string PUSH_TYPE_PROMOTION_PLAN = "salePromotion";
        /// <summary>
        /// 促销活动
        /// </summary>
        public const string PUSH_TYPE_PROMOTION_ACTIVITY = "promotionActivity";
        /// <summary>
        /// 副码变更
        /// </summary>
        public const string PUSH_TYPE_MULTI_CODE = "proMultiBarCodeNotify";
        /// <summary>
        /// 消息提醒
        /// </summary>
        public const string PUSH_TYPE_DOODS_NOTICE = "goodsNotice";
        /// <summary>
        /// 库存推送
        /// </summary>
        public const string PUSH_TYPE_SYNC_STOCK = "synchroStockNotify";
        /// <summary>
        /// 库存变更
        /// </summary>
        public const string PUSH_TYPE_STOCK_ALTER = "saleStockNotify";
        /// <summary>
        /// 商品变更
        /// </summary>
        public const string PUSH_TYPE_PRO_ALTER = "proEditNotify";
        /// <summary>
        /// 被强制下线
        /// </summary>
        public const string PUSH_TYPE_FORCE_USER_LOGOUT = "ForceUserLogout";

        /// <summary>
        /// 允许折扣
        /// </summary>
        public const string PUSH_TYPE_ALLOW_DISCOUNT = "ProDiscountNotify";

        /// <summary>
        /// 上传日志
        /// </summary>
        public const string PUSH_TYPE_FETCH_OP_LOG = "FetchOpLog";
        /// <summary>
        /// 餐饮接单
        /// </summary>
        public const string PUSH_TYPE_ACCEPT_DINNER = "dinner";
        /// <summary>
        /// 餐饮外卖
        /// </summary>
        public const string PUSH_TYPE_ACCEPT_DELIVERY = "delivery";
        /// <summary>
        /// 餐饮美团接单
        /// </summary>
        public const string PUSH_TYPE_ACCEPT_DINNER_MT = "delivery_mt";
        /// <summary>
        /// 餐饮饿了么接单
        /// </summary>
        public const string PUSH_TYPE_ACCEPT_DINNER_ELM = "delivery_elm";
        /// <summary>
        /// 接收商盟订单
        /// </summary>
        public const string PUSH_TYPE_ACCEPT_DINNER_MALL = "delivery_mall";
    }
}
