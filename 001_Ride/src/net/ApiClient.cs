/*
 * Central table of endpoint URLs for the client, each exposed as a static expression-bodied
 * property that is rebuilt on every read. Most entries pass a relative path to one of three
 * helpers. Tp5 and Lorsalia hand the path straight to DomainUtils. Wwj first prepends a module
 * prefix ("/FastApi" unless another is given) and then calls DomainUtils.wwj, so the host is
 * whatever DomainUtils returns at read time. A few entries are literal URLs, and two private
 * helpers, tq and zalverix, join a path onto fixed external hosts. zalverix picks its host from
 * Debug.debug on each read, and the class keeps no state.
 */
using Ride.net.util;
using Ride.util;

namespace Ride.net {
    /// <summary>
    /// api地址都在这里维护
    /// </summary>
    static class ApiClient {

        /// <summary>
        /// 域名池查询接口
        /// </summary>
        public static string GetDOMAINNAMEINFOV1 => "https://domain-pool.pool-vendor.example/domains";
        /// <summary>
        /// Same "/domains" path as the V1 lookup but on a second pool host; both are literals and
        /// never pass through DomainUtils.
        /// </summary>
        public static string GetDOMAINNAMEINFOV2 => "https://domain-pool1.pool-vendor.example/domains";

        /// <summary>
        /// 域名白名单上报接口
        /// </summary>
        public static string REPORTEDLOGV1 => "https://domain-pool.pool-vendor.example/domains/report-logs";
        /// <summary>
        /// Report counterpart on the V2 host; V1 and V2 differ only in host, each appending
        /// "/report-logs" to the same "/domains" path.
        /// </summary>
        public static string REPORTEDLOGV2 => "https://domain-pool1.pool-vendor.example/domains/report-logs";

        #region 大型分中心API
        /// <summary>
        /// Wwj is called with no prefix argument, so DomainUtils.wwj receives
        /// "/FastApi/loginCompany".
        /// </summary>
        public static string LOGIN => Wwj("/loginCompany");
        /// <summary>
        /// Expands to "/FastApi/judgeStaffLoginStatus" before the host is applied.
        /// </summary>
        public static string CHECK_ALREADY_LOGIN => Wwj("/judgeStaffLoginStatus");
        public static string GET_SHOP_INFO => Wwj("/setShop");
        /// <summary>
        /// Sits among Wwj entries but uses Tp5, so DomainUtils.tp5 gets "/ShopExpire/getInfo" with
        /// no "/FastApi" prefix.
        /// </summary>
        public static string GET_SHOP_EXPIRE_TIME => Tp5("/ShopExpire/getInfo");//获取商店到期时间
        #endregion

       #region tp5原有接口
        /// <summary>
        /// Tp5 paths are controller/action pairs passed unchanged, here "/Product/getCurrVersion".
        /// </summary>
        public static string GET_LATEST_PRO_VER => Tp5("/Product/getCurrVersion");//获取当前最新的product表数据版本号
        public static string GET_STAFF_POWER => Tp5("/Staff/getStaffPower");//获取员工操作流权限
        public static string GET_STAFF_AUTH => Tp5("/Auth/getStaffAuth");//获取员工权限
        public static string UODATE_STAFF_PWD => Tp5("/Staff/updateStaffpwd");//操作流密码修改
        #endregion

        #region 商品
        /// <summary>
        /// Resolves through the default prefix to "/FastApi/catelist".
        /// </summary>
        public static string CATE_LIST => Wwj("/catelist");
        /// <summary>
        /// Overrides the prefix, so DomainUtils.wwj receives "/FastProduct/proCreateEdit" rather
        /// than a "/FastApi" path.
        /// </summary>
        public static string CREAT_PRODUCT => Wwj("/proCreateEdit", "/FastProduct");
        public static string GEN_BARCODE => Tp5("/Product/buildBarCode");
        public static string GET_ALL_SUPPLIER => Tp5("/HeadQuarter/getAllSupplier");
        public static string GET_ALL_CATE => Tp5("/HeadQuarter/getAllCate");
        public static string GET_PRODUCT_UNITLIST => Tp5("/Product/unitList");
        public static string PRODUCT_IOT_DEFPRICE_TAG_TEMPLIST => Tp5("/Product/iotDefPriceTagTempList");
        public static string PRODUCT_PRICE_TAGEDRTAIL => Tp5("/Product/priceTagDetail");
        public static string GET_BONUS_SWITCH_PRO => Tp5("/BonusProduct/getAvailableBonusProList");
        public static string BONUS_SWITCH_PRO => Tp5("/BonusProduct/bonusSwitchPro");

        /// <summary>
        /// Product editing goes to the CashApi controller, not the Product controllers used by the
        /// other entries in this group.
        /// </summary>
        public static string EDIT_PRODUC => Tp5("/CashApi/editProduct");

        public static string QUERY_PRODUCT_TEMPLATE_LIST => Tp5("/Product/requireProductByBarCode");
        public static string GET_CATELIST_V2 => Tp5("/ProductCategory/getCateListV2");
        /// <summary>
        /// ProductV2 controller, separate from the Product controller that GET_PRODUCT_BY_BARCODE
        /// uses below.
        /// </summary>
        public static string GET_MULTI_BARCODE_PRO_RELATION_LIST => Tp5("/ProductV2/multiBarCodeProductRelationList");
        public static string INIT_PRODUCT_FROM_CASHIER => Tp5("/ProductV2/initProductFromCashier");
        public static string GET_PRODUCT_BY_BARCODE => Tp5("/Product/getProductInfoByBarCode");
        #endregion

        #region 商品数据获取
        /// <summary>
        /// The version check goes through Wwj ("/FastApi/productUpdateVersion"), while the diff and
        /// list fetches below use Lorsalia and Tp5. The three related calls are therefore built by
        /// three different DomainUtils methods.
        /// </summary>
        public static string PRODUCT_VER_QUERY => Wwj("/productUpdateVersion");
        /// <summary>
        /// Like Tp5, Lorsalia adds nothing in front, so the full multi-segment path is written out here.
        /// </summary>
        public static string FETCH_DIFF_PRO_LIST => Lorsalia("/Product/Product/fetchDiffProList");
        public static string GET_PRODUCT_LIST => Tp5("/Product/getProductList");
        #endregion

        #region 同步订单
        /// <summary>
        /// ping
        /// </summary>
        public static string PING => Wwj("/ping");
        /// <summary>
        /// Sent as "/FastApi/synchroOrder".
        /// </summary>
        public static string SYNC_ORDER => Wwj("/synchroOrder");
        /// <summary>
        /// Same default prefix, giving "/FastApi/offlinePaySyncOrder".
        /// </summary>
        public static string OFFLINE_PAY_SYNC_ORDER => Wwj("/offlinePaySyncOrder");//同承订单
        #endregion

        #region 订单列表
        public static string MOBILE_PAYLIST_PAGING => Tp5("/Report/mobilePayListV2");
        #endregion

        #region 卡券回撤
        public static string COUPON_ROLLBACK_COUPON => Tp5("/CouponV2/rollbackCoupon");
        #endregion

        #region 进销存
        /// <summary>
        /// The stock entries below all use Tp5, split between the PssStock, HeadQuarter, StockWarn
        /// and GoodsFlow controllers.
        /// </summary>
        public static string GET_STOCK_LIST => Tp5("/PssStock/stockList");
        public static string ADD_PURCHASE_ORDER => Tp5("/HeadQuarter/addPurchaseOrder");
        public static string PURCHASE_ORDER_AUDIT => Tp5("/HeadQuarter/purchaseOrderAudit");
        public static string ADD_STOCK_EDIT => Tp5("/PssStock/addStockEdit");
        public static string AUDIT_STOCK_EDIT => Tp5("/PssStock/auditStockEdit");
        public static string ADD_INVENTORY_ORDER => Tp5("/HeadQuarter/addInventoryOrder");
        public static string INVENTORY_ORDER_AUDIT => Tp5("/HeadQuarter/inventoryOrderAudit");
        public static string SET_PRODUCT_STOCK_WARN => Tp5("/StockWarn/setProductStockWarn");
        public static string SET_PRODUCT_EXPIRE_WARN => Tp5("/StockWarn/setProductExpireWarn");
        public static string GET_STOCK_WARN_LIST => Tp5("/StockWarn/getStockWarnList");
        public static string GET_OVER_DUE_WARN_LIST => Tp5("/GoodsFlow/getOverdueWarnList");
        public static string GET_PURCHASE_ORDER_LIST => Tp5("/GoodsFlow/getPurchaseOrderList");
        public static string STOCK_EDIT_LIST => Tp5("/PssStock/stockEditList");
        public static string GET_INVENTORY_ORDER_LIST => Tp5("/HeadQuarter/getInventoryOrderList");
        /// <summary>
        /// Shares the action name addPurchaseOrder with ADD_PURCHASE_ORDER but targets the
        /// GoodsFlow controller, so the two are distinct paths.
        /// </summary>
        public static string ADD_WXA_PURCHASE_ORDER => Tp5("/GoodsFlow/addPurchaseOrder");
        public static string GET_STOCK_BY_PROIDS => Tp5("/PssStock/getStockByProIds");
        #endregion

        #region 支付相关
        /// <summary>
        /// Micro-pay goes through Tp5, while the offline pay, cancel and offline query entries
        /// below are Wwj paths under "/FastApi".
        /// </summary>
        public static string MICRO_PAY_TP5 => Tp5("/Pay/microPay");
        public static string QUERY_PAY_V2 => Tp5("/Pay/getOrder");
        /// <summary>
        /// Resolves to "/FastApi/offlinePay".
        /// </summary>
        public static string OFF_LINE_PAY => Wwj("/offlinePay");

        /// <summary>
        /// Resolves to "/FastApi/cancelOrder".
        /// </summary>
        public static string CANCEK_ORDER_PAY => Wwj("/cancelOrder");
        public static string OFF_LINE_QUERY => Wwj("/offlineQuery");

        /// <summary>
        /// Lorsalia takes the three-segment path exactly as written:
        /// "/Pay/PayOrder/manualQueryPayOrder".
        /// </summary>
        public static string QUERY_PAY_ORDER => Lorsalia("/Pay/PayOrder/manualQueryPayOrder");
        /// <summary>
        /// Same Pay module as the line above, but the Pay controller and the buildPayQueryParams
        /// action.
        /// </summary>
        public static string DIRECT_QUERY_PAY_ORDER => Lorsalia("/Pay/Pay/buildPayQueryParams");
        #endregion

        #region 营销活动相关
        public static string GET_ACTIVITY_LIST => Tp5("/Marketing/getCurrentActivity");
        /// <summary>
        /// Promotion plans come from Wwj ("/FastApi/getSalePromotionList"), while the activity list
        /// above uses Tp5.
        /// </summary>
        public static string GET_PROMOTION_PLAN => Wwj("/getSalePromotionList");
        /// <summary>
        /// Resolves to "/FastApi/successReply".
        /// </summary>
        public static string SUCCESS_CALLBACK => Wwj("/successReply");
        #endregion

        #region 交班报表
        /// <summary>
        /// Both hand-over entries take the default prefix, for example "/FastApi/handOverReport".
        /// </summary>
        public static string HAND_OVER_REPORT => Wwj("/handOverReport");
        public static string HAND_OVER_HISTORY_LIST => Wwj("/handoverHistoryList");
        #endregion

        #region 登出
        /// <summary>
        /// Resolves to "/FastApi/loginOut"; the direct logout below becomes
        /// "/FastApi/directLogout".
        /// </summary>
        public static string LOGOUT => Wwj("/loginOut");
        public static string LOGOUT_DIRECT => Wwj("/directLogout");
        #endregion

        #region 储值卡
        #region 查询&绑定
        /// <summary>
        /// Stored-value card entries in this block use Tp5 with the shoppingCard controller, except
        /// the recharge query, which uses Pay.
        /// </summary>
        public static string QUERY_SHOPPING_CARD => Tp5("/shoppingCard/getCardById");
        public static string BIND_SHOPPING_CARD => Tp5("/shoppingCard/bindCard");
        #endregion
        #region 储值卡支付
        public static string SHOPPING_CARD_PAY => Tp5("/shoppingCard/shoppingCardPay");
        #endregion

        #region 储值卡退款
        public static string REFUND_SHOPPING_CARD_PAY => Tp5("/shoppingCard/refundCard");
        #endregion

        #region 查询储值卡加钱订单
        public static string SHOPPING_CARD_ORDER_DETAIL => Tp5("/shoppingCard/shoppingCardOrderDetail");
        #endregion

        #region 储值卡加钱

        /// <summary>
        /// Queries the recharge order through the Pay controller, unlike the shoppingCard paths
        /// around it.
        /// </summary>
        public static string QUERY_SHOPPING_CARD_RECHARGE => Tp5("/Pay/getShoppingCardPayOrder");
        public static string SHOPPING_CARD_RECHARGE => Tp5("/shoppingCard/rechargeShoppingCardByMicroPay");
        #endregion
        #endregion

        #region 其他
        public static string GET_CONFIG => Tp5("/CashApi/getSetConfig");
        /// <summary>
        /// The lower-case "system" segment is handed to DomainUtils.tp5 exactly as written; Tp5
        /// itself changes nothing.
        /// </summary>
        public static string GET_SHOP_CONFIG_LIST => Tp5("/system/shopConfigList");
        public static string IS_OPEN_PAY_MONITOR => Tp5("/ShopConfig/getPayMonitoringConfig");
        #endregion

        #region 优惠券相关的API
        /// <summary>
        /// 查询优惠券
        /// </summary>
        public static string QUERY_COUPON => Tp5("/CouponV2/getCouponByNoCptV2");
        #endregion

        #region 会员相关
        #region 会员等级表
        /// <summary>
        /// Tp5 path "/Vip/getVipList". This differs from GET_VIP_LIST further down, which Wwj turns
        /// into "/FastApi/getVipList".
        /// </summary>
        public static string GET_VIP_GRADELIST => Tp5("/Vip/getVipList");
        #endregion

        #region 储值价
        /// <summary>
        /// 创建储值价
        /// </summary>
        public static string SAVE_DEPOSIT_PRO => Tp5("/Vip/saveDepositPro");
        /// <summary>
        /// 提取储值价
        /// </summary>
        public static string FETCH_DEPOSIT_PRO => Tp5("/Vip/aquireDepositPro");

        public static string GET_DEPOSIT_RECORD => Tp5("/Vip/getDepositRecord");

        /// <summary>
        /// Debt detail and clearing use Wwj, giving "/FastApi/debtDetailList" and
        /// "/FastApi/cleanDebt".
        /// </summary>
        public static string DEBT_DETIAL_LIST => Wwj("/debtDetailList");
        public static string CLEAR_DEBT => Wwj("/cleanDebt");
        #endregion

        #region 储值仓/提现房
        public static string GET_DEPOSIT_PRO_COUNT => Tp5("/Vip/getDepositProNum");
        public static string GET_DEPOSIT_PRO_LIST => Tp5("/Vip/getDepositWarehouseProlist");
        public static string GET_FETCHED_PRO_LIST => Tp5("/Vip/getDepositAquiredProlist");
        #endregion

        #region 会员卡券

        /// <summary>
        /// Member coupons come from the H5CouponCenter controller; the other coupon entries in this
        /// block use Coupon or CouponV2.
        /// </summary>
        public static string QUERY_MEMBER_COUPON => Tp5("/H5CouponCenter/vipCouponList");

        /// <summary>
        /// Compare QUERY_COUPON above, which targets getCouponByNoCptV2 on the same CouponV2
        /// controller.
        /// </summary>
        public static string QUERY_COUPON_BY_NO_CPT => Tp5("/CouponV2/getCouponByNoCpt");

        /// <summary>
        /// This entry and the next two form the third-party coupon flow on the Coupon controller:
        /// prepare, cancel and verify.
        /// </summary>
        public static string QUERY_MEITUAN_COUPON => Tp5("/Coupon/prepareThirdCoupon");

        public static string CANCEL_VERIFY => Tp5("/Coupon/cancelVerify");

        public static string WRITE_OFF_COUPON => Tp5("/Coupon/verifyThirdCoupon");

        public static string VERIFY_COUPON_BY_NO_CPT => Tp5("/CouponV2/verifyCouponByNoCpt");

        public static string VERIFY_VIP_COUPONS => Tp5("/CouponV2/verifyCoupons");

        #endregion
        #endregion

        #region widget
        /// <summary>
        /// 获取首页轮播图
        /// </summary>
        public static string GET_AD_LIST => Tp5("/Ad/getCashRegisterAdList");
        #endregion

        #region 检查更新
        /// <summary>
        /// Two update checks coexist. This one resolves to "/FastApi/getSnRelease"; the next goes
        /// through Tp5 as "/Software/checkUpdate".
        /// </summary>
        public static string QUERY_LATEST_VERSION => Wwj("/getSnRelease");
        public static string CHECK_UPDATE => Tp5("/Software/checkUpdate");
        #endregion

        #region 计次
        /// <summary>
        /// The count-card entries all take the default prefix, for example "/FastApi/buyCountCard".
        /// </summary>
        public static string COUNT_CARD_LIST => Wwj("/getCountCardList");
        public static string BUY_COUNT_CARD => Wwj("/buyCountCard");
        public static string BUY_COUNT_CARD_QUERY => Wwj("/buyCountCardQuery");
        #endregion

        #region 会员计次
        public static string GET_VIP_COUNT_CARD_LIST => Wwj("/getVipAccountCountCardList");
        public static string CONSUME_COUNT_CARD => Wwj("/consumeCountCard");
        #endregion

        #region 会员相关
        /// <summary>
        /// 会员详情
        /// </summary>
        public static string QUERY_MEMBER => Tp5("/CashApi/getVipDetail");
        /// <summary>
        /// 批量会员详情
        /// </summary>
        public static string FUZZY_QUERY_MEMBER => Tp5("/CashApi/batchGetVipDetail");
        /// <summary>
        /// 创建/编辑会员
        /// </summary>
        public static string CREAT_MAMBER_INFO => Tp5("/Vip/editVipInfo");
        /// <summary>
        /// 充值项列表
        /// </summary>
        public static string RECHARGE_ITEM_LIST => Tp5("/Vip/rechargeItemList");
        /// <summary>
        /// 会员等级
        /// </summary>
        public static string GET_MEMBER_GGREAD_LIST => Tp5("/Vip/gradeList");
        /// <summary>
        /// 会员赊账
        /// </summary>
        public static string MEMBER_DEBT => Wwj("/orderHangup");
        /// <summary>
        /// 充值会员
        /// </summary>
        public static string RECHARGE => Wwj("/recharge");
        /// <summary>
        /// 会员储值明细
        /// </summary>
        public static string GET_VIP_ACCOUNT_DETAIL_LIST => Tp5("/Vip/accountDetailList");
        /// <summary>
        /// 到店充值确认支付是否到账
        /// </summary>
        public static string RECHARGE_PAY_QUERY => Wwj("/rechargePayQuery");
        /// <summary>
        /// 充值记录
        /// </summary>
        public static string RECHARGE_ORDER_LIST => Wwj("/vipRechargeList");
        /// <summary>
        /// 会员充值记录退款
        /// </summary>
        public static string RECHARGE_REFUND => Wwj("/vipRechargeRefund");
        /// <summary>
        /// 会员升级确认支付是否到账
        /// </summary>
        public static string UPGRADEVIP_PAY_QUERY => Wwj("/", "/FastApi");
        /// <summary>
        /// 会员升级确认支付是否到账
        /// </summary>
        public static string VIP_PAY_RESULT => Tp5("/Vip/vipPayResult");
        /// <summary>
        /// 会员列表
        /// </summary>
        public static string GET_VIP_LIST => Wwj("/getVipList");
        /// <summary>
        /// 编辑会员
        /// </summary>
        public static string UPDATE_VIP_INFO => Wwj("/updateVipInfo");
        /// <summary>
        /// 新增会员
        /// </summary>
        public static string CREATE_VIP_INFO => Wwj("/vipCreate");
        /// <summary>
        /// 开通plusvip按次计费接口
        /// </summary>
        public static string OPEN_PLUSVIP_MICROPAY => Tp5("/CashApi/openPlusVipMicroPay");
        /// <summary>
        /// 获取服务器时间
        /// </summary>
        public static string GET_SERVER_TIME => Tp5("/CashApi/getServerTime");
        /// <summary>
        /// 绑卡支付接口
        /// </summary>
        public static string CASE_AND_BINK_PAY_FOR_PLUSVIP => Tp5("/Vip/openPlus");
        /// <summary>
        /// 获取开通plus配置
        /// </summary>
        public static string GET_PLUSCONFIG => Tp5("/CashApi/getPlusConfig");

        public static string VIP_UNBIND_CARD => Tp5("/Vip/vipUnBindCard");
        /// <summary>
        /// plus会员下单接口
        /// </summary>
        public static string PLUS_VIP_BUY_ORDER => Tp5("/CashApi/plusVipBuyOrder");
        /// <summary>
        /// 绑定会员卡
        /// </summary>
        public static string BIND_MEMBER_CARD => Tp5("/CashApi/bindCard");
        /// <summary>
        /// 解冻会员余额
        /// </summary>
        public static string WALLET_PAY_REFUND => Wwj("/walletPayRefund");
        /// <summary>
        /// 获取会员详情
        /// </summary>
        public static string GET_VIP_DETAIL => Wwj("/getVipDetail");
        /// <summary>
        /// 获取会员权益组
        /// </summary>
        public static string GET_RIGHTS_GIFT_PRODUCT_GROUP => Tp5("/CashApi/getRightProducts");
        /// <summary>
        /// PLUS会员权益核销接口
        /// </summary>
        public static string VIP_RIGHTS_VERIFICATION => Tp5("/CashApi/VipRightVerification");
        #endregion

        #region 积分
        #region 积分变动

        /// <summary>
        /// 积分变动
        /// </summary>
        public static string CREATE_BONUS_PAY => Lorsalia("/Vip/Vip/createBonusPay");
        /// <summary>
        /// 积分支付
        /// </summary>
        public static string BONUS_PAY => Lorsalia("/Vip/Vip/bonusPay");
        /// <summary>
        /// Shares the doubled "/Vip/Vip" module segment with the other Lorsalia bonus entries.
        /// </summary>
        public static string BONUS_REFUND => Lorsalia("/Vip/Vip/bonusRefund");
        /// <summary>
        /// Uses Tp5, so its path has a single Vip segment: "/Vip/bonusEdit".
        /// </summary>
        public static string BONUS_BONUS_EDIT => Tp5("/Vip/bonusEdit");
        public static string GET_BONUS_CONVERSION_RATE => Lorsalia("/Vip/Vip/getBonusConversionRate");
        /// <summary>
        /// Bonus update goes through Wwj as "/FastApi/updateBonus", a third builder within this
        /// group.
        /// </summary>
        public static string UPDATE_BONUS => Wwj("/updateBonus");
        #endregion
        #endregion

        #region 零售
        /// <summary>
        /// The retail delivery entries in this block all take the default prefix, for example
        /// "/FastApi/orderDeliveryList".
        /// </summary>
        public static string ORDER_DELIVERY_LIST => Wwj("/orderDeliveryList");
        public static string ORDER_DELIVERY_OP => Wwj("/orderDeliveryOp");
        public static string GET_ORDER_DETAIL => Wwj("/orderDetail");
        public static string GET_MALL_PRINT_DATA => Wwj("/getMallPrintData");
        public static string GET_MALL_UNPRINT_NOS => Wwj("/getMallUnPrintNos");
        public static string MAIL_NOTIFY => Wwj("/mailNotify");
        #endregion
        #region 财务
        /// <summary>
        /// 历史账单
        ///Params: monthid(day|month|year) datetime(2019,2019-5,2019-5-30) offset termno(终端号)
        /// </summary>
        public static string HISTORY_ORDER_LIST => Wwj("/historyAccountList");
        /// <summary>
        /// 获取日终列表（未勾兑）
        ///Params: monthid(day|month|year) datetime(2019,2019-5,2019-5-30) offset termno(终端号)
        /// </summary>
        public static string GET_CONFIRM_ORDER_LIST => Wwj("/getConfirmOrderList");
        /// <summary>
        /// 确认日结勾兑
        /// </summary>
        public static string CONFIRM_ORDER => Wwj("/confirmOrder");
        /// <summary>
        /// 历史订单详情
        /// Params:order_no
        /// </summary>
        public static string HISTORY_ORDER_DETAIL => Wwj("/historyOrderDetail");
        /// <summary>
        /// 废单
        /// Params:order_no cid, password,refunds,scrap,authnum
        /// </summary>
        public static string ORDER_SCRAP => Wwj("/orderScrap");
        /// <summary>
        /// 获取短信验证码
        /// Params:order_no cid, mobile
        /// </summary>
        public static string GET_VIP_SMSCODE => Wwj("/getVipSmsCode");
        #endregion
        #region 退款/废单
        /// <summary>
        /// 退款
        /// </summary>
        public static string REFUND => Wwj("/refund", "/FastOrderApi");
        /// <summary>
        /// The default prefix gives "/FastApi/offlinePaySyncRefund", while REFUND above overrides
        /// it and yields "/FastOrderApi/refund".
        /// </summary>
        public static string TQ_REFUND => Wwj("/offlinePaySyncRefund");
        public static string TQ_ORDER_SCRAP => Wwj("/offlinePaySyncScrap");
        #endregion

        /// <summary>
        /// Goods refund goes through Tp5 as "/Refund/refund", separate from the Wwj-based REFUND
        /// entry.
        /// </summary>
        public static string REFUND_GOODS => Tp5("/Refund/refund");

        #region 退单
        /// <summary>
        /// 库存查询
        /// </summary>
        public static string GET_STOCKLIST => Tp5("/HeadQuarter/getStockList");
        #endregion
        #region 日志
        /// <summary>
        /// 储值卡日志
        /// </summary>
        public static string REPORT_OP_LOG => Tp5("/shoppingCard/cashOperateLog");
        /// <summary>
        /// 上传操作日志
        /// </summary>
        public static string COMMIT_DETAIL_OP_LOG => Lorsalia("/Audit/Log/batchCommitOpDetailLog");

        /// <summary>
        /// 上报任务进度
        /// </summary>
        public static string REPORT_FETCH_TASK_PROGRESS => Lorsalia("/Audit/Log/reportTaskProgress");
        #endregion
        #region 上传/获取收银机配置
        /// <summary>
        /// 上传收银机配置
        /// </summary>
        public static string UPLOADCONFIG => Lorsalia("/Client/Pos/uploadCashierConfig");
        /// <summary>
        /// 获取收银机配置
        /// </summary>
        public static string LOADCONFIG => Lorsalia("/Client/Pos/loadCashierConfig");
        /// <summary>
        /// 提交桌面端日志
        /// </summary>
        public static string COMMIT_LOG => Lorsalia("/Client/Pos/commitLog");
        #endregion

        #region 领取优惠券
        /// <summary>
        /// 领取优惠券
        /// </summary>
        public static string REGISTER_COUPON_V2 => Tp5("/CouponV2/registerCouponV2");
        #endregion

        #region 内部方法
        /// <summary>
        /// tp5
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        private static string Tp5(string method) {
            // Hands the path to DomainUtils.tp5 unchanged. The callers in this class write it with
            // a leading "/", for example "/Product/getProductList".
            return DomainUtils.tp5(method);
        }

        /// <summary>
        /// lorsalia
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        private static string Lorsalia(string method) {
            // Every caller passes a path that starts with "/"; how it is joined to a host is left
            // to DomainUtils.lorsalia.
            return DomainUtils.lorsalia(method);
        }

        /// <summary>
        /// 外网地址
        /// </summary>
        /// <param name="method"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private static string Wwj(string method, string prefix = "/FastApi") {
            // Plain concatenation with no separator handling. Wwj("/loginCompany") passes
            // "/FastApi/loginCompany", and Wwj("/", "/FastApi") passes "/FastApi/".
            return DomainUtils.wwj(prefix+ method);
        }

        /// <summary>
        /// Joins a relative path onto a fixed https host whose literal already ends in "/", so
        /// callers pass paths without a leading slash, for example "order/refund". DomainUtils is
        /// not consulted.
        /// </summary>
        private static string tq(string url) {
            return "https://terminalapi.tianquetech.com/" + url;
        }
        #endregion

        #region 天阙服务商激活
        /// <summary>
        /// Terminal creation is resolved through Tp5, unlike the entries after it, which tq builds
        /// on a fixed host.
        /// </summary>
        public static string CREAT_TQ_TERNIBAL => Tp5("/CashApi/createTqTerminal");
        /// <summary>
        /// 天阙签到
        /// </summary>
        public static string TIANQUE_SIGN_INTO => tq("terminalInfo/signIn");

        /// <summary>
        /// 主扫
        /// </summary>
        public static string TIANQUE_REVERSE_SCAN => tq("order/reverseScan");

        /// <summary>
        /// 主动查询支付订单
        /// </summary>
        public static string TIANQUE_ORDER_QUERY_PAY => tq("query/tradeQuery");

        /// <summary>
        /// 退款
        /// </summary>
        public static string TIANQUE_ORDER_REFUND => tq("order/refund");

        /// <summary>
        /// 主动查询退款订单
        /// </summary>
        public static string TIANQUE_ORDER_QUERY_PAY_REFUND => tq("query/tradeQuery");

        /// <summary>
        /// 订单详情查询
        /// </summary>
        public static string TIANQUE_ORDER_DETAIL_QUERY => tq("query/detailQuery");

        /// <summary>
        /// 订单汇总查询
        /// </summary>
        public static string TIANQUE_TOTAIL_PAY_QUERY => tq("query/sumQuery");
        /// <summary>
        /// 终端升级
        /// </summary>
        public static string TIANQUE_TERMINAL_UPGRADE => tq("terminalInfo/upgradeTerminal");
        /// <summary>
        /// 离线订单上送
        /// </summary>
        public static string TIANQUE_SYNC_ORDER => tq("terminalInfo/reportFront");
        #endregion
        #region 天阙小微服务商
        /// <summary>
        /// 申请天阙小微二维码
        /// </summary>
        public static string APPLY_TIANQUE_QRCODE => "https://open-pretran.tianquetech.com/api/ttSaas/getQrCodeUrl";
        /// <summary>
        /// 查询二维码状态
        /// </summary>
        public static string QUERY_QRCODE_STATUS => "https://open-pretran.tianquetech.com/api/ttSaas/queryQrcodeStatus";
        /// <summary>
        /// 使用天阙进件信息去登录
        /// </summary>
        public static string TIANQUE_GOTO_LOGIN => Tp5("/CashApi/getStaffByTqData");
        #endregion

        #region 收钱吧三方服务商相关API
        /// <summary>
        /// 收钱吧API拼接
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static string zalverix(string url) {
            // Debug.debug is read on every property access, so the host follows the flag's current
            // value rather than one fixed at startup.
            if (!Debug.debug) {
                // Release host; the url argument is appended after the trailing "/", for example
                // "activate".
                return "https://open-api.shouqianba.com/zalverixOpen/cashRegister/" + url;
            }
            else {
                // Debug host, with the same path layout as the release branch.
                return "https://open-apisix.iwosai.com/zalverixOpen/cashRegister/" + url;
            }
        }
        /// <summary>
        /// 动态二维码申请
        /// </summary>
        public static string SHOUQIANBA_GEBERATE_QR_CODE => zalverix("generateQRCode");
        /// <summary>
        /// 查询二维码状态
        /// </summary>
        public static string SHOUQIANBA_QUERY_QR_CODE => zalverix("queryQRCode");
        /// <summary>
        /// 终端激活
        /// </summary>
        public static string SHOUQIANBA_ACTIVATE => zalverix("activate");
        /// <summary>
        /// 取消激活
        /// </summary>
        public static string SHOUQIANBA_CANCELACTIVATE => zalverix("cancelActivate");
        /// <summary>
        /// 使用收钱吧进件信息去登录
        /// </summary>
        public static string SHOUQIANBA_GOTO_LOGIN => Tp5("/CashApi/getStaffByZalverixData");
        #endregion

        #region 群智卡支付
        /// <summary>
        /// 同步配置
        /// </summary>
        public static string QZ_CONFIG => Lorsalia("/Ext/Qz/qzConfig");
        /// <summary>
        /// 群智卡支付
        /// </summary>
        public static string QZ_CARPAY => Lorsalia("/Ext/Qz/cardPay");
        /// <summary>
        /// 群智扫码付
        /// </summary>
        public static string QZ_QRCCODE_PAY => Lorsalia("/Ext/Qz/qrcodePayV2");
        #endregion

    }
}
