/*
 * Offers a list of refund methods and passes the confirmed one to the Action callback. Cash refund
 * is always offered, and "原路返回" is added unless the staff permission original_refund_method is
 * exactly "否". Left and Right move the selection, Enter or btEnter confirms, and Escape, tvClose
 * or btEsc close without calling back. Keys pressed while the list has focus are routed through
 * HotKeyManager, so the same bindings apply there.
 */
using HandyControl.Controls;
using Ride.module.hotkey;
using Ride.util;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Window = System.Windows.Window;

namespace Ride.view.dialog
{
    /// <summary>
    /// 选择退款方式
    /// </summary>
    public partial class SelectRefundPayTypeDialog : BaseDialog
    {
        /// <summary>
        /// Bound as the list's items; its first entry is always the cash refund, so index 0 is
        /// always valid.
        /// </summary>
        public List<string> MyStringList { get; set; }

        public System.Action<string> Action;

        public SelectRefundPayTypeDialog(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            MyStringList = ["现金退款"];

            // Equals compares with the exact text, so any other value, including one with
            // different spacing, adds the second option.
            string original_refund_method = AuthManager.Get().GetStaffAuth("original_refund_method");
            if (!original_refund_method.Equals("否"))
            {
                MyStringList.Add("原路返回");
            }

            Map<Key, System.Action> map = new Map<Key, System.Action>();
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Left, Left, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Right, Right, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Enter, OnClickConfirm, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView()
        {
            ListPayType.ItemsSource = MyStringList;
            // Preselecting the first row lets Enter confirm cash refund straight away.
            ListPayType.SelectedIndex = 0;
            // Without this, keys handled by the focused list would not reach the registered
            // hotkeys.
            ListPayType.PreviewKeyDown += EditOnPreviewKeyDown;

            ViewOnClick.OnClickDown(tvClose, delegate (object sender, MouseButtonEventArgs args)
            {
                Close();
                args.Handled = true;
            });
            btEsc.Click += delegate (object sender, RoutedEventArgs args)
            {
                Close();
                args.Handled = true;
            };
            btEnter.Click += delegate (object sender, RoutedEventArgs args)
            {
                OnClickConfirm();
                args.Handled = true;
            };
        }

        /// <summary>
        /// Moves the selection one item back and stops at the first; when SelectedIndex is -1
        /// nothing changes. Focus comes first so the list shows the highlight.
        /// </summary>
        private void Left()
        {
            ListPayType.Focus();
            int index = ListPayType.SelectedIndex;
            if (index <= 0)
            {
                return;
            }
            index--;
            ListPayType.SelectedIndex = index;
        }

        /// <summary>
        /// Moves the selection one item forward and stops at the last; with two items and index 1
        /// nothing happens.
        /// </summary>
        private void Right()
        {
            if (!ListPayType.HasItems)
            {
                return;
            }
            ListPayType.Focus();

            int index = ListPayType.SelectedIndex;
            int count = ListPayType.Items.Count;

            if (index >= count - 1)
            {
                return;
            }
            else if (index < count)
            {
                index++;
            }
            ListPayType.SelectedIndex = index;
        }

        /// <summary>
        /// Falls back to cash refund when nothing is selected (SelectedItem is null). The callback
        /// runs before Close, and an empty item returns without calling back or closing.
        /// </summary>
        private void OnClickConfirm()
        {
            object selectedItem = ListPayType.SelectedItem;
            string pack_name = "现金退款";
            if (selectedItem is string str)
            {
                pack_name = str;
            }

            if (!pack_name.NotEmpty())
            {
                return;
            }

            Action?.Invoke(pack_name);

            Close();
        }

        private void EditOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            HotKeyManager.Get().Handle(this, e, true);
        }

        /// <summary>
        /// Same effect as assigning the public Action field directly.
        /// </summary>
        public void SetAction(System.Action<string> action)
        {
            Action = action;
        }
    }
}
