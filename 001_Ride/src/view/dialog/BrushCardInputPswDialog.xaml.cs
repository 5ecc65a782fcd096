/*
 * Asks for a card swipe or a typed password to authorise one kind of operation, and reports
 * success to the caller through acOK. The constructor maps an operation label to a config key.
 * InitData registers this dialog as an IC card reader watcher, starts the reader and binds the
 * Escape and Enter hotkeys. Card reads and Enter presses both go through OnReadSuc, which compares
 * the input with the password that shop config holds for that key. OnClosed unregisters the
 * watcher.
 */
using Ride.hardware.reader;
using Ride.module.shop;
using Ride.util;
using Ride.view.control;
using Ride.view.window;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.hardware.printer;
using Ride.module.hotkey;
using Brushes = System.Windows.Media.Brushes;
using Ride.module;

namespace Ride.view.dialog
{
    /// <summary>
    /// BrushCardInputPswDialog.xaml 的交互逻辑
    /// </summary>
    public partial class BrushCardInputPswDialog : BaseDialog, ReaderWatcher
    {
        public Action<bool> acOK;

        private const string OperatorGoods = "EditShoppingCartPsw";
        private const string RefundOrder = "RefundOrderPsw";
        private const string SalesExpiredPro = "SalesExpiredPro";
        private const string DiscountRequires = "DiscountRequires";
        private const string SetOrderProBargain = "SetOrderBargain";

        public string NowType { get; set; }
        public BrushCardInputPswDialog(Window owner, string type = "") : base(owner)
        {
            // Two discount labels share the DiscountRequires key, and any label not listed,
            // including the default empty string, falls back to the shopping-cart edit password.
            NowType = type switch
            {
                "退货撤单" => RefundOrder,
                "售卖过期商品" => SalesExpiredPro,
                "整单打折" => DiscountRequires,
                "整单议价" => DiscountRequires,
                "单品议价" => SetOrderProBargain,
                _ => OperatorGoods,
            };
            InitializeComponent();
        }


        protected override void InitData()
        {
            ICReaderManager.Get().RegisterWatcher(this);

            ICReaderManager.Get().OpenIfNotRunning();

            Map<Key, Action> hotKeys = new Map<Key, Action>();
            hotKeys.Put(Key.Escape, () => Close(), KeyAlreadyExistAction.REPLACE);
            // The lambda reads the psw field when Enter is pressed, so text typed through
            // OnTextInput goes through the same check as a card read.
            hotKeys.Put(Key.Enter, () => OnReadSuc(psw), KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, hotKeys);


            if (LoginWindow.IsTouchModel)
            {
                tvClosed.Visibility = Visibility.Visible;
            }

            if (NowType.Equals(SalesExpiredPro)) tvHint.Text = "商品保质期异常,需刷卡授权";

            ViewOnClick.OnClickDown(tvClosed, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
        }

        /// <summary>
        /// Collects typed characters across keystrokes and is cleared only after a failed check.
        /// </summary>
        private string psw = "";
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            psw += e.Text;
        }

        public void OnReadSuc(string data)
        {
            // Ignores reader callbacks that arrive after the dialog has closed.
            if (isClosed) return;

            string psw_dict = NowType;
            // This local shadows the typed-text field, and its starting value covers any key the
            // switch does not match.
            string psw = ShopConfigUtils.Get().EditShoppingCartPsw();
            switch (psw_dict)
            {
                case OperatorGoods:
                    psw = ShopConfigUtils.Get().EditShoppingCartPsw(); break;
                case RefundOrder:
                    psw = ShopConfigUtils.Get().RefundOrderPsw(); break;
                case DiscountRequires:
                    psw = ShopConfigUtils.Get().GetDiscountRequiresPassword(); break;
                case SalesExpiredPro:
                    // The string returned by IsAllowSalesExpiredPro is used as the expected card
                    // data.
                    psw = ShopConfigUtils.Get().IsAllowSalesExpiredPro(); break;
                case SetOrderProBargain:
                    psw = ShopConfigUtils.Get().GetBargainingPassword(); break;
           }

            // An empty configured password rejects every input, so an unset password can never
            // authorise.
            if (!string.IsNullOrEmpty(psw) && data.Equals(psw))
            {
                acOK?.Invoke(true);
                // Posts the close through TaskManager so it happens after the callback has run.
                module.runnable.TaskManager.PostDelay(Close);
            }
            else
            {
                tvHint.Text = "密码错误，请重新刷卡";
                this.psw = "";
            }
        }

        public void OnReadFail(string errMsg)
        {
        }

        public void SetListing(Action<bool> action)
        {
            acOK = action;
        }


        protected override void OnClosed(EventArgs e)
        {
            // Stops the shared reader manager from calling back into a closed dialog.
            ICReaderManager.Get().UnRegisterWatcher(this);
            base.OnClosed(e);
        }
    }
}
