/*
 * Lists the shop's pay methods except the first, each bound to a function key. Picking one by
 * click or key closes the dialog, then hands the model to ActionSelected.
 */
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.module.shop;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ride.view.dialog
{
    /// <summary>
    /// MorePayItemDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MorePayItemDialog : BaseDialog
    {
        private List<PayItemModel> mListMorePayItem;

        private String mDefPayItem;

        public Action<PayItemModel> ActionSelected;

        public MorePayItemDialog(Window owner, string defPayItem = "") : base(owner)
        {
            this.mDefPayItem = defPayItem;
            InitializeComponent();
        }

        protected override void InitData()
        {
            tbClose.OnClickDown((sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            // The list starts empty, so with a null list or fewer than two methods the dialog
            // shows nothing and registers no hotkeys.
            mListMorePayItem = new List<PayItemModel>();
            var domains = ShopConfigUtils.Get().GetShopConfig().pay_method_list;
            if (domains == null || domains.Count <= 1)
                return;
            var map = new Map<Key, Action>();
            for (int i = 1; i < domains.Count; i++)
            {
                // Keys follow position in the built list: for methods [A, B, C, D], B gets F1, C
                // gets F2 and D gets F3.
                var item = new PayItemModel(domains[i], Key.F1 + mListMorePayItem.Count);
                // The method whose name equals mDefPayItem is shown as selected.
                if (mDefPayItem != null && mDefPayItem.Equals(item.Name))
                    item.Selected = true;
                mListMorePayItem.Add(item);
                map.Put(item.HotKey, () => SelectPayItem(item), KeyAlreadyExistAction.REPLACE);
            }
            HotKeyManager.Get().Register(this, map);
        }

        private void SelectPayItem(PayItemModel p)
        {
            Close();
            ActionSelected?.Invoke(p);
        }

        public override void InitView()
        {
            ListPayItem.ItemsSource = mListMorePayItem;
            ListPayItem.PreviewMouseLeftButtonUp += (o, e) =>
            {
                // Clicks outside any item give no container and are ignored.
                if (!(System.Windows.Controls.ItemsControl.ContainerFromElement(ListPayItem, e.OriginalSource as DependencyObject) is System.Windows.Controls.ListBoxItem container))
                    return;
                if (container.DataContext is PayItemModel model)
                    SelectPayItem(model);
                e.Handled = true;
            };
            // Refreshes the items so the selected flags set in InitData are displayed.
            ListPayItem.Items.Refresh();
        }
    }
}
