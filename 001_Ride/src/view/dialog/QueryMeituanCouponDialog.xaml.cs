/*
 * Looks up a coupon code typed into tbInput and then redeems it against the order in two steps.
 * While no voucher is stored, Enter, F11 and the verify button run queryCoupon. It posts the code
 * asynchronously, stores the result in voucher and shows gCoupon with the title and face value.
 * For package vouchers it also sums OneCoupontotalPrice from the voucher's product list, opening
 * MTAndDYSelectedProDialog for the user to pick products when the server returns none. Once
 * voucher is set, Enter runs OnClickConfirm, which checks usage limits (and, for package vouchers,
 * product quantities and value), posts a write-off request and hands the resulting PayMethod to
 * ActionOk before closing.
 */
using HandyControl.Controls;
using Newtonsoft.Json;
using RestSharp;
using Ride.module.coupon;
using Ride.module.hotkey;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view.dialog.InputDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ride.view.dialog
{
    /// <summary>
    /// QueryMeituanCouponDialog.xaml 的交互逻辑
    /// </summary>
    public partial class QueryMeituanCouponDialog : BaseDialog
    {
        /// <summary>
        /// Set while a query request is in flight and cleared when its callbacks finish or fail;
        /// both queryCoupon and OnClickConfirm refuse to start while it is true.
        /// </summary>
        private bool mHold;

        /// <summary>
        /// Chosen by queryCoupon from voucher.type; it decides which redemption branch
        /// OnClickConfirm runs.
        /// </summary>
        private bool isVoucher;

        private float mPriceUnpaid;
        private Ride.module.order.model.Order mOrder;

        public System.Action<PayMethod> ActionOk { get; set; }

        private string mOrderNo;


        private string code;

        /// <summary>
        /// Null until a query returns a result; OnClickConfirm uses null to mean the code still has
        /// to be queried, and non-null to mean the coupon can be redeemed.
        /// </summary>
        private MtAndDyVoucher voucher;
        public QueryMeituanCouponDialog(Ride.module.order.model.Order order, System.Windows.Window window) : base(window)
        {
            mOrder = order;
            mOrderNo = order.getNo();
            InitializeComponent();
        }

        protected override void InitData()
        {
            enableHotKeyFuse = false;
            // Every key is put with REPLACE, so a repeated key overwrites the earlier action. Back
            // is mapped because typed characters are appended to tbInput by OnTextInput, not by
            // the text box itself.
            Map<Key, System.Action> map = new Map<Key, System.Action>();
            map.Put(Key.Back, () =>
            {
                BackSpace();
            }, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Enter, () =>
            {
                OnClickConfirm();
            }, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.F11, () =>
            {
                OnClickFunctionButton();
            }, KeyAlreadyExistAction.REPLACE);

            map.Put(Key.Up, () =>
            {
                Up();
            }, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Down, () =>
            {
                Down();
            }, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);

        }

        /// <summary>
        /// Acts only once a coupon is shown and never goes below 1: "3" becomes "2", while "1"
        /// stays "1".
        /// </summary>
        private void Down()
        {
            if (gCoupon.Visibility != Visibility.Visible) return;
            var text = tbUseNum.Text;
            var useNum = DecimalUtils.ParseInt(text);
            if (useNum > 1)
            {
                tbUseNum.Text = DecimalUtils.Format(--useNum);
            }
        }

        /// <summary>
        /// No upper bound here; the max_num limit is only enforced when OnClickConfirm runs.
        /// </summary>
        private void Up()
        {
            if (gCoupon.Visibility != Visibility.Visible) return;
            var text = tbUseNum.Text;
            var useNum = DecimalUtils.ParseInt(text);
            tbUseNum.Text = DecimalUtils.Format(++useNum);
        }

        public override void InitView()
        {
            tbClose.OnClickDown((sender, args) =>
            {
                Close();
                args.Handled = true;
            });


            // Same floor of 1 as Down, but without the visibility check.
            gReduce.OnClickDown((sender, args) =>
            {
                int useNum = DecimalUtils.ParseInt(tbUseNum.Text);
                if (useNum > 1)
                    useNum--;
                tbUseNum.Text = useNum + "";
                args.Handled = true;
            });
            gAdd.OnClickDown((sender, args) =>
            {
                int useNum = DecimalUtils.ParseInt(tbUseNum.Text);
                useNum++;
                tbUseNum.Text = useNum + "";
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

        }

        /// <summary>
        /// First call queries the code; after a voucher is stored, it validates the chosen count
        /// and writes the coupon off on the server. Limit breaches and write-off failures are
        /// thrown and end up in the catch at the bottom as a toast.
        /// </summary>
        public void OnClickConfirm()
        {
            if (mHold)
            {
                ToastWaring("正在查询..", 2);
                return;
            }
            if (voucher == null)
            {
                code = tbInput.Text;
                if (string.IsNullOrEmpty(code))
                {
                    Toast.WaringGlobal("券码不能为空", 2);
                    return;
                }
                queryCoupon();
                return;
            }

            try
            {
                // queryCoupon only shows the coupon after checking that coupon_list has a first
                // entry; this index relies on that.
                var entity = voucher.coupon_list[0];
                if (isVoucher)
                {
                    var proList = voucher.prolist;
                    var orderProList = mOrder.pro_list;
                    if (proList == null || proList.Count <= 0)
                    {
                        mHold = false;
                        Toast.WaringGlobal("获取团购券使用条件失败", 2);
                        return;
                    }

                    //最大可用
                    int maxUseNum = DecimalUtils.ParseInt(entity.max_num);
                    //已使用数量
                    int usedNum = mOrder.pay_list.Count(payMethod => payMethod.is_coupon && payMethod.coupon_id.NotEmpty() && payMethod.coupon_id.Equals(voucher.coupon_id));

                    // Existing coupon payments on the order with the same coupon_id are added to
                    // the requested count. With max_num 2, one earlier payment and tbUseNum 2, the
                    // total is 3, which is over 2, so it throws.
                    usedNum = usedNum + DecimalUtils.ParseInt(tbUseNum.Text);
                    if (usedNum > maxUseNum)
                        throw new Exception(string.Format("该券使用已达到上限(最多使用{0}张)，不可再次使用", maxUseNum));


                    //验证
                    var lackPro = proList.Select(pro =>
                    {
                        return new
                        {
                            pro = pro,
                            needNum = orderProList
                            .Where(orderPro => orderPro.ProId.Equals(pro.proid))
                            .Sum(orderPro => orderPro.Num)
                        };
                    })
                    .Where(a => a.needNum < DecimalUtils.Trim(a.pro.num, 3) * DecimalUtils.ParseInt(tbUseNum.Text))
                    .Select(a => a.pro)
                    .Any();
                    // For each voucher product, the quantities of order lines with that ProId are
                    // summed and compared with num (trimmed to 3 decimals) times the use count. If
                    // the voucher needs 2 per use, the count is 2 and the order holds 3, then 3 <
                    // 4 and the coupon is refused.
                    if (lackPro)
                    {
                        mHold = false;
                        Toast.WaringGlobal("该订单不满足该团购券(x" + tbUseNum.Text + ")的使用条件", 2);
                        return;
                    }
                    //验证价值
                    var priceUserCouponPrice = OneCoupontotalPrice * DecimalUtils.ParseInt(tbUseNum.Text);
                    // The package value for the chosen count must reach the income for that count.
                    // With OneCoupontotalPrice 30, income 25 and count 2, 60 ≥ 50 passes.
                    if (priceUserCouponPrice < DecimalUtils.Trim(entity.income, 2) * DecimalUtils.ParseInt(tbUseNum.Text))
                    {
                        Toast.WaringGlobal("订单金额小于团购券的入账金额", 2);
                        return;
                    }

                    // The payment is priced at the income times the count, not at the face value;
                    // any gap is booked separately after the write-off.
                    PayMethod payMethod = PayMethod.NewMtVoucherPaymethod(voucher, mOrderNo, DecimalUtils.Trim(entity.income, 2) * DecimalUtils.ParseInt(tbUseNum.Text));

                    ParamsMap paramsMap = new ParamsMap();
                    paramsMap.Put("no", mOrderNo);
                    paramsMap.Put("shop_id", ShopConfigUtils.Get().GetShopId());
                    // The single coupon_list entry carries the card number, the count and the
                    // package value in fixed-point format as the original price.
                    List<CouponClass> coupon_list = new List<CouponClass>()
                        {
                            new CouponClass(){ code = payMethod.card_no,num=tbUseNum.Text,original_price = priceUserCouponPrice.ToString("F")}
                        };

                    var rs = new JsonObject()
                    {
                        ["coupon_id"] = payMethod.coupon_id,
                        ["code"] = tbInput.Text,
                        ["coupon_list"] = coupon_list
                    };
                    // The whole coupon object is sent as one JSON string field next to the order
                    // number and shop id.
                    paramsMap.Put("coupon", rs.ToString());
                    // A null or unsuccessful result throws a TaskException, so no payment is
                    // created or added when the write-off fails.
                    var localResult = HttpRequester.PostSync<GetVerifyThirdCouponResult>(ApiClient.WRITE_OFF_COUPON, paramsMap, 10, "");
                    if (localResult == null) throw new TaskException("优惠券核销失败：" + payMethod.name, "1");
                    if (!localResult.IsSucceed()) throw new TaskException(localResult.getErrMsg(), "1");

                    // When the value exceeds the income, the difference becomes a separate
                    // discount payment added through OrderManager before ActionOk receives the
                    // main payment. For example, 60 − 50 gives a discount of 10.
                    if (DecimalUtils.Trim(entity.income, 2) * DecimalUtils.ParseInt(tbUseNum.Text) < priceUserCouponPrice)
                    {
                        var discountCoupon = PayMethod.NewMtVoucherDiscountPaymethod(voucher, mOrderNo, priceUserCouponPrice - DecimalUtils.Trim(entity.income, 2) * DecimalUtils.ParseInt(tbUseNum.Text));
                        OrderManager.Get().AddPay(discountCoupon);
                    }
                    // The server's result becomes the payment id, linking the local payment to the
                    // write-off record.
                    payMethod.id = localResult.result;
                    payMethod.paid = true;

                    ActionOk?.Invoke(payMethod);

                    Close();
                }
                else
                {
                    // Plain coupons count earlier uses by card_no matched against
                    // voucher.coupon_id, rather than by coupon_id as package vouchers do.
                    int maxUseNum = DecimalUtils.ParseInt(entity.max_num);
                    int usedNum = mOrder.pay_list.Count(payMethod => payMethod.is_coupon && payMethod.card_no.NotEmpty() && payMethod.card_no.Equals(voucher.coupon_id));
                    usedNum = usedNum + DecimalUtils.ParseInt(tbUseNum.Text);
                    if (usedNum > maxUseNum)
                        throw new Exception(string.Format("该券使用已达到上限(最多使用{0}张)，不可再次使用", maxUseNum));


                    PayMethod payMethod = PayMethod.NewMtVoucherPaymethod(voucher, mOrderNo, DecimalUtils.Trim(entity.price, 2) * DecimalUtils.ParseInt(tbUseNum.Text));
                    // The price is entity.price times the count, capped at the order's unpaid
                    // amount only when that amount is positive. A price of 50 × 2 = 100 with 80
                    // unpaid becomes 80; with 0 unpaid it stays 100.
                    var unpaidPrice = mOrder.getUnpaidPrice() ;
                    if (payMethod.price.Gt(unpaidPrice) && unpaidPrice.Gt(0f))
                    {
                        payMethod.price = unpaidPrice;
                    }
                    ParamsMap paramsMap = new ParamsMap();
                    paramsMap.Put("no", mOrderNo);
                    paramsMap.Put("shop_id", ShopConfigUtils.Get().GetShopId());
                    List<CouponClass> coupon_list = new List<CouponClass>()
                        {
                            new CouponClass(){ code = payMethod.card_no,num=tbUseNum.Text,original_price = payMethod.price.ToString("F")}
                        };

                    var rs = new JsonObject()
                    {
                        ["coupon_id"] = payMethod.coupon_id,
                        ["code"] = tbInput.Text,
                        ["coupon_list"] = coupon_list
                    };
                    paramsMap.Put("coupon", rs.ToString());
                    var localResult = HttpRequester.PostSync<GetVerifyThirdCouponResult>(ApiClient.WRITE_OFF_COUPON, paramsMap, 10, "");
                    if (localResult == null) throw new TaskException("优惠券核销失败：" + payMethod.name, "1");
                    if (!localResult.IsSucceed()) throw new TaskException(localResult.getErrMsg(), "1");
                    // The payment is marked paid only after a successful write-off, then passed to
                    // ActionOk.
                    payMethod.paid = true;
                    payMethod.id = localResult.result;
                    ActionOk?.Invoke(payMethod);
                    Close();
                }
            }
            catch (Exception e)
            {
                // Clearing mHold here lets the user retry after a failed check or write-off.
                Toast.WaringGlobal(e.Message, 2);
                mHold = false;
                return;
            }
        }

        /// <summary>
        /// Each typed character is appended to tbInput directly, so deletion has to go through the
        /// Back hotkey.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            tbInput.AppendText(e.Text);
        }

        /// <summary>
        /// Drops the last character; empty input is left unchanged.
        /// </summary>
        private void BackSpace()
        {
            string originalString = tbInput.Text;
            int originalLength = originalString.Length;
            switch (originalLength)
            {
                case 0:
                    break;
                default:
                    {
                        tbInput.Text = originalString.Substring(0, originalLength - 1);
                    }
                    break;
            }
        }

        /// <summary>
        /// Value of one package voucher, recomputed from zero on each package query and read by
        /// OnClickConfirm for the value check, the original price and the discount.
        /// </summary>
        private float OneCoupontotalPrice = 0f;

        /// <summary>
        /// Sends the code with the shop id and a fixed type string, then fills the coupon panel
        /// from the asynchronous response.
        /// </summary>
        private void queryCoupon()
        {
            if (mHold)
                return;
            string id = tbInput.Text;
            if (string.IsNullOrEmpty(id))
            {
                Toast.WaringGlobal("请先输入券码", 2);
                return;
            }
            mHold = true;
            string shopId = ShopConfigUtils.Get().GetShopId();
            var paramsMap = new ParamsMap().Put("code", id).Put("shop_id", shopId).Put("type", "美团");
            HttpRequester.Post<QueryMTAndDYCouponResult>(ApiClient.QUERY_MEITUAN_COUPON, paramsMap, (data) =>
            {
                try
                {
                    if (!data.IsSucceed() || data.result == null)
                    {
                        mHold = false;
                        LogHelper.Warn("该券码不可用", data.getErrMsg());
                        ToastWaring("该券码不可用：" + data.getErrMsg(), 2);
                        return;
                    }
                    // The result is stored before the type and product checks, so voucher is
                    // already non-null even if a later check returns early.
                    voucher = data.result;
                }
                catch (Exception ex)
                {
                    Toast.WaringGlobal(ex.Message, 2);
                    mHold = false;
                    return;
                }

                // Only a type equal to the package-voucher literal takes the product-based path;
                // any other or empty type is treated as a plain coupon.
                isVoucher = voucher.type.NotEmpty() && voucher.type.Equals("套餐券");
                if (isVoucher)
                {
                    //套餐券处理
                    MtAndDy entity = voucher.coupon_list.FirstOrDefault();
                    if (entity == null)
                    {
                        mHold = false;
                        ToastWaring("未找到该券", 2);
                        return;
                    }
                    // When the server lists no products, the user picks them in a modal dialog.
                    // Its listener only replaces prolist with a non-empty list, and ShowDialog
                    // returns before the check below runs.
                    if (voucher.prolist == null || voucher.prolist.Count <= 0)
                    {
                        var window = new MTAndDYSelectedProDialog(this);
                        window.SetListener(list =>
                        {
                            if (list == null || list.Count <= 0)
                                return;
                            voucher.prolist = list;
                        });
                        window.ShowDialog();

                    }
                    if (voucher.prolist == null || voucher.prolist.Count <= 0)
                    {
                        mHold = false;
                        return;
                    }

                    List<MTAndDyPro> proList = voucher.prolist;

                    gCoupon.Visibility = Visibility.Visible;
                    tbCouponName.Text = entity.title;
                    OneCoupontotalPrice = 0f;
                    // The cashier setting picks the pricing source: the order lines' real unit
                    // price, or the product's list price from ProPool.
                    bool useDiscountPrice = GlobalSetting.Get().CashierSetting.IsUsedDiscountCouponOnDiscountPrice;
                    if (useDiscountPrice)
                    {
                        //用折扣价
                        var orderProList = mOrder.pro_list;
                        foreach (var mtAndElmPro in proList)
                        {
                            OrderPro orderPro;
                            try
                            {
                                // First throws when the order lacks that product; the catch skips
                                // it, so absent products add nothing to the value. A real price of
                                // 12 with num 2 adds 24.
                                orderPro = orderProList.First(pro => pro.ProId.Equals(mtAndElmPro.proid));
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                            OneCoupontotalPrice += orderPro.GetSingleRealPrice() * DecimalUtils.Trim(mtAndElmPro.num, 3);
                        }
                    }
                    else
                    {
                        //用一口价
                        var list = ProPool.Get().MapPro.Values.ToList();
                        foreach (var mtAndElmPro in proList)
                        {
                            Product pro;
                            try
                            {
                                // Same skip rule for products missing from the pool; the price is
                                // trimmed to 2 decimals and num to 3 before multiplying.
                                pro = list.First(pro => pro.proid.Equals(mtAndElmPro.proid));
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                            OneCoupontotalPrice += DecimalUtils.Trim(pro.price, 2) * (DecimalUtils.Trim(mtAndElmPro.num, 3));
                        }
                    }
                    tbCouponPrice.Text = "面值:" + DecimalUtils.Format(OneCoupontotalPrice) + "元";
                }
                else
                {
                    // Plain coupons show entity.price as the face value without any product
                    // lookup.
                    MtAndDy entity = voucher.coupon_list.FirstOrDefault();
                    if (entity == null)
                    {
                        mHold = false;
                        ToastWaring("未找到该券", 2);
                        return;
                    }
                    gCoupon.Visibility = Visibility.Visible;
                    tbCouponName.Text = entity.title;
                    tbCouponPrice.Text = "面值:" + DecimalUtils.Format(entity.price) + "元";
                }
                mHold = false;
            }, (err) =>
            {
                // Network errors reach this callback instead of the success one, so mHold is
                // released here too.
                ToastWaring(err, 2);
                mHold = false;
            });


        }

        /// <summary>
        /// Always queries again, even when a voucher is already stored, which replaces the stored
        /// voucher with the new result.
        /// </summary>
        public void OnClickFunctionButton()
        {
            queryCoupon();
        }
    }
}
