/*
 * Shows a product's details and prices without leaving the product in the current order. A barcode
 * arrives either from the scan gun listener or from characters typed into etNo on the on-screen or
 * physical keyboard, confirmed with Enter or F2. ProPool looks the code up asynchronously, and
 * GetFindPro passes the first match to AccurateQueryPro. That method builds an OrderPro and
 * applies sale pricing. It adds the item to the current order's product list while promotions are
 * set up and the display is filled, then removes it again. F11 and closing clear mOrderPro, and
 * RefreshUI shows the product or blanks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.hardware.scangun;
using Ride.module.hotkey;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.product;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.control.keyboard;

namespace Ride.view.dialog
{
    public partial class CheckProPriceDialog : BaseDialog, KeyboardEventListener
    {
        /// <summary>
        /// When true, the next character replaces etNo's text, and a lone "." becomes "0.".
        /// </summary>
        private bool resetInput;


        /// <summary>
        /// Sends each scanned code straight to FindProByCode, bypassing etNo.
        /// </summary>
        private ScanGunHelper mScaGunHelper;

        

        /// <summary>
        /// The product currently shown; RefreshUI reads every displayed field from it, and null
        /// means all fields are blank.
        /// </summary>
        private OrderPro mOrderPro;
        private Order mOrder;

        public CheckProPriceDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            mScaGunHelper = new ScanGunHelper();
            mScaGunHelper.SetListener(this.FindProByCode);


            mOrder = new Order();

            // F11 clears the input and the display; Enter and F2 both look up the typed code.
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.F11, OnClickFunctionButton);
            map.Put(Key.Back, this.BackSpace);
            map.Put(Key.Enter, OnClickConfirm);
            map.Put(Key.F2, OnClickConfirm);
            map.Put(Key.Escape, Close);

            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView()
        {
            
            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("清空(F11)");
            tvClose.OnClickDown((sender, e) =>
            {
                Close();
                e.Handled = true;
            });
        }

        /// <summary>
        /// Empty codes are ignored. The lookup is asynchronous, and the callback keeps the code so
        /// the not-found warning can show it.
        /// </summary>
        private void FindProByCode(string code, bool scanGun = true)
        {
            if (string.IsNullOrEmpty(code)) return;
                ProPool.Get().FindProByCode(code, result=>GetFindPro(result,code));
        }

        /// <summary>
        /// Several matches are possible, and only the first one is shown. A successful task with a
        /// null or empty list and a failed task each give their own warning.
        /// </summary>
        private void GetFindPro(Ride.module.runnable.task.result.TaskResult<Ride.module.product.FindProTaskResult> res,string code)
        {
            if (res.IsSucceed)
            {
                var proList = res.Data.ProList;
                if (proList == null || proList.Count <= 0)
                {
                    ToastWaring("未找到该商品，请确认条码是否正确:" + code);
                    return;
                }

                AccurateQueryPro(proList[0]);
            }
            else
            {
                ToastWaring("未找到该商品，请确认条码是否正常");
            }
        }
        
        
        
        /// <summary>
        /// 精确查询到了一个商品后执行的方法
        /// </summary>
        private void AccurateQueryPro(Ride.module.product.model.Product pro)
        {
            // A result that arrives while the dialog is not the active window is dropped.
            if (!IsActive)
            {
                return;
            }

            OrderPro orderPro = new OrderPro(pro);
            // Products flagged to intercept promotions skip the onSale pricing step.
            if (!orderPro.intercept_promotion)
            {
                Ride.module.promotion.promotionplan.PromotionUtils.get().onSale(orderPro);
            }

            // The item stays in the order's list only until RefreshUI has run, so the current
            // order ends unchanged.
            var pros = OrderManager.Get().GetPros();
            pros.Add(orderPro);
            Ride.module.promotion.promotionactivity.PromotionManager.Get().setup(orderPro);

            mOrderPro = orderPro;

            RefreshUI();
            //清除掉上次插入的商品
            pros.Remove(orderPro);
        }


        /// <summary>
        /// Every field defaults to an empty string, so a null product clears the display. The
        /// member price comes from the first VipPrices entry and stays empty when there are none.
        /// </summary>
        public void RefreshUI()
        {
            var orderPro = mOrderPro;
            string name = "";
            string barcode = "";
            string unit="";
            string supplier="";
            string classify="";
            string unpaidCount="";
            string sellingPrice="";
            string memberPrice="";
            string activityPrice="";

            if (orderPro != null)
            {
                name = orderPro.Name;
                barcode = orderPro.Barcode;
                unit = orderPro.UnitName;
                supplier = orderPro.SupplierId;
                classify = orderPro.CateId;
                unpaidCount = DecimalUtils.Format3(orderPro.StockNum);
                sellingPrice = orderPro.UIPrice;
                var listVip = orderPro.VipPrices;
                if (listVip!=null&&listVip.Count>0)
                {
                    memberPrice = orderPro.VipPrices[0].price;
                }
                activityPrice = orderPro.UIRealSinglePrice;
            }

            tfProName.Text = name;
            tfProBarod.Text = barcode;
            tfProUnit.Text = unit;
            tfProSupplier.Text = supplier;
            tfProStockSum.Text = unpaidCount;
            tfProClassify.Text = classify;
            tfProSellingPrice.Text = sellingPrice;
            tfProMemberPrice.Text = memberPrice;
            tfProActivityPrice.Text = activityPrice;
        }

        public void OnClickNum(string num)
        {
            Append(num);
        }

        public void OnClickDot()
        {
            Append(".");
        }

        public void OnClickBackspace()
        {
            BackSpace();
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            Append(e.Text);
        }

        /// <summary>
        /// Accepts single characters only. A second "." is rejected, and a leading "." becomes
        /// "0.". Once a point exists, the length-minus-index check allows two digits after it:
        /// "1.2" (length 3, index 1, gap 2) accepts "3", but "1.23" (gap 3) rejects further input.
        /// </summary>
        private void Append(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;

            if (resetInput)
            {
                SetProBarcode(input.Equals(".") ? "0." : input);
                resetInput = false;
            }
            else
            {
                int length = etNo.Text.Length;
                bool pointed = input.Equals(".");
                bool existPoint = etNo.Text.Contains(".");
                if (existPoint)
                {
                    if (pointed) return;
                    int index = etNo.Text.IndexOf(".", StringComparison.Ordinal);
                    if (length - index > 2) return;
                }
                else
                {
                    if (pointed && length == 0)
                    {
                        SetProBarcode("0.");
                        return;
                    }
                }

                string barcodeInput = etNo.Text + input;
                SetProBarcode(barcodeInput);
            }
        }

        /// <summary>
        /// Deletes the last character of etNo; an empty field is left unchanged.
        /// </summary>
        private void BackSpace()
        {
            string inputStr = etNo.Text;
            int length = inputStr.Length;
            if (length > 0) etNo.Text = inputStr.Substring(0, length - 1);
        }

        public void SetProBarcode(string code)
        {
            etNo.Text = code;
        }

        /// <summary>
        /// Clearing mOrderPro before RefreshUI blanks every displayed product field.
        /// </summary>
        public void OnClickFunctionButton()
        {
            etNo.Clear();
            mOrderPro = null;
            this.RefreshUI();
        }

        /// <summary>
        /// The field is cleared as soon as the lookup starts, because the callback already holds
        /// the code.
        /// </summary>
        public void OnClickConfirm()
        {
            var code = etNo.Text;
            FindProByCode(code);
            etNo.Clear();
        }

        /// <summary>
        /// Dropping the shown product on close means no product reference is kept once the dialog
        /// is closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.mOrderPro = null;
        }
    }
}
