/*
 * Holds the payment-screen key bindings as one process-wide instance persisted under the
 * local-data key KEY_BIND_PAY. Get returns the cached instance. Otherwise it deserializes the
 * stored JSON, and when that gives null it writes the default bindings back and uses them. Reset
 * and ClearReset swap in the default set or the unbound set and save it at once, so references
 * taken earlier from Get keep the old keys. Field initializers leave most keys at Key.None, so an
 * instance built only by its constructor has just a handful bound.
 */
using System.Windows.Input;
using Ride.net.result;
using Ride.util;

namespace Ride.module.hotkey {
    public class PayShotCut {
        /// <summary>
        /// 现金支付
        /// </summary>
        public Key CashPay = Key.None;

        /// <summary>
        /// 银行卡支付
        /// </summary>
        public Key BankCardPay = Key.None;

        /// <summary>
        /// 微信/支付宝支付
        /// </summary>
        public Key MicroPay = Key.None;

        /// <summary>
        /// 储值卡支付
        /// </summary>
        public Key WalletPay = Key.None;

        /// <summary>
        /// 购物/次卡支付
        /// </summary>
        public Key ShoppingCardPay = Key.None;

        /// <summary>
        /// 会员等级支付
        /// </summary>
        public Key PaymentCodePay = Key.None;

        /// <summary>
        /// 自定义支付1
        /// </summary>
        public Key CustomPay1 = Key.None;

        /// <summary>
        /// 自定义支付2
        /// </summary>
        public Key CustomPay2 = Key.None;

        /// <summary>
        /// 更多支付
        /// </summary>
        public Key MorePay = Key.None;

        /// <summary>
        /// 更多微信支付
        /// </summary>
        public Key MoreMicroPay = Key.None;

        /// <summary>
        /// 支付
        /// </summary>
        public Key Pay = Key.None;

        /// <summary>
        /// 登录会员
        /// </summary>
        public Key LoginMember = Key.None;

        /// <summary>
        /// 挂单
        /// </summary>
        public Key HangupOrder = Key.None;

        /// <summary>
        /// 整单折扣
        /// </summary>
        public Key Discount = Key.None;

        /// <summary>
        /// 抹零
        /// </summary>
        public Key Erase = Key.None;

        /// <summary>
        /// 单品优惠券
        /// </summary>
        public Key Coupon = Key.None;

        /// <summary>
        /// 核销码核销
        /// </summary>
        public Key WriteOff = Key.None;

        /// <summary>
        /// 美团优惠券
        /// </summary>
        public Key MTCoupon = Key.None;

        /// <summary>
        /// 抖音优惠券
        /// </summary>
        public Key DYCoupon = Key.None;

        /// <summary>
        /// 选择电子秤
        /// </summary>
        public Key SelectedScales = Key.None;

        /// <summary>
        /// 整单砍价
        /// </summary>
        public Key Bargain = Key.None;

        /// <summary>
        /// 改价保存
        /// </summary>
        public Key SaveChangePrice = Key.None;

        public Key bkFriendPirce = Key.None;
        /// <summary>
        /// 添加VIP
        /// </summary>
        public Key bkAddVipPay = Key.A;

        /// <summary>
        /// These and the bkAddVipPay, bkQZMemberPay and bkQZSwipCardPay fields have non-None
        /// initializers, so they start bound even on an instance made without Def or Clear.
        /// </summary>
        public Key SelectSaleStaff = Key.F10;
        public Key bkPrintReceipt = Key.D;
        /// <summary>
        /// 钱站会员
        /// </summary>
        public Key bkQZMemberPay = Key.V;

        /// <summary>
        /// 钱站刷卡
        /// </summary>
        public Key bkQZSwipCardPay = Key.N;

        /// <summary>
        /// Saved and loaded together with the key bindings; both Def and Clear set it to null.
        /// </summary>
        public Grade SetFriendPirceGiade = null;

        private PayShotCut() {
        }

        private static PayShotCut sInstance;

        /// <summary>
        /// Once loaded, the cached instance is returned without reading storage again, so a later
        /// write to KEY_BIND_PAY by another instance is not seen until Reset or ClearReset replaces
        /// it.
        /// </summary>
        public static PayShotCut Get() {
            if (sInstance != null) {
                return sInstance ?? (sInstance = new PayShotCut());
            }

            // When this yields null, Reset installs the defaults and writes them back, so the next
            // start reads them from storage.
            sInstance = JsonUtils.FromJson<PayShotCut>(LocalData.Get("KEY_BIND_PAY"));
            if (sInstance == null) {
                Reset();
            }

            return sInstance ?? (sInstance = new PayShotCut());
        }

        /// <summary>
        /// Replaces the shared instance with the unbound set and persists it immediately.
        /// </summary>
        public static void ClearReset() {
            sInstance = Clear();
            sInstance.Save();
        }

        public static void Reset() {
            sInstance = Def();
            sInstance.Save();
        }

        /// <summary>
        /// Writes this whole object, Grade included, under KEY_BIND_PAY; it does not make this the
        /// instance Get returns.
        /// </summary>
        public void Save() {
            LocalData.PutObj("KEY_BIND_PAY", this);
        }

        /// <summary>
        /// Every key is set to Key.None except Pay, which stays on Return, so even the cleared set
        /// binds Pay to Enter.
        /// </summary>
        private static PayShotCut Clear() {
            PayShotCut shotCut = new PayShotCut() {
                bkAddVipPay = Key.None,

                MTCoupon = Key.None,

                Coupon = Key.None,
                bkPrintReceipt = Key.None,
                Erase = Key.None,
                DYCoupon = Key.None,
                MicroPay = Key.None,
                BankCardPay = Key.None,
                LoginMember = Key.None,
                Discount = Key.None,
                HangupOrder = Key.None,
                SaveChangePrice = Key.None,
                WriteOff = Key.None,

                Bargain = Key.None,
                WalletPay = Key.None,
                ShoppingCardPay = Key.None,
                PaymentCodePay = Key.None,
                CustomPay1 = Key.None,
                CustomPay2 = Key.None,
                MorePay = Key.None,
                SelectSaleStaff = Key.None,
                MoreMicroPay = Key.None,
                bkFriendPirce = Key.None,
                SetFriendPirceGiade = null,
                Pay = Key.Return,
                CashPay = Key.None,
                bkQZMemberPay = Key.None,
                bkQZSwipCardPay = Key.None,
                SelectedScales = Key.None
            };
            return shotCut;
        }

        /// <summary>
        /// Binds every key field, each to a different key: letters for most actions, F2 to F12 for
        /// a run of others, Return for Pay and numeric-keypad minus (Key.Subtract) for CashPay.
        /// </summary>
        private static PayShotCut Def() {
            PayShotCut shotCut = new PayShotCut() {
                bkAddVipPay = Key.A,

                MTCoupon = Key.B,

                Coupon = Key.C,
                bkPrintReceipt = Key.D,
                Erase = Key.E,
                DYCoupon = Key.F,
                SelectedScales = Key.G,

                MicroPay = Key.J,
                BankCardPay = Key.K,


                LoginMember = Key.M,
                Discount = Key.O,
                HangupOrder = Key.P,
                SaveChangePrice = Key.S,
                WriteOff = Key.F2,

                Bargain = Key.F3,
                WalletPay = Key.F4,
                ShoppingCardPay = Key.F5,
                PaymentCodePay = Key.F6,
                CustomPay1 = Key.F7,
                CustomPay2 = Key.F8,
                MorePay = Key.F9,
                SelectSaleStaff = Key.F10,
                MoreMicroPay = Key.F11,
                bkFriendPirce = Key.F12,
                SetFriendPirceGiade = null,
                Pay = Key.Return,
                CashPay = Key.Subtract,
                bkQZMemberPay = Key.V,
                bkQZSwipCardPay = Key.N
            };
            return shotCut;
        }
    }
}
