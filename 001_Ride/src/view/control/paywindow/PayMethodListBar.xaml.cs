/*
 * Builds and shows the list of payment methods and lets the cashier pick one by click, hotkey or
 * name. Every pick goes through the PayActionEventBus: SelectPayItem only notifies, and the
 * Selected flags change in OnPayItemSelected when the bus calls back into this registered watcher.
 * Subscriber must therefore run before any selection. When the shop configures more than two extra
 * methods, a "更多支付" placeholder opens a dialog and takes on the chosen method's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.module.order;
using Ride.module.order.@event;
using Ride.util;
using Ride.view.control;
using Ride.view.dialog;
using static System.Net.Mime.MediaTypeNames;
using Image = System.Windows.Controls.Image;
using Ride.module.shop;
using Ride.module.order.model;
using Ride.module.member.model;
using Ride.module.setting;
using Ride.@global;

namespace Ride.view.control.paywindow
{
    /// <summary>
    /// PayMethodListBar.xaml 的交互逻辑
    /// </summary>
    public partial class PayMethodListBar : UserControl, PayActionWatcher
    {
        public List<PayItemModel> mListPayItem { get; set; }
        /// <summary>
        /// Placeholder entry, added to the list only when the shop lists more than two methods; its
        /// Name changes to whatever the dialog picks.
        /// </summary>
        public PayItemModel PayItemMore;
        private PayItemModel mCurPayItem;
        private PayActionEventBus mEventBus;
        private PayShotCut mShotCut;

        public PayMethodListBar()
        {
            InitializeComponent();
            init();
        }

        private void init()
        {
            mShotCut = PayShotCut.Get();
            mListPayItem = new List<PayItemModel>();
            PayItemMore = new PayItemModel("更多支付", mShotCut.MorePay);

            List<PayItemModel> listDef = Ride.@global.Global.getDefaultPayItemList();
            mListPayItem.AddRange(listDef);  //显示默认支付方式

            // Example: config ["A","B","C"] adds A on CustomPay1 and the placeholder on MorePay;
            // ["A","B"] adds A and B, with B on MorePay; one entry adds only A; null or empty adds
            // nothing.
            List<String> list = ShopConfigUtils.Get().GetShopConfig().pay_method_list;
            if (list != null)
            {
                int size = list.Count;
                if (size > 0)
                {
                    mListPayItem.Add(new PayItemModel(list[0], mShotCut.CustomPay1));
                }
                if (size == 2)
                {
                    mListPayItem.Add(new PayItemModel(list[1], mShotCut.MorePay));
                }
                else if (size > 2)
                {
                    mListPayItem.Add(PayItemMore);
                }
            }

            ListPayItem.ItemsSource = mListPayItem;
            // Handling the preview event finds the ListBoxItem under the pointer and marks it
            // handled, so the ListBox's own selection never runs and the highlight comes from the
            // Selected flag instead. Clicks outside any item fall through.
            ListPayItem.PreviewMouseLeftButtonDown += (o, e) =>
            {
                ListBoxItem? item = ItemsControl.ContainerFromElement(ListPayItem, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item != null)
                {
                    PayItemModel? payItem = item.DataContext as PayItemModel;
                    if (payItem != null)
                    {
                        SelectPayItem(payItem);
                    }
                    e.Handled = true;
                }
            };
            ListPayItem.Items.Refresh();
        }

        /// <summary>
        /// 选中支付方式
        /// </summary>
        /// <param name="item"></param>
        public void SelectPayItem(PayItemModel item)
        {
            if (item == PayItemMore)
            {
                MorePayItemDialog dialog = new MorePayItemDialog(Window.GetWindow(this), item.Name);
                dialog.ActionSelected += (selPay) =>
                {
                    // Renaming the shared placeholder keeps its list slot and hotkey while it now
                    // stands for the chosen method.
                    PayItemMore.Name = selPay.Name;
                    mEventBus.NotifyForPayItemSelected(PayItemMore);
                };
                dialog.ShowDialog();
            }
            else
            {
                mEventBus.NotifyForPayItemSelected(item);
            }
        }

        public void SelectPayItemByHotKey(System.Windows.Input.Key key)
        {
            // Only the first match is selected; with no match nothing happens.
            foreach (PayItemModel item in mListPayItem.Where(item => item.HotKey == key))
            {
                SelectPayItem(item);
                break;
            }
        }

        public void SelectPayItemByName(String name)
        {
            foreach (PayItemModel item in mListPayItem.Where(item => item.Name.Equals(name)))
            {
                SelectPayItem(item);
                break;
            }
        }

        public void OnPayOnce(Ride.module.order.model.PayMethod payMethod)
        {
            //nothing
        }

        public void OnPayItemSelected(Ride.module.order.model.PayItemModel payItem)
        {
            // Clears every flag first so at most one item shows as selected.
            mListPayItem.ForEach(p => p.Selected = false);
            payItem.Selected = true;
            mCurPayItem = payItem;
            // Refresh re-renders the items so the changed flags appear.
            ListPayItem.Items.Refresh();
        }

        public void OnMemberLogin(Member member)
        {
            // Picks "余额支付" only if an item with that exact name is in the list.
            if (GlobalSetting.Get().CashierSetting.WalletPayAfterLogin)
            {
                SelectPayItemByName("余额支付");
            }
        }

        public void OnMemberLogout(Member member)
        {
            //nothing
        }

        public void OnClickHangUp()
        {
            //nothing
        }

        public void OnClickPay()
        {
            //nothing
        }

        public void OnOrderDataChanged()
        {
            //nothing
        }

        public void OnInputPriceChanged(string payMethod, string value)
        {
            //nothing
        }

        public void Subscriber(PayActionEventBus eventBus)
        {
            //监听事件中心
            this.mEventBus = eventBus;
            eventBus.Register(this);

            //监听热键，用于快捷键切换支付方式  
            Map<Key, Action> hotKeyMap = new Map<Key, Action>();
            foreach (var item in mListPayItem)
            {
                // foreach gives each lambda its own item variable, so each key selects its own
                // method; a key bound to the placeholder leads to the dialog through
                // SelectPayItem.
                hotKeyMap.Put(item.HotKey, () => SelectPayItem(item), KeyAlreadyExistAction.REPLACE);
            }
            HotKeyManager.Get().Register(eventBus, hotKeyMap);
        }

    }
}
