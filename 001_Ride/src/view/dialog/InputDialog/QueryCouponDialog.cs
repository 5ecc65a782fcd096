/*
 * Redeems a coupon against an order. A typed or scanned code goes to the coupon-query API, is
 * checked against the order, and on confirmation becomes a voucher PayMethod that is handed to
 * ActionOk. OnClickConfirm drives the flow: the first press on an unqueried code calls
 * queryCoupon(false), and that method's callback sets usable and calls OnClickConfirm again to
 * redeem. Discount-type coupons are instead verified synchronously on the server and applied as a
 * rate on every order line. When custom prices are allowed, a price box can create a manual
 * voucher with no code at all.
 */
using Ride.abcp;
using Ride.module.coupon;
using Ride.module.hotkey;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ride.view.dialog.InputDialog
{
    public class QueryCouponDialog : BaseKeyboardInputDialog
    {
        /// <summary>
        /// True while a query started from confirm is running, so a second confirm is refused. The
        /// success, failure and error callbacks all clear it.
        /// </summary>
        private bool mHold = false;
        private float mPriceUnpaid;    //订单剩余未付款价格
        /// <summary>
        /// Set only after a successful query. Any edit to the code box clears it, so a confirm
        /// redeems only the code that was last queried.
        /// </summary>
        private bool usable = false;
        private Order mOrder;
        private string mOrderNo;
        public Action<PayMethod> ActionOk { get; set; }
        /// <summary>
        /// Holds the last queried voucher or the manual voucher built from the price box. Nothing
        /// here resets it to null, so the manual-price branch can no longer run once it is set.
        /// </summary>
        private Voucher voucher;

        /// <summary>
        /// The order number is captured once here and used both in the query request and when
        /// building the PayMethod.
        /// </summary>
        public QueryCouponDialog(Order order, Window owner = null) : base("", owner)
        {
            mOrder = order;
            mOrderNo = order.getNo();
        }

        protected override void InitData()
        {
            base.InitData();
            enableHotKeyFuse = false;
            mIsDecimalType = false;
        }

        public override void InitView()
        {
            base.InitView();
            tvTitle.Text = "查询优惠券";
            tvHint.Text = "请扫优惠券或输入优惠券码";
            mAllowInputDot = false;
            mMaxLength = 32;
            crlKeyboard.SetFnText("验证(F11)");
            tbCouponHind.Visibility = Visibility.Visible;
            tvInput.FontSize = 20;
            tvInput.FontWeight = FontWeights.Normal;
            tvInput.Margin = new Thickness(0, 0, 10, 0);
            // Typing a code does not trigger the base handler; it only clears usable, so the new
            // code is queried when the user confirms.
            tvInput.TextChanged -= TextBox_TextChanged;
            tvInput.TextChanged += (sender, args) => usable = false;

            // The Up/Down hot keys, the price and remark boxes and the larger window are set up
            // only when custom prices are allowed.
            if (!GlobalSetting.Get().CashierSetting.AllowCustomPrice) return;
            Map<Key, Action> keyFun = new Map<Key, Action>();
            keyFun.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            keyFun.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, keyFun);

            mListTextBox.Add(tvPrice);
            mListTextBox.Add(tvRemark);

            this.Height = 600;
            this.Width = 500;
            crlKeyboard.Height = 280;
            gPriceInfo.Visibility = Visibility.Visible;
            gRemarkInfo.Visibility = Visibility.Visible;

            gPriceInfo.OnClickDown((sender, args) =>
            {
                SelectInputBox(tvPrice);
                args.Handled = true;
            });
            gRemarkInfo.OnClickDown((sender, args) =>
            {
                SelectInputBox(tvRemark);
                args.Handled = true;
            });

            // mAllowInputDot was turned off above for the coupon code. It is turned back on only
            // when custom prices may have decimals.
            if (GlobalSetting.Get().CashierSetting.CustomPriceAllowDecimals)
                mAllowInputDot = true;
        }

        //方向键上
        private void Up()
        {
            // Moves focus up the chain code, price, remark. With no box selected, or at the code
            // box, it does nothing.
            if (mCurTextBox == null || mCurTextBox == tvInput) return;
            if (mCurTextBox == tvPrice)
            {
                SelectInputBox(tvInput);
            }
            else if (mCurTextBox == tvRemark)
            {
                SelectInputBox(tvPrice);
            }
        }

        //方向键下
        private void Down()
        {
            // Moves focus down the same chain. The remark box is the last stop.
            if (mCurTextBox == null) return;
            if (mCurTextBox == tvInput)
            {
                SelectInputBox(tvPrice);
            }
            else if (mCurTextBox == tvPrice)
            {
                SelectInputBox(tvRemark);
            }
            else if (mCurTextBox == tvRemark)
            {
            }
        }

        public override void OnClickConfirm()
        {
            base.OnClickConfirm();
            // The price is read first because it decides whether the manual branch below runs.
            var price = tvPrice.Text.Trim(2);

            //手工输入金额抵现
            if (voucher==  null && tvInput.Text.IsEmpty() && price > 0) {
                if (price - mOrder.getUnpaidPrice() > 0.01)
                {
                    Toast.WaringGlobal("优惠金额不能大于未付金额");
                    return;
                }
                voucher = new Voucher { name = "自定义优惠券", price = DecimalExtensions.Format(price), no = "" };
                //推算核销券
                var method = PayMethod.newVoucherPaymethod(voucher, mOrderNo, true);
                // The method is marked paid before the cashier confirms, but ActionOk receives it
                // only if the alert is accepted.
                method.paid = true;
                this.AlertDialog("优惠券" + method.Name + ",价值" + method.UIPrice + "元,确认核销", () =>
                {
                    ActionOk?.Invoke(method);
                    this.Close();
                });
                return;
            }

            // From here on a code was typed. mHold stops a second query while one is running.
            if (mHold)
            {
                ToastWaring("正在查询..");
                return;
            }
            string code = tvInput.Text;
            if (string.IsNullOrEmpty(code))
            {
                ToastWaring("券码不能为空");
                return;
            }


            // On the first confirm for a code, this queries it and stops. The query callback then
            // calls OnClickConfirm again with usable set.
            if (!usable)
            {
                queryCoupon(false);
                return;
            }



            try
            {
                if (voucher == null) throw new Exception("错误的券");

                string type = voucher.type;
                //如果可用，则核销
                if (type.Equals("折扣券") )
                {
                    Map<string, string> map = new Map<string, string>();
                    map.Put("order_no", OrderManager.Get().GetOrder().getNo());
                    map.Put("no", voucher.no);
                    // This is a blocking call with a timeout of 10. A failed result throws and
                    // goes to the catch below before any line is discounted.
                    var result = HttpRequester.PostSync<VerifyCouponResult>(ApiClient.VERIFY_COUPON_BY_NO_CPT, map, 10, "");
                    // A null response or payload is reported with the voucher name. A failure code
                    // is reported with the server's message.
                    if (result?.result == null) throw new TaskException("优惠券核销失败：" + voucher.name,"1");
                    if (!result.IsSucceed()) throw new TaskException(result.getErrMsg(), "1");

                    List<OrderPro> pros = OrderManager.Get().GetPros();
                    foreach (var pro in pros)
                    {
                        pro.SetDiscountRate(voucher.price.Trim(2) / 100, "优惠券折扣");
                    }
                    OrderManager.Get().GetOrder().recountDiscountPrice();
                    // No payment method is created in this branch, so ActionOk gets null and the
                    // effect exists only in the recounted order.
                    ActionOk?.Invoke(null);
                    this.Close();
                    return;
                }



                //推算核销券
                var method = PayMethod.newVoucherPaymethod(voucher, mOrderNo, true);
                string package_proid = voucher.package_proid;
                // For package coupons, the matching 套餐 line loses its discounts and gift flag. Its
                // original single price then becomes the voucher value.
                if (!string.IsNullOrEmpty(type) && type.Equals("套餐券") )
                {
                    //如果有特价商品，则将原价置换回来
                    var packagePro = mOrder.pro_list.FirstOrDefault(pro => pro.ProId.Equals(package_proid) && pro.Type.Equals("套餐") );
                    if (packagePro == null) throw new Exception("未找到套餐商品:" + voucher.name);
                    if (packagePro.HasDiscounts())
                    {
                        packagePro.SetGift(false, "普通赠送");
                        packagePro.CancelDiscount();
                        packagePro.PromotionDiffPrice = 0;
                        mOrder.recountDiscountPrice();
                    }
                    method.price = packagePro.GetSingleOriginalPrice();
                }
                // This runs after the package adjustment. Any exception thrown here goes to the
                // catch below and resets usable.
                CouponUtils.CheckPriceAllow(voucher, mOrder, null);
                //如果券价格大于未支付金额，则按未支付金额核销
                var unpaidPrice = mOrder.getUnpaidPrice();
                // Caps the voucher at what is still unpaid: a 30 voucher against 20 unpaid is
                // redeemed as 20. When nothing is unpaid, the full price is kept.
                if (method.price.Gt(unpaidPrice) && unpaidPrice.Gt(0))
                    method.price = unpaidPrice;



                this.AlertDialog("优惠券" + method.Name + ",价值" + method.UIPrice + "元,确认核销", () =>
                {
                    ActionOk?.Invoke(method);
                    this.Close();
                });
            }
            catch (Exception e)
            {
                Toast.WaringGlobal(e.Message);
                // With usable cleared, the next confirm queries the code again instead of retrying
                // the failed voucher.
                usable = false;
                mHold = false;
            }

        }


        /// <summary>
        /// With verify true (F11), this only reports whether the coupon can be used. With verify
        /// false, it holds the dialog and, on success, calls OnClickConfirm to redeem. The request
        /// is asynchronous, and voucher, usable and mHold change only inside its callbacks.
        /// </summary>
        private void queryCoupon(bool verify)
        {
            if(!verify)
                mHold = true;
            string code = tvInput.Text;
            if (string.IsNullOrEmpty(code))
            {
                Toast.WaringGlobal("请先输入券码");
                return;
            }
            ParamsMap map = new ParamsMap();
            map.Put("no", code);
            map.Put("pay_price", mPriceUnpaid);
            map.Put("order_no", mOrderNo);
            map.Put("appid", "YOUR_APP_ID");
            HttpRequester.Post<QueryCouponResult>(ApiClient.QUERY_COUPON_BY_NO_CPT, map, data =>
            {
                try
                {
                    if (!data.IsSucceed() || data.result == null)
                    {
                        LogHelper.Warn("该券码不可用", data.getErrMsg());
                        throw new Exception("该券码不可用："+data.getErrMsg());
                    }
                    voucher = data.result;
                    // voucher is assigned before this check, so a coupon that fails isEnable still
                    // replaces the field. The failure is shown as a toast and usable is not set.
                    CouponUtils.isEnable(voucher, mOrder);
                }
                catch (Exception exception)
                {
                    Toast.WaringGlobal(exception.Message);
                    mHold = false;
                    return;
                }
                usable = true;
                mHold = false;
                if (verify)
                {
                    Toast.SuccessGlobal("该券可用");
                }
                else
                {
                    OnClickConfirm();
                }

            }, err =>
            {
                ToastWaring(err);
                mHold = false;
            });


        }
        /// <summary>
        /// F11 runs the query in verify mode, which checks the code without redeeming it.
        /// </summary>
        public override void OnClickFunctionButton()
        {
            queryCoupon(true);
        }
    }
}
