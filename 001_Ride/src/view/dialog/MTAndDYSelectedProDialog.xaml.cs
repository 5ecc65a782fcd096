/*
 * Lets the user pick products from the current order, enter a quantity for each and hand the
 * picked ones back as MTAndDyPro items. InitData fills proList with a Copy() of each product from
 * OrderManager, binds it to the list and registers hotkeys: Enter confirms, Up/Down move the
 * selection and F3 toggles the selected row. A row is picked by entering a quantity greater than
 * zero, and picking it again clears it. OnEnter passes the picked rows to the callback set through
 * SetListener, then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.hardware.scale;
using Ride.module.hotkey;
using Ride.module.order;
using Ride.module.order.model;
using Ride.net.result;
using Ride.util;
using Ride.view.dialog.InputDialog;
namespace Ride.view.dialog
{
    /// <summary>
    /// MTAndDYSelectedProDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MTAndDYSelectedProDialog : BaseDialog
    {
        /// <summary>
        /// Bound as the list's ItemsSource; isCheck and Num are edited in place on these items, and
        /// OnEnter reads them back.
        /// </summary>
        public List<OrderPro> proList;
        /// <summary>
        /// Receives the picked items on confirm; when it is null the selection is dropped and the
        /// dialog just closes.
        /// </summary>
        public Action<List<MTAndDyPro>> _mAction { get; set; } 

        public MTAndDYSelectedProDialog(System.Windows.Window window) : base(window)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            proList = new List<OrderPro>();
            // Each product goes through Copy() before it is shown, so checks and quantities set
            // here land on what Copy returns.
            List<OrderPro> orderPros = new List<OrderPro>(OrderManager.Get().GetPros());
            if (orderPros != null && orderPros.Count>0) {
                foreach (OrderPro pro in orderPros) {
                    proList.Add(pro.Copy());
                }
            }
            lvOrderPro.ItemsSource = proList;

            // REPLACE makes a later Put for the same key overwrite the earlier action.
            Map<Key, Action> hotKeyMap = new Map<Key, Action>();
            hotKeyMap.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);
            hotKeyMap.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            hotKeyMap.Put(Key.F3, SelectedVoucher, KeyAlreadyExistAction.REPLACE);
            hotKeyMap.Put(Key.Down,Down, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, hotKeyMap);
        }

        public override void InitView()
        {
            ViewOnClick.OnClickDown(crlBack, (sender, args) => {
                Close();
                args.Handled = true;
            });

            btCancle.Click += (sender, args) => {
                Close();
                args.Handled = true;
            };

            btEnter.Click += (sender, args) => {
                OnEnter();
                args.Handled = true;
            };

            // Routes key presses inside the list to HotKeyManager, so the hotkeys still work while
            // the list has focus.
            this.lvOrderPro.PreviewKeyDown += EditOnPreviewKeyDown;
            // Gives Up, Down and F3 a starting row.
            if (lvOrderPro.HasItems) lvOrderPro.SelectedIndex = 0;
        }

        private void EditOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            HotKeyManager.Get().Handle(this, e);
        }

        public void SetListener(Action<List<MTAndDyPro>> action)
        {
            _mAction = action;
        }
        private void Down()
        {
            if (!lvOrderPro.HasItems) return;
            lvOrderPro.Focus();
            int index = lvOrderPro.SelectedIndex;
            // Stops at the last row without wrapping; with no selection (index -1) Down moves to
            // row 0.
            if (index >= lvOrderPro.Items.Count - 1) return;
            lvOrderPro.SelectedIndex = index + 1;
            OnAutoScrollToCurrentItem(lvOrderPro, index + 1);
        }

        private void Up()
        {
            if (!lvOrderPro.HasItems) return;
            lvOrderPro.Focus();
            int index = lvOrderPro.SelectedIndex;
            // Index -1 (no selection) also returns here, so Up does nothing until a row is
            // selected.
            if (index <= 0) return;
            lvOrderPro.SelectedIndex = index - 1;
            OnAutoScrollToCurrentItem(lvOrderPro, index - 1);
        }

        /// <summary>
        /// 滑动到当期位置
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            // Out-of-range indexes are ignored: a negative index or one at or past Items.Count
            // scrolls nothing.
            if (listBox?.Items != null && listBox.Items.Count > index)
            {
                if (index >= 0)
                {
                    listBox.ScrollIntoView(listBox.Items[index]);
                }
            }
        }

        private void OnEnter()
        {
            // When nothing is checked the callback still gets an empty list and the dialog closes.
            List<OrderPro> selectedPro = proList.Where(pro=>pro.isCheck).ToList();
            // num is Num passed through DecimalExtensions.Format3, and sku_no is always sent
            // empty.
            List<MTAndDyPro> mtAndDyPros = selectedPro
               .Select(pro => new MTAndDyPro
               {
                   proid = pro.ProId,
                   num = DecimalExtensions.Format3(pro.Num),
                   sku_no = "",
               })
               .ToList();
            //返回所提商品
            _mAction?.Invoke(mtAndDyPros);
            Close();
        }

        /// <summary>
        /// Finds the ListBoxItem that holds the clicked element; clicks outside any row return
        /// without marking the event handled.
        /// </summary>
        private void OnClickVoucher(object sender, MouseButtonEventArgs e)
        {
            // 获取 ListBoxItem
            ListBoxItem command = ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as System.Windows.DependencyObject) as ListBoxItem;
            if (command == null) return;

            OrderPro pro = command.DataContext as OrderPro;
            if (pro != null) EditNeedNum(pro);
            e.Handled = true;
        }

        private void SelectedVoucher()
        {
            object selected = lvOrderPro.SelectedItem;
            OrderPro pro = selected as OrderPro;
            if (pro == null) return;

            EditNeedNum(pro);
            // Redraws the rows so the changed check mark and quantity show.
            lvOrderPro.Items.Refresh();
        }

        private void EditNeedNum(OrderPro pro)
        {
            // Acts as a toggle: a checked product is unchecked without a prompt, and its last
            // entered Num is kept.
            if (pro.isCheck == true) {
                pro.isCheck = false;
                lvOrderPro.Items.Refresh();
                return;
            }
            InputPriceDialog inputNeedPayDialog = new InputPriceDialog(this)
            {
                tvHint = { Text = "输入商品数量:" + pro.Name }
            };
            // Prefills the input with the product's current quantity.
            inputNeedPayDialog.tvInput.Text = pro.Num.Format();
            inputNeedPayDialog.SetAction(num =>
            {
                // The entry is trimmed with DecimalUtils.Trim(num, 2); zero or negative values
                // return false to the input dialog and leave the product unchecked.
                float newNum = DecimalUtils.Trim(num, 2);
                if (newNum <= 0)
                {
                    ToastWaring("数量错误,请重新输入", 2);
                    return false;
                }
                pro.Num = newNum;
                pro.isCheck = true;
                lvOrderPro.Items.Refresh();
                return true;
            });
            // Modal: the method returns only after the quantity dialog has closed.
            inputNeedPayDialog.ShowDialog();
        }
    }
}
