/*
 * Lists the custom pay channels from the shop config, each bound to a function key in order: F1,
 * F2 and so on. Picking one by key or click closes the dialog, renames the item and passes it with
 * its matching channel to ActionSelected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.util;
using Ride.module.shop;
using Window = System.Windows.Window;

namespace Ride.view.dialog
{
    public partial class DiyPayChannelDialog : BaseDialog
    {
        /// <summary>
        /// One list item per configured channel, in config order; this list is the ItemsSource of
        /// ListPayItem.
        /// </summary>
        private List<PayItemModel> mListMorePayItem;
        private string mDefPayItem;
        public DiyPayChannel mDiyPayChannel;
        /// <summary>
        /// Receives the chosen item, already renamed, and the channel whose alias matched it.
        /// </summary>
        public Action<PayItemModel, DiyPayChannel> ActionSelected;
        public List<DiyPayChannel> morePayList;

        public DiyPayChannelDialog(Window owner, string defPayItem = "") : base(owner)
        {
            mDefPayItem = defPayItem;
            InitializeComponent();
        }

        protected override void InitData()
        {
            mListMorePayItem = new List<PayItemModel>();
            morePayList = ShopConfigUtils.Get().GetShopConfig().diy_pay_channel;
            // Hotkeys and items are built only when a channel is configured; with none the list
            // stays empty.
            if (morePayList != null && morePayList.Count > 0)
            {
                var actions = new Map<Key, Action>();
                for (int i = 0; i < morePayList.Count; i++)
                {
                    // The hotkey is F1 plus the number of items added so far, so the third channel
                    // gets F3.
                    PayItemModel payItemModel = new PayItemModel(morePayList[i].alias, Key.F1 + mListMorePayItem.Count);
                    // The item whose alias equals defPayItem starts selected.
                    if (mDefPayItem != null && mDefPayItem.Equals(payItemModel.Name)) payItemModel.Selected = true;
                    mListMorePayItem.Add(payItemModel);
                    // Each hotkey selects its own item, because payItemModel is declared inside
                    // the loop.
                    actions.Put(payItemModel.HotKey, () => SelectPayItem(payItemModel), KeyAlreadyExistAction.REPLACE);
                }
                HotKeyManager.Get().Register(this, actions);
            }
        }

        private void SelectPayItem(PayItemModel p)
        {
            Close();
            // The channel is found by alias before the name is overwritten on the next line; with
            // duplicate aliases the first match wins.
            mDiyPayChannel = morePayList.Find(channel => channel.alias.Equals(p.Name));
            // Renames the shared list item itself, not a copy.
            p.Name = "刷码支付";
            ActionSelected?.Invoke(p, mDiyPayChannel);
        }

        public override void InitView()
        {
            ListPayItem.ItemsSource = mListMorePayItem;
            ListPayItem.PreviewMouseLeftButtonDown += (o, e) =>
            {
                // Maps the clicked element to its row; clicks outside any row are left unhandled.
                if (ItemsControl.ContainerFromElement(ListPayItem, e.OriginalSource as DependencyObject) is ListBoxItem item)
                {
                    if (item.DataContext is PayItemModel payItemModel)
                    {
                        SelectPayItem(payItemModel);
                    }
                    e.Handled = true;
                }
            };

            ListPayItem.Items.Refresh();
        }
    }
}
