/*
 * Lets the cashier pick a payment method for the price passed in, either by clicking one of four
 * rows or by pressing the hotkey configured for it in PayShotCut. Both paths hand the same fixed
 * label for the method to the callback set through SetLister and then close the dialog. InitData
 * binds the keys and shows each key's name beside its row. InitView wires the clicks and shows the
 * price. If SetLister is never called, a choice only closes the dialog.
 */
using HandyControl.Controls;
using Ride.module.hotkey;
using Ride.util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Window = System.Windows.Window;

namespace Ride.view.dialog
{
    /// <summary>
    /// 支付方式
    /// </summary>
    public partial class SelectPayMethodDialog : BaseDialog
    {
        /// <summary>
        /// Price text from the caller, shown as is in tbPayPrice and never parsed.
        /// </summary>
        string mPrice;

        /// <summary>
        /// Receives the label of the chosen method; null until SetLister runs, so the ?.Invoke
        /// calls then do nothing.
        /// </summary>
        System.Action<string> mAction;

        public SelectPayMethodDialog(Window window, string price) : base(window)
        {
            mPrice = price;

            InitializeComponent();
        }

        protected override void InitData()
        {
            PayShotCut payShotCut = PayShotCut.Get();

            Map<Key, System.Action> map = new Map<Key, System.Action>();

            // With REPLACE, if two methods are configured with the same key, the later Put wins;
            // e.g. CashPay and MicroPay both on F1 would make F1 choose "刷码".
            map.Put(payShotCut.CashPay, () => { mAction?.Invoke("现金"); Close(); }, KeyAlreadyExistAction.REPLACE);
            map.Put(payShotCut.BankCardPay, () => { mAction?.Invoke("银行卡"); Close(); }, KeyAlreadyExistAction.REPLACE);
            map.Put(payShotCut.MicroPay, () => { mAction?.Invoke("刷码"); Close(); }, KeyAlreadyExistAction.REPLACE);
            map.Put(payShotCut.WalletPay, () => { mAction?.Invoke("会员余额"); Close(); }, KeyAlreadyExistAction.REPLACE);

            // Registers the map for this dialog, so these keys act only while it is the handled
            // window.
            HotKeyManager.Get().Register(this, map);

            // Key.ToString gives the enum name (e.g. "F1"), so the hints on screen always match
            // the keys actually bound above.
            CashPay.Text = payShotCut.CashPay.ToString();
            BinkPay.Text = payShotCut.BankCardPay.ToString();
            BrushCodePay.Text = payShotCut.MicroPay.ToString();
            MemberPay.Text = payShotCut.WalletPay.ToString();
        }

        public override void InitView()
        {
            ViewOnClick.OnClickDown(bdBack, delegate (object sender, MouseButtonEventArgs args)
            {
                Close();
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(ClickCashPay, delegate (object sender, MouseButtonEventArgs args)
            {
                // Same label string as the hotkey path, so the caller gets one value per method
                // however it was chosen.
                mAction?.Invoke("现金");
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(ClickBinkPay, delegate (object sender, MouseButtonEventArgs args)
            {
                mAction?.Invoke("银行卡");
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(ClickBrushCodePay, delegate (object sender, MouseButtonEventArgs args)
            {
                mAction?.Invoke("刷码");
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(ClickMemberPay, delegate (object sender, MouseButtonEventArgs args)
            {
                mAction?.Invoke("会员余额");
                Close();
                args.Handled = true;
            });

            tbPayPrice.Text = mPrice;
        }

        /// <summary>
        /// Replaces any earlier callback; only the last one set is invoked.
        /// </summary>
        public void SetLister(System.Action<string> action)
        {
            mAction = action;
        }
    }
}
