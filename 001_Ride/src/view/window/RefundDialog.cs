/*
 * Base for refund dialogs that show an order's goods in a DataGrid supplied by a subclass and let
 * the cashier mark which goods to return and how many. Hotkeys, row clicks, F3 and F9 change each
 * row's IsSelected and RefundNum. Each such change ends in Recount, which hands the selected count
 * and total to the subclass through OnRecount. Selections and cancellations are also written to
 * the customer display through OsdManager, as text wrapped for a 40-character line. Subclasses
 * fill the grid through OnLoadGoodsSuccess and carry out the refund itself in Refund.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.hardware.osd;
using Ride.hardware.printer.util;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.order.@event;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.shop;
using Ride.util;
using Ride.view.dialog;
using Ride.view.dialog.InputDialog;
using Window = System.Windows.Window;

namespace Ride.view.window
{
    public abstract class RefundDialog : BaseDialog, OrderEventWatcher
    {
        public Action refundAction;//退款成功回调
        /// <summary>
        /// Shared by every method here and set as the grid's ItemsSource; OnLoadGoodsSuccess
        /// refills this same instance instead of replacing it.
        /// </summary>
        public List<RefundGoods> mListPro { get; set; } = new List<RefundGoods>();

        protected RefundDialog(Window owner) : base(owner)
        {
        }

        protected override void InitData()
        {
            // Each key is put with REPLACE so it maps to this dialog's action even if already
            // present; Return refunds normally, while the shop's configured refund shortcut calls
            // Refund with cashRefund set.
            var map = new Map<Key, Action>();
            map.Put(Key.Return, () => { Refund(); }, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.R, Revoke, KeyAlreadyExistAction.REPLACE);
            map.Put(MainShotCut.Get().Refund, () => { Refund(true); }, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.F3, Edit, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.F9, SelectAll, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }

        /// <summary>
        /// Toggles the whole list: if at least one row is unselected every row becomes selected,
        /// otherwise every row is deselected; rows selected, unselected, selected all become
        /// selected, and a second press clears them.
        /// </summary>
        protected void SelectAll()
        {
            var gv = GetGv();
            // The display text lists every row with its current refundNum and is sent before the
            // toggle, whichever way the toggle goes.
            SelectedAllRefundPro();//选中退货商品
            var hasSelectedItem = mListPro.Any(g => g.IsSelected == false);
            // Setting IsSelected and refreshing can move the grid's selection, so the highlighted
            // row is saved here and put back afterwards.
            var selectedIndex = gv.SelectedIndex;
            foreach (var item in mListPro)
            {
                item.IsSelected = hasSelectedItem;
            }

            gv.SelectedIndex = selectedIndex;
            try
            {
                gv.Items.Refresh();
            }
            catch (Exception)
            {
                //也许已经把原有的数据销毁了
            }
            gv.Focus();
            Recount();
        }

        /// <summary>
        /// Acts on the highlighted row only: an unselected row opens a quantity prompt, and a
        /// selected row is deselected without a prompt.
        /// </summary>
        protected void Edit()
        {
            var gv = GetGv();
            object selectedItem = gv.SelectedItem;
            if (selectedItem is not RefundGoods product) return;
            if (product.IsSelected == false)
            {
                var dialog = new InputNumDialog(this);
                // The prompt caps the quantity at the row's Num, taken with four decimals, and
                // starts from that value.
                dialog.SetLimit(product.Num.Trim(4));
                dialog.tvHint.Text = $"修改退货数量:{product.Name}";
                dialog.setInputValue(product.Num);
                dialog.setAllowDecimalPlace(4);//4位小数
                dialog.SetAction((s) =>
                {
                    product.IsSelected = true;
                    // For "普通" goods not sold by weight the quantity must be whole: entering 1.5
                    // leaves a remainder of 0.5, so a warning is shown and the entry becomes 0,
                    // which then deselects the row below.
                    if (product.type.Equals("普通") && !ProductUtils.isUnitOfWeight(product.unit_name))
                    {
                        if (s.Trim(2) %1!=0)
                        {
                            ToastWaring("退货数量错误，请重新操作");
                            s = "0";
                        }
                    }
                    var num = s.Trim(4);
                    // Zero or negative entries leave the row unselected with RefundNum "0"; the
                    // callback still returns true.
                    if (num <= 0)
                    {
                        product.IsSelected = false;
                        num = 0;
                    }
                    product.RefundNum = num.ToString() ?? "";                 
                    SelectedRefundPro(product);//选中退货商品
                    Recount();
                    return true;
                });
                dialog.ShowDialog();
            }
            else
            {
                //退货信息
                CancelRefundPro(product);
                product.IsSelected = false;
                Recount();
            }
        }

        /// <summary>
        /// Sums TotalPrice, taken with two decimals, over selected rows only; selected rows priced
        /// 3.50 and 2.25 give a count of 2 and a total of 5.75 for OnRecount.
        /// </summary>
        private void Recount()
        {
            int selectCount = 0;
            float totalPrice = 0;
            foreach (var goods in mListPro.Where(goods => goods.IsSelected))
            {
                selectCount++;
                totalPrice += goods.TotalPrice.Trim(2);
            }

            OnRecount(selectCount, totalPrice);
        }

        protected abstract DataGrid GetGv();

        protected abstract void OnRecount(int refundCount, float refundPrice);


        /// <summary>
        /// Closes first, then runs refundAction if a caller set one.
        /// </summary>
        public void CloseAndResult()
        {
            Close();
            refundAction?.Invoke();
        }

        public abstract void Refund(bool cashRefund = false);

        private void Revoke()
        {
        }

        protected void OnLoadGoodsSuccess(List<RefundGoods> proList)
        {
            var gv = GetGv();
            // List.Equals compares references, so the copy is skipped when the caller passes
            // mListPro itself; without the check Clear would empty the source before AddRange read
            // it.
            if (!proList.Equals(mListPro))
            {
                mListPro.Clear();
                mListPro.AddRange(proList);
            }

            // Starts with the first row highlighted so F3 and the other keys have a target.
            if (mListPro.Count > 0) gv.SelectedIndex = 0;
            gv.ItemsSource = mListPro;
            gv.Items.Refresh();
        }

        public override void InitView()
        {
            base.InitView();
            var gv = GetGv();
            gv.Loaded += (sender, args) =>
            {
                if (gv.Items.Count > 0)
                {
                    // When the grid loads with rows, a simulated Tab press is posted through
                    // PostDelay with a delay argument of 100.
                    PostDelay(() => { Ride.util.Keyboard.Press(Key.Tab); }, 100, true);
                }
            };

            // Releasing the left button anywhere in the grid runs Edit on the highlighted row, so
            // a click on a row opens its prompt or deselects it.
            gv.PreviewMouseLeftButtonUp += (sender, args) => { Edit(); };
            gv.CellEditEnding += (sender, args) => { Recount(); };
        }

        private void SelectedAllRefundPro()
        {
            if(mListPro==null|| mListPro.Count==0)
            {
                return;
            }
            var textFormatUtil = new TextFormatUtil(40);//40个字数长度（8号字体，一行最多40个字）
            var builder = new StringBuilder();
            // Loops over a copy of mListPro; after each row's line the formatter is flushed once
            // more and that output is appended too, and a final empty line closes the text.
            var refundGoodss = new List<RefundGoods>(mListPro);
            foreach (RefundGoods refundGoods in refundGoodss)
            {
                endLine(builder, $"选中退货商品：{refundGoods.Name} ,商品条码:{refundGoods.bar_code},退货数量：{refundGoods.refundNum} ", textFormatUtil);
                var s = textFormatUtil.endLine();
                s = s.Replace("\n", "");
                builder.Append(s);
            }
            endLine(builder, "", textFormatUtil);
            setContent(builder.ToString());
        }
        private void SelectedRefundPro(RefundGoods goods)
        {
            var textFormatUtil = new TextFormatUtil(40);//40个字数长度（8号字体，一行最多40个字）
            var builder = new StringBuilder();
            endLine(builder, $"选中退货商品：{goods.Name} ,商品条码:{goods.bar_code},退货数量：{goods.refundNum} ", textFormatUtil);
            setContent(builder.ToString());
        }
        private void CancelRefundPro(RefundGoods goods)
        {
            var textFormatUtil = new TextFormatUtil(40);//40个字数长度（8号字体，一行最多40个字）
            var builder = new StringBuilder();
            endLine(builder, $"取消选中退货商品：{goods.Name} ,商品条码:{goods.bar_code} ", textFormatUtil);
            setContent(builder.ToString());
        }
        /// <summary>
        /// 结束拼装文本内容
        /// </summary>
        private string endLine(StringBuilder sb, string str, TextFormatUtil TextFormatUtil)
        {

            // Adds the text to the formatter, takes its finished output, strips the line breaks
            // and appends it to sb; the stripped string is also returned.
            TextFormatUtil.addLineElement(str,1,0);
            var s = TextFormatUtil.endLine();
            s = s.Replace("\n", "");
            sb.Append(s);
            return s;
        }
        private bool isDiJieOsd()
        {
            return OsdManager.Get().GetOsd() is DiJieOsd;
        }
        private OsdManager Osd()
        {
            return OsdManager.Get();
        }

        private void setContent(string data)
        {
            // The text goes to OsdManager together with whether the current display is a DiJieOsd.
            Osd().setContent(data, isDiJieOsd());
        }

        #region 订单监听

        public void OnMemberLogin(Member member)
        {
            
        }

        public void OnMemberLogout(Member member)
        {
            
        }

        public void OnAddedPro(OrderPro pro)
        {
            
        }

        public void OnDelPro(OrderPro pro)
        {
            
        }

        public void OnEditPro(OrderPro pro)
        {
            
        }

        public void OnAddPayMethod(PayMethod payMethod)
        {
            
        }

        public void OnOrderDataChanged()
        {
            
        }

        public void OnPreFinish(Order order)
        {
            
        }

        public void OnFinish(Order order)
        {
            
        }

        public void OnClear(Order order)
        {
            
        }

        public void OnManualClear(Order order)
        {
           
        }

        public void OnPayError(PayMethod payMethod, string msg)
        {
           
        }

        public void OnUnregister(OrderEventWatcher watcher)
        {
           
        }

        #endregion

    }
}
