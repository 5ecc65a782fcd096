/*
 * Lets the cashier choose which products of a past order to return, and how many. AfterInit posts
 * the order number to HISTORY_ORDER_DETAIL. On success, the order's products fill the list, are
 * copied into the current order's need_refund_pro_list, and each product's sold quantity is
 * remembered in mSoldCount. Rows are checked by clicking, by F3 for the current row or by F9 for
 * all rows, and quantities are edited through a number dialog capped at the sold quantity or
 * inline in a text box. Enter turns the checked products into negative-quantity OrderPro lines and
 * rebuilds OrderManager's current order as a "退货单" with the original payments, the remark and the
 * products not returned.
 */
using HandyControl.Controls;
using Ride.module.hotkey;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.view.dialog.InputDialog;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using Window = System.Windows.Window;

namespace Ride.view.dialog
{
    /// <summary>
    /// 选择退货商品
    /// </summary>
    public partial class SelectedRefundProDialog : BaseDialog
    {
        /// <summary>
        /// Toggle state for select-all. It flips on each press whatever the rows show, so after
        /// checking rows by hand the first press still checks all of them.
        /// </summary>
        private bool IsAllSelected = false;

        /// <summary>
        /// Copied into order.remark when the refund is confirmed.
        /// </summary>
        private string Remark;
        private string RefundPayType;
        /// <summary>
        /// Order number sent in the detail request.
        /// </summary>
        private string mOrderNo;
        private float mRefundPrice;

        public List<RefundPay> mTQListPay { get; set; }

        /// <summary>
        /// After loading, this is the same list instance as mOrder.prolist and the list view's
        /// ItemsSource.
        /// </summary>
        public List<Product> mProList { get; set; }

        /// <summary>
        /// Order detail from the server; null until loading succeeds. Its no and paymethod_list are
        /// copied into the refund order.
        /// </summary>
        private OnlineOrder mOrder;

        /// <summary>
        /// Sold quantity per product object, read from num at load time, before any edit changes
        /// num; used as the upper bound for the return quantity.
        /// </summary>
        private Dictionary<Product, float> mSoldCount = new Dictionary<Product, float>();

        public SelectedRefundProDialog(string remark, string refundPayType, string orderNo, Window owner = null) : base(owner)
        {
            Remark = remark;
            RefundPayType = refundPayType;
            mOrderNo = orderNo;

            InitializeComponent();
        }

        protected override void InitData()
        {
            mTQListPay = new List<RefundPay>();
            mProList = new List<Product>();

            Map<Key, System.Action> map = new Map<Key, System.Action>();
            // F3 toggles the current row, F9 toggles all rows, and Up/Down move through the list
            // with scrolling.
            map.Put(Key.F3, SelectedSinglePro, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.F9, SelectedAllPro, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Enter, OnEnterClick, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);

            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView()
        {
            ViewOnClick.OnClickDown(tvClose, delegate (object sender, MouseButtonEventArgs args)
            {
                Close();
                args.Handled = false;
            });

            btEnter.Click += delegate (object sender, RoutedEventArgs args)
            {
                OnEnterClick();
                args.Handled = true;
            };

            btSelectedAll.Click += delegate (object sender, RoutedEventArgs args)
            {
                SelectedAllPro();
                args.Handled = true;
            };

            // Routes keys pressed inside the list through HotKeyManager, so Up, Down, F3 and the
            // other keys still work there.
            lvProList.PreviewKeyDown += EditTextOnPreviewKeyDown;
            lvProList.SelectedIndex = 0;
        }

        private void OnEnterClick()
        {
            List<Product> selectedProList = mProList.Where(product => product.IsSelected).ToList();

            if (selectedProList == null || selectedProList.Count <= 0)
            {
                ToastWaring("请选中退货商品", 2);
                return;
            }

            List<OrderPro> pros = [];
            // At this point it holds the products loaded in OnLoadDetailSuccess, as the same
            // objects, which the reference match below relies on.
            List<Product> need_refund_pro_list = OrderManager.Get().GetOrder().need_refund_pro_list;

            foreach (Product pro in selectedProList)
            {
                // Prefixing "-" makes the quantity negative, e.g. "2" becomes "-2". It changes the
                // product object itself, which is also the row in mProList.
                pro.num = "-" + pro.num;
                pro.is_refund_pro = true;
                pros.Add(new OrderPro(pro));

                // Removes only the entry that is this same product object, so each checked row
                // removes its own entry. What stays in need_refund_pro_list is what was not
                // returned.
                for (int index = 0; index < need_refund_pro_list.Count; index++)
                {
                    Product item = need_refund_pro_list[index];
                    if (!ReferenceEquals(item, pro))
                    {
                        continue;
                    }
                    need_refund_pro_list.RemoveAt(index);
                    break;
                }
            }

            // Copied before order.clear(), so the remaining entries survive even if clear empties
            // the order's lists; they are added back below.
            var refund_pro_list = new List<Product>(need_refund_pro_list);
            Order order = OrderManager.Get().GetOrder();

            var payList = new List<PayMethod>(mOrder.paymethod_list);

            // The current order is reset and refilled in this order: number, original payments,
            // type, remark, then the unreturned products.
            order.clear();
            order.setNo(mOrder?.no);
            order.pay_list.AddRange(payList);
            order.type = "退货单";
            order.remark = Remark;
            order.need_refund_pro_list.AddRange(refund_pro_list);

            // Appends the negative refund lines to OrderManager's product list for the caller to
            // process.
            OrderManager.Get().GetPros().AddRange(pros);

            Close();
        }

        /// <summary>
        /// Moves the selection up one row, stops at the top, and scrolls that row into view.
        /// </summary>
        public void Up()
        {
            lvProList.Focus();
            int index = lvProList.SelectedIndex;
            if (index <= 0)
            {
                return;
            }
            index--;
            lvProList.SelectedIndex = index;
            OnAutoScrollToCurrentItem(lvProList, index);
        }

        /// <summary>
        /// Moves the selection down one row, stops at the last, and scrolls that row into view.
        /// </summary>
        private void Down()
        {
            if (!lvProList.HasItems)
            {
                return;
            }
            lvProList.Focus();

            int index = lvProList.SelectedIndex;
            int count = lvProList.Items.Count;

            if (index >= count - 1)
            {
                return;
            }
            else if (index < count)
            {
                index++;
            }
            lvProList.SelectedIndex = index;
            OnAutoScrollToCurrentItem(lvProList, index);
        }

        /// <summary>
        ///  自动滚动ListView到当前选中的对象下标
        /// </summary>
        /// <param name="listBox">ListView对象</param>
        /// <param name="index">当前选中对象的List下标</param>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            // Indexes out of range, including -1 for no selection, do nothing.
            if (listBox?.Items != null && listBox.Items.Count > index && index >= 0)
            {
                listBox.ScrollIntoView(listBox.Items[index]);
            }
        }

        private void EditTextOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            HotKeyManager.Get().Handle(this, e, enableHotKeyFuse);
        }

        /// <summary>
        /// Toggles the check on the current row. Items.Refresh re-renders the rows so the new
        /// IsSelected shows.
        /// </summary>
        private void SelectedSinglePro()
        {
            object selectedItem = lvProList.SelectedItem;
            if (!(selectedItem is Product product))
            {
                return;
            }
            product.IsSelected = !product.IsSelected;
            lvProList.Items.Refresh();
        }

        private void SelectedAllPro()
        {
            IsAllSelected = !IsAllSelected;
            foreach (Product pro in mProList)
            {
                pro.IsSelected = IsAllSelected;
            }
            lvProList.Items.Refresh();
        }

        /// <summary>
        /// Both callbacks check isClosed, so a reply that arrives after the dialog closes changes
        /// nothing.
        /// </summary>
        protected override void AfterInit()
        {
            ApiClient.HISTORY_ORDER_DETAIL.Post<OrderDetailResult>(Map("no", mOrderNo), delegate (OrderDetailResult data)
            {
                if (isClosed)
                {
                    return;
                }
                if (data.IsSucceed())
                {
                    OnLoadDetailSuccess(data.order);
                }
                else
                {
                    ToastWaring(data.getErrMsg(), 2);
                }
            }, delegate (string err)
            {
                if (!isClosed)
                {
                    ToastWaring(err, 2);
                }
            });
        }

        /// <summary>
        /// A null order is ignored and the list stays empty. Otherwise need_refund_pro_list is
        /// rebuilt to hold exactly the loaded product objects, and mSoldCount is refilled from
        /// their current num.
        /// </summary>
        private void OnLoadDetailSuccess(OnlineOrder order)
        {
            if (order == null)
            {
                return;
            }
            mOrder = order;
            List<Product> need_refund_pro_list = OrderManager.Get().GetOrder().need_refund_pro_list;
            need_refund_pro_list.Clear();
            lvProList.ItemsSource = mProList = mOrder.prolist;
            need_refund_pro_list.AddRange(mProList);
            mSoldCount.Clear();
            foreach (Product p in mProList)
            {
                mSoldCount[p] = p.num.Trim(3);
            }
            lvProList.Items.Refresh();
        }

        private void OnClickProItem(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement finds the row that holds the clicked element; clicks outside
            // any row are ignored.
            if (ItemsControl.ContainerFromElement(lvProList, e.OriginalSource as DependencyObject) is not ListBoxItem listBoxItem)
            {
                return;
            }
            // Clicking anywhere in a row also makes it the current row, so F3 and the arrow keys
            // continue from there.
            listBoxItem.IsSelected = true;
            if (listBoxItem.DataContext is Product selectedPro)
            {
                selectedPro.IsSelected = !selectedPro.IsSelected;

                lvProList.Items.Refresh();
            }
            e.Handled = true;
        }

        private void OnClickProChangeNum(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(lvProList, e.OriginalSource as DependencyObject) is not ListBoxItem listBoxItem)
            {
                return;
            }
            listBoxItem.IsSelected = true;
            if (listBoxItem.DataContext is Product pro)
            {
                // The sold quantity is passed as the input limit. A result of zero leaves num
                // unchanged, and the row is checked either way.
                string count = SetCountValue(mSoldCount.TryGetValue(pro, out float sold) ? sold : pro.num.Trim(3));
                if (count.Trim(2) != 0f)
                {
                    pro.num = count;
                }
                pro.IsSelected = true;
                lvProList.Items.Refresh();
            }
            e.Handled = true;
        }

        private void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox tb)
            {
                return;
            }
            tb.SelectAll();
            // Captures the text at focus time; OnTextBoxValueChange compares against this captured
            // value and restores it.
            value = tb.Text;
        }

        string value = "";

        private void OnTextBoxValueChange(object sender, RoutedEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(lvProList, e.OriginalSource as DependencyObject) is not ListBoxItem listBoxItem)
            {
                return;
            }
            listBoxItem.IsSelected = true;
            if (listBoxItem.DataContext is Product pro)
            {
                // newCount comes from the text captured at focus, not from the product's current
                // num.
                float newCount = value.Trim(2);
                // A product missing from mSoldCount uses the captured value as its limit.
                float soldCount = mSoldCount.TryGetValue(pro, out float sold) ? sold : newCount;

                // A quantity more than 0.001 above the sold one is reverted to the captured one.
                // For example, sold "2", captured "2" and typed "3" puts the row back to "2".
                if(pro.num.Trim(2) - soldCount > 0.001)
                {
                    pro.num = value;

                    if (sender is TextBlock tb)
                    {
                        tb.Text = value;
                    }
                    lvProList.Items.Refresh();

                    ToastWaring("商品退货数量不能大于商品售卖数量", 2);
                    return;
                }

                // Leaves the row unchecked when the captured value is zero or num still matches it
                // within 0.001; e.g. captured "1" and num "1" returns, while num "0.5" checks the
                // row.
                if (newCount == 0f || System.Math.Abs(newCount - pro.num.Trim(2)) < 0.001)
                {
                    return;
                }
                pro.IsSelected = true;
                lvProList.Items.Refresh();
            }
            e.Handled= true;  
        }

        /// <summary>
        /// Shows a modal number dialog capped at limit and returns the entered value as
        /// invariant-culture text, e.g. 1.5 gives "1.5". If the dialog closes without calling its
        /// action, the result is the empty string.
        /// </summary>
        private string SetCountValue(float limit = 10000f)
        {
            string count = "";
            SetMenuItemSortDialog input_dialog = new SetMenuItemSortDialog("")
            {
                tvTitle =
                {
                    Text = "请输入退货数量"
                }
                ,
                tvHint =
                {
                    Text = "请输入退货数量"
                }
            };
            input_dialog.SetLimit(limit);
            input_dialog.SetAction(delegate (float i)
            {
                count = i.ToString(System.Globalization.CultureInfo.InvariantCulture);
            });
            // ShowDialog blocks until the input dialog closes, so count is final when it is
            // returned.
            input_dialog.ShowDialog();
            return count;
        }

        protected override void OnActivated(System.EventArgs e)
        {
            base.OnActivated(e);
            // While this dialog is active, Growl messages appear in its own GrowlPanel;
            // OnDeactivated releases the panel again.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(System.EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
