/*
 * Shows a two-way choice between member wallet and shopping card and reports the pick as 1 or 2
 * through the callback set by SetListener, then closes. The shortcut keys are read from
 * PayShotCut, so the hotkeys and the labels always match. Escape and the back area close the
 * dialog without calling the callback.
 */
using System;
using Ride.module.hotkey;
using Ride.util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.module.order;
using Ride.module.order.model;

namespace Ride.view.dialog
{
    /// <summary>
    /// EitherOrDialog.xaml 的交互逻辑
    /// </summary>
    public partial class EitherOrDialog : BaseDialog
    {
        /// <summary>
        /// May be null. Each selection path invokes it null-safely, so a missing listener only
        /// closes the dialog.
        /// </summary>
        private Action<int> seletedAction;

        public EitherOrDialog(System.Windows.Window owner) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            PayShotCut shotCut = PayShotCut.Get();
            Map<Key, Action> map = new Map<Key, Action>();
            // REPLACE means a key bound twice keeps only the later action.
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(shotCut.WalletPay, SeleteFirst, KeyAlreadyExistAction.REPLACE);
            map.Put(shotCut.ShoppingCardPay, SeleteSecond, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);

            this.SeleteOne.Text = $"会员{shotCut.WalletPay}";
            this.SeleteTwo.Text = $"购物卡{shotCut.ShoppingCardPay}";
        }

        public override void InitView()
        {
            this.crlBack.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                Close();
            };

            this.SeleteOne.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                SeleteFirst();
            };

            this.SeleteTwo.PreviewMouseLeftButtonDown += (sender, e) =>
            {
                SeleteSecond();
            };
        }

        /// <summary>
        /// Must be called before the user picks for the choice to be reported.
        /// </summary>
        public void SetListener(Action<int> action)
        {
            this.seletedAction = action;
        }

        private void SeleteFirst()
        {
            seletedAction?.Invoke(1);
            Close();
        }

        private void SeleteSecond()
        {
            seletedAction?.Invoke(2);
            Close();
        }
    }
}
