/*
 * Settings page for the pay window's shortcut keys. Each BindKeyControl shows the key currently
 * stored in PayShotCut. When the user binds a new key, the control's listener calls the inherited
 * CheckPayAlreadyExits. If that returns false, the listener writes the key into the matching
 * PayShotCut property and saves it immediately, so changes need no separate apply step. The reset
 * button restores the stored shortcuts through PayShotCut.Reset and then reloads every control
 * from the result. The control list built in InitData drives focus wiring, and BindListener walks
 * that list.
 */
using Ride.module.hotkey;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ride.view.control.settingwindow.keyset
{
    /// <summary>
    /// PayHotKeySettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class PayHotKeySettingControl : BaseHotKeySettingControl
    {
        public PayHotKeySettingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindListener iterates this list, so it must be filled before InitView runs.
        /// </summary>
        protected override void InitData()
        {
            // Controls in this list get the shared focus handlers and take part in the
            // duplicate-key check.
            mListPayAllBindControl = new List<BindKeyControl>
            {
                bkCashPay, bkBankCardPay, bkMicroPay, bkWalletPay, bkShoppingCardPay, bkPay,
                bkPaymentCodePay, bkCustomPay1,bkMorePay, bkSelectSaleStaff, bkLoginMember, bkHangupOrder,bkDiscount,bkErase,bkCoupon,
                WriteOff, shortcutKeyTable
            };
        }

        protected override void InitView()
        {
            // The stored keys are shown first, then the reset button and the per-control listeners
            // are attached.
            RefreshKey();
            bgnReset.Click += (o, e) => Reset();
            BindListener();
        }

        /// <summary>
        /// Runs at start-up and after Reset, reading one PayShotCut instance for all fifteen
        /// controls.
        /// </summary>
        private void RefreshKey()
        {
            var shotCut = PayShotCut.Get();
            bkCashPay.ReplaceKey(shotCut.CashPay);//现金
            bkBankCardPay.ReplaceKey(shotCut.BankCardPay);//银行卡
            bkMicroPay.ReplaceKey(shotCut.MicroPay);//微信
            bkWalletPay.ReplaceKey(shotCut.WalletPay);//支付宝
            bkShoppingCardPay.ReplaceKey(shotCut.ShoppingCardPay);//储值卡
            bkPaymentCodePay.ReplaceKey(shotCut.PaymentCodePay);//刷码付
            bkCustomPay1.ReplaceKey(shotCut.CustomPay1);//自定义支付
            bkMorePay.ReplaceKey(shotCut.MorePay);//更多
            bkPay.ReplaceKey(shotCut.Pay);//确认支付
            bkSelectSaleStaff.ReplaceKey(shotCut.SelectSaleStaff);//选择服务员
            bkLoginMember.ReplaceKey(shotCut.LoginMember);//会员登录
            bkHangupOrder.ReplaceKey(shotCut.HangupOrder);//挂起订单
            bkDiscount.ReplaceKey(shotCut.Discount);//折扣
            bkErase.ReplaceKey(shotCut.Erase);//抹零
            bkCoupon.ReplaceKey(shotCut.Coupon);//优惠券
            WriteOff.ReplaceKey(shotCut.WriteOff);
        }

        private void BindListener()
        {
            // Every control in the list, including shortcutKeyTable, gets the shared focus
            // handlers. shortcutKeyTable gets no KeyBindListener below.
            foreach (var control in mListPayAllBindControl)
            {
                control.GotFocus += OnGotFocus;
                control.LostFocus += OnLostFocus;
            }

            // All listeners share one pattern. If CheckPayAlreadyExits returns true, the new key
            // is not stored. Otherwise the matching property is set and PayShotCut is saved at
            // once. The check receives the control itself, along with the old key and the new key.
            bkCashPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkCashPay)) return;
                // Each listener fetches PayShotCut.Get() afresh, so after a Reset it writes to
                // whatever instance Get returns at that time.
                PayShotCut.Get().CashPay = key;
                PayShotCut.Get().Save();
            };
            bkBankCardPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkBankCardPay)) return;
                PayShotCut.Get().BankCardPay = key;
                PayShotCut.Get().Save();
            };
            bkMicroPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkMicroPay)) return;
                PayShotCut.Get().MicroPay = key;
                PayShotCut.Get().Save();
            };
            bkWalletPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkWalletPay)) return;
                PayShotCut.Get().WalletPay = key;
                PayShotCut.Get().Save();
            };
            bkShoppingCardPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkShoppingCardPay)) return;
                PayShotCut.Get().ShoppingCardPay = key;
                PayShotCut.Get().Save();
            };
            bkPaymentCodePay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkPaymentCodePay)) return;
                PayShotCut.Get().PaymentCodePay = key;
                PayShotCut.Get().Save();
            };
            bkCustomPay1.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkCustomPay1)) return;
                PayShotCut.Get().CustomPay1 = key;
                PayShotCut.Get().Save();
            };
            bkMorePay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkMorePay)) return;
                PayShotCut.Get().MorePay = key;
                PayShotCut.Get().Save();
            };
            bkSelectSaleStaff.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkSelectSaleStaff)) return;
                PayShotCut.Get().SelectSaleStaff = key;
                PayShotCut.Get().Save();
            };
            bkLoginMember.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkLoginMember)) return;
                PayShotCut.Get().LoginMember = key;
                PayShotCut.Get().Save();
            };
            // The confirm-payment key uses the same check and save as the payment-method keys.
            bkPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkPay)) return;
                PayShotCut.Get().Pay = key;
                PayShotCut.Get().Save();
            };

            // The hang-up key set here is the one InputPriceBar's function button sends.
            bkHangupOrder.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkHangupOrder)) return;
                PayShotCut.Get().HangupOrder = key;
                PayShotCut.Get().Save();
            };
            // The discount, erase and coupon keys set here are the ones DiscountBar reads for its
            // labels and hotkey map.
            bkDiscount.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkDiscount)) return;
                PayShotCut.Get().Discount = key;
                PayShotCut.Get().Save();
            };
            bkErase.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkErase)) return;
                PayShotCut.Get().Erase = key;
                PayShotCut.Get().Save();
            };
            bkCoupon.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkCoupon)) return;
                PayShotCut.Get().Coupon = key;
                PayShotCut.Get().Save();
            };
            // WriteOff has no explanatory label elsewhere in this page but follows the same
            // store-and-save pattern.
            WriteOff.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, WriteOff)) return;
                PayShotCut.Get().WriteOff = key;
                PayShotCut.Get().Save();
            };
        }

        protected override void Reset()
        {
            //重置
            PayShotCut.Reset();
            // The controls are redrawn from the reset values. Without this, they would keep
            // showing the old keys.
            RefreshKey();
        }
    }
}
