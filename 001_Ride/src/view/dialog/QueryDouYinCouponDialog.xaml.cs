/*
 * Runs a cashier dialog that looks up a coupon code on the server, lists the coupons it returns,
 * lets the user check some of them, and then writes each checked coupon off against the current
 * order. Pressing Enter first starts the asynchronous query and fills _mMtAndDyVoucher. Once that
 * is set, Enter runs a synchronous write-off per checked coupon instead, and each verified
 * PayMethod is handed to ActionOk. Coupons whose type is one of the two package types are checked
 * against the order's products. Other coupons are checked against how often their code already
 * appears in the order's payments. The mHold flag keeps a second query from starting while one is
 * in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.coupon;
using Ride.module.hotkey;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.shop;
using Ride.util;
using RestSharp;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ride.view.dialog
{
    /// <summary>
    /// 抖音优惠劵查询
    /// </summary>
    public partial class QueryDouYinCouponDialog
    {
        /// <summary>
        /// Busy flag set by queryCoupon before the request and cleared on every exit path of its
        /// callbacks; OnClickConfirm refuses to act while it is true.
        /// </summary>
        private bool mHold;
        /// <summary>
        /// True when the queried result's type is one of the two package types; it selects which
        /// write-off branch OnClickConfirm takes.
        /// </summary>
        private bool isVoucher;
        private float mPriceUnpaid;
        private Order mOrder;
        private string mOrderNo;
        private string code;
        /// <summary>
        /// Coupons shown in lvVoucherList; it is replaced by the server's coupon_list on each
        /// successful query, and its isCheck flags mark the ones to write off.
        /// </summary>
        private List<MtAndDy> voucherList;
        /// <summary>
        /// Result of the last successful query; while null, Enter means "query", and once set,
        /// Enter means "write off".
        /// </summary>
        private MtAndDyVoucher _mMtAndDyVoucher;
        /// <summary>
        /// Value of one package coupon, summed over its required products as unit price times
        /// required quantity; it is computed in queryCoupon and compared with each coupon's income
        /// during write-off.
        /// </summary>
        private float OneCoupontotalPrice = 0f;
        /// <summary>
        /// Receives each PayMethod after the server confirms its write-off, once per checked
        /// coupon.
        /// </summary>
        public Action<PayMethod> ActionOk { get; set; }

        /// <summary>
        /// Captures the order and its number before the XAML is built, so the handlers wired later
        /// can already read them.
        /// </summary>
        public QueryDouYinCouponDialog(Order order, Window window) : base(window)
        {
            mOrder = order;
            mOrderNo = order.getNo();
            InitializeComponent();
        }

        protected override void InitData()
        {
            // Registers the dialog's own key map: Backspace edits the code, Enter confirms, F11
            // re-queries, F3 toggles the selected coupon, and the arrows move the selection.
            enableHotKeyFuse = false;
            voucherList = new List<MtAndDy>();
            Map<Key, Action> keyActionMap = new Map<Key, Action>();
            keyActionMap.Put(Key.Back, BackSpace);
            keyActionMap.Put(Key.Enter, OnClickConfirm);
            keyActionMap.Put(Key.F11, OnClickFunctionButton);
            keyActionMap.Put(Key.F3, SelectedVoucher);
            keyActionMap.Put(Key.Up, Up);
            keyActionMap.Put(Key.Down, Down);
            HotKeyManager.Get().Register(this, keyActionMap);
        }

        /// <summary>
        /// Moves the selection one row down and scrolls it into view; it does nothing on an empty
        /// list or when the last row is already selected.
        /// </summary>
        private void Down()
        {
            if (!lvVoucherList.HasItems) return;
            lvVoucherList.Focus();
            int selectedIndex = lvVoucherList.SelectedIndex;
            if (selectedIndex >= lvVoucherList.Items.Count - 1) return;
            lvVoucherList.SelectedIndex = selectedIndex + 1;
            OnAutoScrollToCurrentItem(lvVoucherList, selectedIndex + 1);
        }

        private void Up()
        {
            // Focus is taken first so the list keeps the keyboard; with nothing selected,
            // SelectedIndex is -1, so the guard below returns without moving.
            lvVoucherList.Focus();
            int selectedIndex = lvVoucherList.SelectedIndex;
            if (selectedIndex <= 0) return;
            lvVoucherList.SelectedIndex = selectedIndex - 1;
            OnAutoScrollToCurrentItem(lvVoucherList, selectedIndex - 1);
        }
        
        /// <summary>
        /// Scrolls only when index is inside 0..Count-1, for example index 3 with 3 items is
        /// ignored, so callers may pass an out-of-range index.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (listBox?.Items != null && listBox.Items.Count > index && index >= 0)
                listBox.ScrollIntoView(listBox.Items[index]);
        }

        public override void InitView()
        {
            // Each button handler marks its event handled so the click does not travel on to other
            // handlers after the dialog acts.
            ViewOnClick.OnClickDown(tbClose, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            btVerify.Click += (sender, args) =>
            {
                OnClickFunctionButton();
                args.Handled = true;
            };
            btCancle.Click += (sender, args) =>
            {
                Close();
                args.Handled = true;
            };
            btEnter.Click += (sender, args) =>
            {
                OnClickConfirm();
                args.Handled = true;
            };
            // Keys pressed while the list has focus are routed through the same hotkey map, so
            // arrows, Enter and F3 behave the same there as elsewhere in the dialog.
            lvVoucherList.PreviewKeyDown += EditOnPreviewKeyDown;
        }

        private void EditOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            HotKeyManager.Get().Handle(this, e, true);
        }

        /// <summary>
        /// Either starts a query, when no result is held yet, or writes off the checked coupons,
        /// when one is held; after a result exists, re-querying is only possible through F11 or the
        /// verify button.
        /// </summary>
        public void OnClickConfirm()
        {
            if (mHold)
            {
                ToastWaring("正在查询..");
                return;
            }

            if (_mMtAndDyVoucher == null)
            {
                code = tbInput.Text;
                if (string.IsNullOrEmpty(code))
                {
                    Toast.WaringGlobal("券码不能为空");
                    return;
                }

                queryCoupon();
            }
            else
            {
                try
                {
                    // This local list shadows the field and holds only the checked coupons; the
                    // write-off loops below walk this list.
                    List<MtAndDy> voucherList = this.voucherList.Where(voucher => voucher.isCheck).ToList();
                    if (!(voucherList != null && voucherList.Count > 0))
                    {
                        ToastWaring("请先选择使用的优惠券");
                        return;
                    }

                    if (isVoucher)
                    {
                        // The package branch needs the coupon's product requirements; without them
                        // nothing can be checked, so it stops here.
                        List<MTAndDyPro> proList = _mMtAndDyVoucher.prolist;
                        List<OrderPro> orderPros = mOrder.pro_list;
                        if (!(proList != null && proList.Count > 0))
                        {
                            mHold = false;
                            Toast.WaringGlobal("获取团购券使用条件失败");
                            return;
                        }
                        
                    //检查使用是否超标
                    int count = voucherList.Sum(voucher => DecimalUtils.ParseInt(voucher.max_num));//可使用多少张票
                    foreach (var usedCount in voucherList.Select(voucher => mOrder.pay_list.Count(payMethod => payMethod.is_coupon&&payMethod.card_no.NotEmpty()&&payMethod.card_no.Equals(voucher.code)) + count))
                    {
                        if (usedCount > count)
                                throw new Exception($"团购券使用已达到上限，最多使用{count}张，已使用{usedCount - count}");
                        // useFlag is true when no required product falls short, meaning for each
                        // product the order holds at least pro.num times usedCount of it. Example:
                        // pro.num 2 and usedCount 2 need 4 pieces; an order with 3 fails. The loop
                        // ends at the first coupon that passes, and a failing coupon stops the
                        // whole confirm.
                        bool useFlag = !proList.Select(pro => new
                                {
                                    pro = pro,
                                    needNum = orderPros.Where(orderPro => orderPro.ProId.Equals(pro.proid))
                                        .Sum(orderPro => orderPro.Num)
                                })
                                .Where(a => a.needNum < DecimalUtils.Trim(a.pro.num, 3) * usedCount)//有一个商品不满足就退出
                                .Select(a => a.pro).Any();
                        if (useFlag)
                                break;//如果条件满足，继续执行
                            mHold = false;
                            Toast.WaringGlobal($"该订单不满足团购券x{voucherList.Count}的使用条件");
                            return;
                    }
                        //核销操作
                        foreach (var voucher in voucherList)
                                {
                                    // Every package coupon is valued at the same
                                    // OneCoupontotalPrice; a coupon whose income exceeds it stops
                                    // the loop, while coupons already written off earlier in this
                                    // loop stay written off and reported.
                                    var price = OneCoupontotalPrice;
                                    if (price < DecimalUtils.Trim(voucher.income, 2))
                                    {
                                        Toast.WaringGlobal("订单金额小于团购券的入账金额");
                                        return;
                                    }
                                    // The payment amount is the coupon's income rounded to 2
                                    // decimals, and the write-off request sends the order number,
                                    // the shop id and a JSON coupon description.
                                    PayMethod payMethod = PayMethod.NewDYVoucherPaymethod(voucher,
                                        _mMtAndDyVoucher.coupon_id,mOrderNo , DecimalUtils.Trim(voucher.income, 2));
                                    ParamsMap paramsMap = new ParamsMap();
                                    paramsMap.Put("no", mOrderNo);
                                    paramsMap.Put("shop_id", ShopConfigUtils.Get().GetShopId());
                                    //组装优惠券json
                                    var couponList = new List<CouponClass>()
                                    {
                                        new CouponClass()
                                        {
                                            // The package value is sent as original_price, in
                                            // fixed-point text format, and exactly one unit is
                                            // reported per code.
                                            code = payMethod.card_no, num = "1", original_price = price.ToString("F")
                                        }
                                    };
                                    var couponObj = new JsonObject()
                                    {
                                        ["coupon_id"] = payMethod.coupon_id,
                                        ["code"] = tbInput.Text,//券码
                                        ["verify_token"] = _mMtAndDyVoucher.verify_token,
                                        ["coupon_list"] = couponList
                                    }.ToString();
                                    paramsMap.Put("coupon", couponObj);
                                    // A blocking POST with a timeout argument of 10; a null reply
                                    // or a failed result throws, which the catch below turns into
                                    // a toast and ends the loop.
                                    GetVerifyThirdCouponResult getVerifyThirdCouponResult =
                                        HttpRequester.PostSync<GetVerifyThirdCouponResult>(
                                            ApiClient.WRITE_OFF_COUPON, paramsMap, 10, "");
                                    if (getVerifyThirdCouponResult == null)
                                        throw new TaskException("优惠券核销失败：" + payMethod.name,
                                            "1");
                                    if (!getVerifyThirdCouponResult.IsSucceed())
                                        throw new TaskException(
                                            getVerifyThirdCouponResult.getErrMsg(), "1");
                                    // When the income is below the package value, the gap is added
                                    // to the order as a separate discount payment. Example: value
                                    // 30 and income 25 add a discount of 5.
                                    if (DecimalUtils.Trim(voucher.income,2) < price)//不完全使用优惠券，创建优惠金额
                                    {
                                        PayMethod discountPayMethod =
                                            PayMethod.NewDYVoucherDiscountPaymethod(voucher,
                                                _mMtAndDyVoucher.coupon_id, mOrderNo, price -DecimalUtils.Trim(voucher.income,2));
                                        OrderManager.Get().AddPay(discountPayMethod);
                                    }
                                    // The server's result becomes the payment id, and the payment
                                    // is marked paid before being handed to ActionOk.
                                    payMethod.id = getVerifyThirdCouponResult.result;
                                    payMethod.paid = true;
                                    ActionOk?.Invoke(payMethod);
                                }

                        Close();
                }
                else
                    {
                        // In the non-package branch, each coupon is checked on its own: earlier
                        // uses of its code in pay_list plus this one must not exceed its max_num.
                        // Example: max_num 1 with one earlier use gives 2, so it throws.
                        foreach (var voucher in voucherList)
                        {
                            //检查使用是否超标
                            int max_num = DecimalUtils.ParseInt(voucher.max_num);
                            int usedCount = mOrder.pay_list.Count(payMethod => payMethod.is_coupon&&payMethod.card_no.NotEmpty()&&payMethod.card_no.Equals(voucher.code)) + 1;
                            if (usedCount > max_num)
                                throw new Exception($"该券使用已达到上限(最多使用{max_num}张)，不可再次使用");
                            //核销操作
                            PayMethod payMethod = PayMethod.NewDYVoucherPaymethod(voucher,
                                _mMtAndDyVoucher.coupon_id, mOrderNo, DecimalUtils.Trim(voucher.income, 2));
                            ParamsMap paramsMap = new ParamsMap();
                            paramsMap.Put("no", mOrderNo);
                            paramsMap.Put("shop_id", ShopConfigUtils.Get().GetShopId());
                            //组装优惠券json
                            var couponList = new List<CouponClass>()
                            {
                                new CouponClass()
                                {
                                    // Here original_price is the coupon's own price, not a
                                    // computed product total as in the package branch.
                                    code = payMethod.card_no, num = "1", original_price = voucher.price.Format2()
                                }
                            };
                            var couponObj = new JsonObject()
                            {
                                ["coupon_id"] = payMethod.coupon_id,
                                ["code"] = tbInput.Text,//券码
                                ["verify_token"] = _mMtAndDyVoucher.verify_token,
                                ["coupon_list"] = couponList
                            }.ToString();
                            paramsMap.Put("coupon", couponObj);
                            GetVerifyThirdCouponResult getVerifyThirdCouponResult =
                                HttpRequester.PostSync<GetVerifyThirdCouponResult>(
                                    ApiClient.WRITE_OFF_COUPON, paramsMap, 10, "");
                            if (getVerifyThirdCouponResult == null)
                                throw new TaskException("优惠券核销失败：" + payMethod.name,
                                    "1");
                            if (!getVerifyThirdCouponResult.IsSucceed())
                                throw new TaskException(
                                    getVerifyThirdCouponResult.getErrMsg(), "1");
                            // The discount is the coupon's price minus its income, both rounded to
                            // 2 decimals; this overload of the discount constructor is not given
                            // the coupon itself.
                            if (DecimalUtils.Trim(voucher.income,2) < DecimalUtils.Trim(voucher.price,2))//不完全使用优惠券，创建优惠金额
                            {
                                PayMethod discountPayMethod =
                                    PayMethod.NewDYVoucherDiscountPaymethod(
                                        _mMtAndDyVoucher.coupon_id, mOrderNo,
                                        DecimalUtils.Trim(voucher.price, 2) - DecimalUtils.Trim(voucher.income,2));
                                OrderManager.Get().AddPay(discountPayMethod);
                            }

                            payMethod.paid = true;
                            payMethod.id = getVerifyThirdCouponResult.result;
                            ActionOk?.Invoke(payMethod);
                        }

                        Close();
                    }
                }
                catch (Exception ex)
                {
                    Toast.WaringGlobal(ex.Message);
                    mHold = false;
                }
            }
        }

        /// <summary>
        /// Every text input the window receives is appended to tbInput, so the code can be typed
        /// without clicking into the box.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            tbInput.AppendText(e.Text);
        }

        /// <summary>
        /// Removes the last character of the code, for example "AB12" becomes "AB1"; an empty box
        /// is left as it is.
        /// </summary>
        private void BackSpace()
        {
            string code = tbInput.Text;
            int lastIndex = code.Length;
            switch (lastIndex)
            {
                case <= 0:
                    return;
                case > 0:
                    tbInput.Text = code.Substring(0, lastIndex - 1);
                    break;
            }
        }

        /// <summary>
        /// Sends the code, the shop id and a fixed type value to the coupon query API without
        /// blocking; the callbacks fill the list, and each of their exits clears mHold.
        /// </summary>
        private void queryCoupon()
        {
            if (mHold) return;
            string code = tbInput.Text;
            if (string.IsNullOrEmpty(code))
            {
                Toast.WaringGlobal("请先输入券码");
                return;
            }

            mHold = true;
            //查询券
            var shopid = ShopConfigUtils.Get().GetShopId();
            // ParamsMap.Put returns the map, so the three parameters can be chained.
            ParamsMap paramsMap = new ParamsMap().Put("code", code).Put("shop_id", shopid).Put("type", "抖音");
            HttpRequester.Post<QueryMTAndDYCouponResult>(ApiClient.QUERY_MEITUAN_COUPON,paramsMap, data =>
                {
                    try
                    {
                        // A failed reply or a missing result leaves _mMtAndDyVoucher unchanged and
                        // shows the server's error text.
                        if (!data.IsSucceed()||data.result == null)
                        {
                            mHold = false;
                            LogHelper.Warn("该券码不可用", data.getErrMsg());
                            ToastWaring("该券码不可用：" + data.getErrMsg());
                            return;
                        }

                        // The result is stored before the list checks below, so from here on Enter
                        // takes the write-off path even if the list later proves empty.
                        _mMtAndDyVoucher = data.result;
                    }
                    catch (Exception e)
                    {
                        Toast.WaringGlobal(e.Message);
                        mHold = false;
                        return;
                    }

                    isVoucher = _mMtAndDyVoucher.type.NotEmpty() &&
                                _mMtAndDyVoucher.type.EqualsAnyOne("套餐券", "次卡");
                    if (isVoucher)
                    {
                        voucherList = _mMtAndDyVoucher.coupon_list;
                        if (!(voucherList != null && voucherList.Count > 0))
                        {
                            mHold = false;
                            ToastWaring("未找到该券");
                            return;
                        }

                        // When the server gives no product requirements, a modal product picker is
                        // shown; its listener stores the picked products only if at least one was
                        // chosen.
                        if (!(_mMtAndDyVoucher.prolist != null && _mMtAndDyVoucher.prolist.Count > 0))
                        {
                            MTAndDYSelectedProDialog mtAndDyselectedDialog = new MTAndDYSelectedProDialog(this);
                            mtAndDyselectedDialog.SetListener(list =>
                            {
                                if (!(list != null && list.Count > 0))
                                {
                                    mHold = false;
                                    return;
                                }

                                _mMtAndDyVoucher.prolist = list;
                            });
                            mtAndDyselectedDialog.ShowDialog();
                        }

                        // If the picker was dismissed or returned nothing, the list is not filled
                        // and the package coupons cannot be used.
                        if (!(_mMtAndDyVoucher.prolist != null && _mMtAndDyVoucher.prolist.Count > 0))
                        {
                            mHold = false;
                            return;
                        }

                        List<MTAndDyPro> proList = _mMtAndDyVoucher.prolist;
                         OneCoupontotalPrice = 0f;
                        // A setting chooses the value basis: the order line's real unit price, or
                        // the catalog price of the product pool. Example: products A×2 and B×1
                        // priced 10 and 5 give 10·2 + 5·1 = 25.
                        bool discountByPromo = GlobalSetting.Get().CashierSetting.IsUsedDiscountCouponOnDiscountPrice;
                        if (discountByPromo)
                        {
                           
                            List<OrderPro> orderPros = mOrder.pro_list;
                            foreach (var mtAndElmPro in proList)
                            {
                                OrderPro orderPro = null;
                                try
                                {
                                    // First throws when no order line matches; the product is then
                                    // skipped and adds nothing to the total.
                                    orderPro = orderPros.First(pro => pro.ProId.Equals(mtAndElmPro.proid));
                                }
                                catch (Exception)
                                {
                                    continue;
                                }

                                OneCoupontotalPrice +=
                                    (orderPro.GetSingleRealPrice() * DecimalUtils.Trim(mtAndElmPro.num, 3));
                            }
                        }
                        else
                        {
                            List<Product> pros = ProPool.Get().MapPro.Values.ToList();
                            foreach (var mtAndElmPro in proList)
                            {
                                Product product = null;
                                try
                                {
                                    // A required product missing from the pool is skipped in the
                                    // same way.
                                    product = pros.First(pro => pro.proid.Equals(mtAndElmPro.proid));
                                }
                                catch (Exception)
                                {
                                    continue;
                                }

                                OneCoupontotalPrice +=
                                    (DecimalUtils.Trim(product.price, 2) * DecimalUtils.Trim(mtAndElmPro.num, 3));
                            }
                        }

                        // Every package coupon in the list shows the same deduction, because all
                        // of them are valued by the same product set.
                        foreach (MtAndDy t in voucherList)
                        {
                            t.deduction_price = OneCoupontotalPrice;
                        }

                        lvVoucherList.ItemsSource = voucherList;
                        // The first row is preselected so that the arrow keys and F3 work at once.
                        if (lvVoucherList.HasItems)
                            lvVoucherList.SelectedIndex = 0;

                        mHold = false;
                    }
                    else
                    {
                        voucherList = _mMtAndDyVoucher.coupon_list;
                        if (!(voucherList != null && voucherList.Count > 0))
                        {
                            mHold = false;
                            ToastWaring("未找到该券");
                            return;
                        }

                        // Non-package coupons display their own price, rounded to 2 decimals, as
                        // the deduction.
                        foreach (var mtAndElmCoupon in voucherList)
                        {
                            mtAndElmCoupon.deduction_price = DecimalUtils.Trim(mtAndElmCoupon.price, 2);
                        }

                        lvVoucherList.ItemsSource = voucherList;
                    }

                    mHold = false;
                }, err =>
                {
                    ToastWaring(err);
                    mHold = false;
                }
            );
        }


        /// <summary>
        /// F11 and the verify button always re-query, even when a result is already held, and
        /// replace the list.
        /// </summary>
        public void OnClickFunctionButton()
        {
            queryCoupon();
        }

        /// <summary>
        /// Toggles the checked state of the row under the mouse. ContainerFromElement maps the
        /// clicked child element to its row container, and a click outside any row does nothing to
        /// the list.
        /// </summary>
        private void OnClickVoucher(object sender, MouseButtonEventArgs e)
        {
            var listBoxItem =
                ItemsControl.ContainerFromElement(lvVoucherList, e.OriginalSource as DependencyObject) as
                    ListBoxItem;
            if (listBoxItem == null) return;
            
            var mtAndElmCoupon = listBoxItem.DataContext as MtAndDy;
            if (mtAndElmCoupon != null)
            {
                mtAndElmCoupon.isCheck = !mtAndElmCoupon.isCheck;
                // The list is refreshed after toggling so that the bound rows are redrawn with the
                // new flag.
                lvVoucherList.Items.Refresh();
            }

            e.Handled = true;
        }

        /// <summary>
        /// The F3 handler toggles the highlighted row the same way a mouse click does; it does
        /// nothing when no row is selected.
        /// </summary>
        private void SelectedVoucher()
        {
            object obj = lvVoucherList.SelectedItem;
            if (!(obj is MtAndDy mtAndElmCoupon)) return;
            mtAndElmCoupon.isCheck = !mtAndElmCoupon.isCheck;
            lvVoucherList.Items.Refresh();
        }
    }
}
