using System.Windows.Input;
using Ride.net.result;

namespace Ride.module.hotkey {
    /// <summary>
    /// Plain settings object holding default keys for both the main screen and the payment screen.
    /// Some defaults repeat across the two groups, for example LoginMember and BankCardPay both use
    /// K or M variants, and Erase and SettingCenter both use E.
    /// </summary>
    public class ShortCutConfig {
        /// <summary>
        /// Main-screen pay action, bound to the keypad Add key, which is separate from the Pay
        /// property below that uses Return.
        /// </summary>
        public Key MainPay { get; set; } = Key.Add;

        /// <summary>
        /// 挂单
        /// </summary>
        public Key HangupOrder { get; set; } = Key.P;

        /// <summary>
        /// 修改数量
        /// </summary>
        public Key ModifyNum { get; set; } = Key.Multiply;

        /// <summary>
        /// 修改售价
        /// </summary>
        public Key EditNum { get; set; } = Key.Q;

        /// <summary>
        /// 删除商品
        /// </summary>
        public Key DeletePro { get; set; } = Key.U;

        /// <summary>
        /// Shares F11 with MoreMicroPay, which belongs to the payment-screen group.
        /// </summary>
        public Key ClearOrder { get; set; } = Key.F11;

        /// <summary>
        /// 登录会员
        /// </summary>
        public Key LoginMember { get; set; } = Key.M;

        /// <summary>
        /// 获取最新商品资料
        /// </summary>
        public Key UpdateProData { get; set; } = Key.N;

        /// <summary>
        /// 打印最后一单
        /// </summary>
        public Key PrintLastOrder { get; set; } = Key.Y;

        /// <summary>
        /// 订单列表
        /// </summary>
        public Key OrderList { get; set; } = Key.V;

        /// <summary>
        /// 交班
        /// </summary>
        public Key Handover { get; set; } = Key.W;

        /// <summary>
        /// 设置中心
        /// </summary>
        public Key SettingCenter { get; set; } = Key.E;

        /// <summary>
        /// 打开钱箱
        /// </summary>
        public Key OpenCashBox { get; set; } = Key.X;

        /// <summary>
        /// 退货
        /// </summary>
        public Key Refund { get; set; } = Key.A;

        /// <summary>
        /// 会员信息
        /// </summary>
        public Key MemberInfo { get; set; } = Key.L;

        /// <summary>
        /// 购物卡
        /// </summary>
        public Key ShoppingCard { get; set; } = Key.G;

        /// <summary>
        /// 快捷键一览
        /// </summary>
        public Key ShortcutKeyTable { get; set; } = Key.F1;

        /// <summary>
        /// 商品库搜索价格
        /// </summary>
        public Key QueryPrice { get; set; } = Key.T;

        /// <summary>
        /// 商品检查价格
        /// </summary>
        public Key CheckProPrice { get; set; } = Key.C;

        /// <summary>
        /// 锁屏
        /// </summary>
        public Key LockScreen { get; set; } = Key.B;

        /// <summary>
        /// 新增会员
        /// </summary>
        public Key AddVip { get; set; } = Key.D;

        /// <summary>
        /// 编辑商品
        /// </summary>
        public Key EditProDuct { get; set; } = Key.F;

        /// <summary>
        /// 软件更新
        /// </summary>
        public Key UpgradeVersion { get; set; } = Key.F12;

        /// <summary>
        /// 设置赠品
        /// </summary>
        public Key SetProIsGift { get; set; } = Key.H;

        /// <summary>
        /// 修改员工密码
        /// </summary>
        public Key SetStaffPsw { get; set; } = Key.I;

        /// <summary>
        /// 核销次卡
        /// </summary>
        public Key WriteOffSencondCard { get; set; } = Key.J;

        /// <summary>
        /// 购买次卡
        /// </summary>
        public Key BuySencondCard { get; set; } = Key.K;

        /// <summary>
        /// 第三方物流
        /// </summary>
        public Key ThirdPartyLogistics { get; set; } = Key.O;

        /// <summary>
        /// 核销优惠券
        /// </summary>
        public Key WriteOffInMain { get; set; } = Key.F2;

        /// <summary>
        /// 流程卡
        /// </summary>
        public Key ProcessStart { get; set; } = Key.F3;

        /// <summary>
        /// 确认支付单
        /// </summary>
        public Key ConfirmPayOrder { get; set; } = Key.Z;

        /// <summary>
        /// 换货
        /// </summary>
        public Key ExchangePro { get; set; } = Key.R;

        /// <summary>
        /// 快速退款
        /// </summary>
        public Key QuickRefun { get; set; } = Key.S;

        /// <summary>
        /// 支付订单
        /// </summary>
        public Key Pay { get; set; } = Key.Return;

        /// <summary>
        /// 现金种类
        /// </summary>
        public Key CashPay { get; set; } = Key.Subtract;

        /// <summary>
        /// 银行种类
        /// </summary>
        public Key BankCardPay { get; set; } = Key.K;

        /// <summary>
        /// 微信种类
        /// </summary> 
        public Key MicroPay { get; set; } = Key.J;

        /// <summary>
        /// 更多微信
        /// </summary>
        public Key MoreMicroPay { get; set; } = Key.F11;

        /// <summary>
        /// 储值支付
        /// </summary>
        public Key WalletPay { get; set; } = Key.F4;

        /// <summary>
        /// 购物卡种类
        /// </summary>
        public Key ShoppingCardPay { get; set; } = Key.F5;

        /// <summary>
        /// 会员等级
        /// </summary>
        public Key PaymentCodePay { get; set; } = Key.F6;

        /// <summary>
        /// 自定义支付1
        /// </summary>
        public Key CustomPay1 { get; set; } = Key.F7;

        /// <summary>
        /// 自定义支付2
        /// </summary>
        public Key CustomPay2 { get; set; } = Key.F8;

        /// <summary>
        /// 更多支付
        /// </summary>
        public Key MorePay { get; set; } = Key.F9;

        /// <summary>
        /// 更换销售人员
        /// </summary>
        public Key SelectSaleStaff { get; set; } = Key.F10;

        /// <summary>
        /// 整单折扣
        /// </summary>
        public Key Discount { get; set; } = Key.O;

        /// <summary>
        /// 抹零
        /// </summary>
        public Key Erase { get; set; } = Key.E;

        /// <summary>
        /// Payment-screen keys. These overlap with the main-screen letters above, so the two groups
        /// are only meaningful on separate screens.
        /// </summary>
        public Key Coupon { get; set; } = Key.C;
        public Key MTCoupon { get; set; } = Key.F;
        public Key DYCoupon { get; set; } = Key.B;
        public Key WriteOff { get; set; } = Key.F2;
        public Key Bargain { get; set; } = Key.F3;
        /// <summary>
        /// 设置好友价
        /// </summary>
        public Key bkFriendPirce { get; set; } = Key.F12;

        /// <summary>
        /// 钱站刷卡支付
        /// </summary>
        public Key bkQZSwipCardPay { get; set; } = Key.N;
        /// <summary>
        /// V and N are also used by OrderList and UpdateProData in the main-screen group.
        /// </summary>
        public Key bkQZMemberPay { get; set; } = Key.V;
        public Key SaveChangePrice { get; set; }= Key.S;
        public Grade SetFriendPirceGiade { get; set; } = null;

        public Key bkPrintReceipt { get; set; } = Key.D;

        public Key bkAddVipPay { get; set; } = Key.A;
        /// <summary>
        /// Logout and ShortcutKeyTable both default to F1, and ShowHistory, ProcessStart and
        /// Bargain all default to F3.
        /// </summary>
        public Key Logout { get; set; } = Key.F1;
        public Key Exit { get; set; } = Key.Escape;
        public Key ShowHistory { get; set; } = Key.F3;
    }
}
