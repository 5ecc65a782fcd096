/*
 * Works out and applies payment-side changes to an Order: automatic and manual erasing of small
 * change, whole-order discounts, taking a payment line back off, coupon entry, member login and
 * member coupon lookup. Entry points read shop, cashier and operator settings from GlobalSetting,
 * ShopConfigUtils and AuthManager. They then either change the Order directly or open a modal
 * dialog whose confirm delegate changes it and calls the caller's callback. Removing a paid line
 * may first make a synchronous HTTP call to reverse it on the server, and throws TaskException
 * when that call returns null or fails. All methods are static and the class keeps no state of its
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ride.module.coupon;
using Ride.module.member;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.view;
using Ride.view.dialog;
using Ride.view.dialog.InputDialog;
using Ride.module.member.model;
using Ride.net.result;
using InputDialog = Ride.view.dialog.InputDialog;

namespace Ride.util
{
    public class PayBsProxy
    {
        /// <summary>
        /// Applies an automatic erase to the order's unpaid amount when the cashier settings allow
        /// it for the payment named curPayName, and returns true only when a non-zero amount was
        /// applied; every failed setting check returns false without touching the order.
        /// </summary>
        public static bool AutoErase(Order order, string curPayName = "")
        {
            CashierSetting cashierSetting = GlobalSetting.Get().CashierSetting;
            if (!cashierSetting.AutoEraseEnable) return false; // 未开启自动抹零

            // Null becomes empty so the Equals calls below cannot throw on a null name.
            if (string.IsNullOrEmpty(curPayName)) curPayName = "";

            // EraseUnit codes: -1 turns erasing off, 2 is treated like 0 and 3 like 1, so from
            // here on 0 means a 0.1 step, 1 a 1 step and any other value a 10 step.
            int EraseUnit = cashierSetting.EraseUnit;
            if (EraseUnit == -1)
                return false; // 不抹零
            else if (EraseUnit == 2)
                EraseUnit = 0;
            else if (EraseUnit == 3)
                EraseUnit = 1;

            if (cashierSetting.EraseOnlyCash && !curPayName.Equals("现金支付"))
            {
                return false; // 只有现金抹零
            }

            // With EraseAfterDiscount on, nothing is erased until the order already holds a "打折"
            // payment line.
            if (cashierSetting.EraseAfterDiscount && !order.ContainPay("打折"))
            {
                return false; // 打折后抹零
            }

            PayMethod erase = order.GetPayByName("抹零");
            if (erase != null)
            {
                // A manually entered erase line (is_auto false) is left alone and blocks automatic
                // erasing.
                if (!erase.is_auto) return false;
                // An existing automatic erase is kept as is when the order already carries one of
                // these payment lines; otherwise it is removed before getUnpaidPrice is called, so
                // the amount is worked out again.
                if ((order.ContainPay("现金支付")
                     || (cashierSetting.EraseOnlyMobile && order.ContainPay("微信支付"))
                     || order.ContainPay("支付宝支付")) || order.ContainPay("银联支付")) return false;
                order.RemovePay(erase);
            }

            decimal fraction;
            // digit_count is 1 - EraseUnit: one decimal place for unit 0, none for unit 1, and
            // negative for the 10 step, which the rounding branch clamps to 0.
            int digit_count = 3 - EraseUnit - 2;
            // The step is the erase granularity as a decimal, rounded to one place: 0.1 for unit
            // 0, 1 for unit 1, 10 otherwise.
            decimal step = new decimal(EraseUnit == 0 ? 0.1f : (EraseUnit == 1 ? 1f : 10f));
            step = decimal.Round(step, 1);
            decimal unpaidPrice = new decimal(order.getUnpaidPrice());

            // Amounts at or below one step are never erased, so an order of 0.08 with a 0.1 step
            // stays as it is rather than being erased to nothing.
            if (unpaidPrice <= step) return false;

            if (cashierSetting.EraseRound)
            {
                if (digit_count <= 0) digit_count = 0;
                // Rounding mode: the erase is the unpaid price minus DecimalUtils.Trim2decimal of
                // its text at digit_count places; the invariant culture keeps a dot as decimal
                // separator whatever the machine's culture.
                decimal target = DecimalUtils.Trim2decimal(unpaidPrice.ToString(System.Globalization.CultureInfo.InvariantCulture), digit_count);
                fraction = unpaidPrice - target;
            }
            else
            {
                // Otherwise the erase is the remainder below one step: 12.34 gives 0.04 with step
                // 0.1, 0.34 with step 1 and 2.34 with step 10.
                fraction = unpaidPrice % step;
            }

            // The amount goes to order.fraction as a float with the flag true, which this file
            // passes only for automatic erasing; manual erases in ShowEraseDialog use the
            // one-argument call.
            if (fraction != decimal.Zero) order.fraction((float)fraction, true);

            return fraction != decimal.Zero;
        }

        /// <summary>
        /// Counterpart of AutoErase for "刷码支付": it runs only when EraseOnlyMobile is on and
        /// curPayName is exactly that name, with the same unit mapping, step and remainder logic.
        /// </summary>
        public static bool AutoEraseOnlyMobile(Order order, string curPayName = "刷码支付")
        {
            CashierSetting cashierSetting = GlobalSetting.Get().CashierSetting;
            if (!cashierSetting.AutoEraseEnable) return false; // 未开启自动抹零

            int EraseUnit = cashierSetting.EraseUnit;
            if (EraseUnit == -1)
                return false; // 不抹零
            else if (EraseUnit == 2)
                EraseUnit = 0;
            else if (EraseUnit == 3)
                EraseUnit = 1;

            if (!cashierSetting.EraseOnlyMobile || !curPayName.Equals("刷码支付"))
            {
                return false; // 只有刷码支付抹零
            }

            if (cashierSetting.EraseAfterDiscount && !order.ContainPay("打折"))
            {
                return false; // 打折后抹零
            }

            PayMethod erase = order.GetPayByName("抹零");
            if (erase != null)
            {
                if (!erase.is_auto) return false;
                // Unlike AutoErase, a cash line keeps the existing automatic erase only when
                // EraseOnlyCash is on, "微信支付" or "支付宝支付" lines only when EraseOnlyMobile is on,
                // and a "银联支付" line always.
                if ((cashierSetting.EraseOnlyCash && order.ContainPay("现金支付"))
                     || (cashierSetting.EraseOnlyMobile && (order.ContainPay("微信支付") || order.ContainPay("支付宝支付"))) || order.ContainPay("银联支付")) return false;
                order.RemovePay(erase);
            }

            decimal fraction;

            int digit_count = 3 - EraseUnit - 2;

            decimal step = new decimal(EraseUnit == 0 ? 0.1f : (EraseUnit == 1 ? 1f : 10f));
            step = decimal.Round(step, 1);
            decimal unpaidPrice = new decimal(order.getUnpaidPrice());

            if (unpaidPrice <= step) return false;


            if (cashierSetting.EraseRound)
            {
                if (digit_count <= 0) digit_count = 0;
                // Here the trimmed target comes from DecimalUtils.Trim and is converted to
                // decimal, where AutoErase uses Trim2decimal.
                decimal target = new decimal(DecimalUtils.Trim(unpaidPrice.ToString(System.Globalization.CultureInfo.InvariantCulture), digit_count));
                fraction = unpaidPrice - target;
            }
            else
            {
                fraction = unpaidPrice % step;
            }

            if (fraction != decimal.Zero) order.fraction((float)fraction, true);

            return fraction != decimal.Zero;
        }

        /// <summary>
        /// Opens the whole-order discount dialog behind whichever gate applies: a rights request
        /// when the operator lacks the "打折" right, otherwise the shop's discount password when one
        /// is set, typed in or given by swiping a card depending on
        /// GetDiscountRequiresPasswordCard. Each gate opens ShowDiacountDialog only from its own
        /// callback.
        /// </summary>
        public static void ShowDiscountDialog(Window owner, Order order, Action<float> ac, Action<string> err)
        {
            if (AuthManager.Get().unable("打折"))
            {
                var squestDialog = new ApplyForRightDialog(owner, "打折");
                squestDialog.SetListener(delegate (string param)
                {
                    // The granted value, divided by 10, becomes the dialog's limiting value in
                    // place of the operator's own minimum: a value that trims to 8 gives a limit
                    // of 0.8.
                    ShowDiacountDialog(order, owner, ac, DecimalUtils.Trim(param, 3) / 10); // 点转折扣
                });
                squestDialog.ShowDialog();
            }
            else
            {
                var DiscountRequiresPassword = ShopConfigUtils.Get().GetDiscountRequiresPassword();
                if (DiscountRequiresPassword.NotEmpty())
                {
                    if (!ShopConfigUtils.Get().GetDiscountRequiresPasswordCard())
                    {
                        new InputDialog.DiscountRequiresPsDialog(new Action(() =>
                        {
                            ShowDiacountDialog(order, owner, ac);
                        }), owner).ShowDialog();
                    }
                    else
                    {
                        BrushCardInputPswDialog dialog = new BrushCardInputPswDialog(owner, "整单打折");
                        dialog.SetListing(delegate (bool isRight)
                        {
                            // A wrong card password ends here without opening the discount dialog.
                            if (!isRight) return;
                            ShowDiacountDialog(order, owner, ac);
                        });
                        dialog.ShowDialog();
                    }
                }
                else
                {
                    ShowDiacountDialog(order, owner, ac);
                }
            }
        }

        /// <summary>
        /// Shows the discount input for order; a limiting of zero or less falls back to
        /// AuthManager's minimum discount. On confirm the value is trimmed to three decimal places,
        /// applied to the whole order, reported, and passed to ac.
        /// </summary>
        public static void ShowDiacountDialog(Order order, Window owner, Action<float> ac, float limiting = 0)
        {
            var dialog = new InputDiscountDialog(order, owner)
            {
                ActionConfirm = delegate (float value)
                {
                    var discount = DecimalUtils.Trim(value, 3);
                    order.discount(discount, false, "整单打折"); // 单笔订单打折
                    Reporter.Get().discountForOrder(discount);
                    ac?.Invoke(discount);
                }
            };
            dialog.SetLimiting(limiting <= 0 ? AuthManager.Get().getMinDiscount() : limiting);
            dialog.ShowDialog();
        }

        /// <summary>
        /// Lets the operator enter an erase amount by hand, capped by both the rights limit and the
        /// order's unpaid price.
        /// </summary>
        public static void ShowEraseDialog(Window window, Order order, Action<bool, String> ac)
        {
            float max = 0;
            if (AuthManager.Get().unable("抹零"))
            {
                // ShowDialog is modal, so after it returns comeOn tells whether the rights
                // listener fired; if it did not, no erase dialog opens.
                var comeOn = false;
                ApplyForRightDialog squestDialog = new ApplyForRightDialog(window, "抹零");
                squestDialog.SetListener(delegate (string param)
                {
                    // The granted limit, trimmed to two places, replaces the operator's own
                    // maximum unless it is zero or less.
                    max = DecimalUtils.Trim(param, 2);
                    comeOn = true;
                });
                squestDialog.ShowDialog();
                if (!comeOn) return;
            }

            float unpaidPrice = order.getUnpaidPrice();
            PayMethod erasePay = order.GetPayByName("抹零");

            if (max <= 0) max = AuthManager.Get().getMaxFraction();

            float fractionLimit = unpaidPrice - 0.01f; // 最后需要1分钱
            if (fractionLimit > max)
                fractionLimit = max;

            // Worked example: unpaid 20.00, max 5 and an existing erase line of 1.50 give
            // min(19.99, 5) = 5, then 5 - 1.50 = 3.50 still erasable; the limit never goes below
            // 0.
            if (erasePay != null)
                fractionLimit = fractionLimit - erasePay.price > 0 ? fractionLimit - erasePay.price : 0;

            // At zero the order already carries as much erase as it may, so only a toast is shown.
            if (fractionLimit <= 0)
            {
                Toast.InfoGlobal("当前订单已不能抹零");
            }
            else
            {
                var dialog = new ShowHandEraseDialog(order, window);
                dialog.SetLimit(fractionLimit);
                dialog.tvHint.Text = "最高可抹零" + DecimalUtils.Format(fractionLimit) + "元";
                dialog.SetAction(delegate (string s)
                {
                    var fraction = DecimalUtils.Trim(s, 2);
                    // The entry is checked here only against the unpaid price read before the
                    // dialog opened; returning false hands the rejection back to the dialog.
                    if (fraction >= unpaidPrice)
                    {
                        Toast.InfoGlobal("超出抹零限制");
                        return false;
                    }

                    // A manual erase uses the one-argument fraction call and then reports success
                    // with an empty message.
                    order.fraction(fraction);
                    ac?.Invoke(true, "");
                    return true;
                });
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Takes one payment line off the order and undoes its effect, branching on the line's
        /// kind. Null or lines not in pay_list are ignored, and a line not yet paid is just removed
        /// with no server call. Server reversals are synchronous, and a null or failed result
        /// throws TaskException before the line is removed, so callers must catch it.
        /// </summary>
        public static void RemovePayMethod(Window window, Order mOrder, PayMethod pay)
        {
            if (pay == null || !mOrder.pay_list.Contains(pay)) return;

            if (!pay.paid)
            {
                mOrder.pay_list.Remove(pay);
                return;
            }
            else if (pay.isDiscount())
            {
                // The coupon is rolled back on the server, keyed by the order number, only if some
                // product's discount came from "优惠券折扣".
                if (mOrder.pro_list.Any(pro => pro.IsDiscounted() && pro.DiscountFrom.Equals("优惠券折扣"))) // 使用了优惠券
                {
                    // 优惠券归还
                    ParamsMap paramsMap = new ParamsMap();

                    BaseResult result = HttpRequester.PostSync<BaseResult>(ApiClient.COUPON_ROLLBACK_COUPON,
                        paramsMap.Put("orderNo", mOrder.getNo()));
                    if (result == null)
                    {
                        throw new TaskException("优惠券取消失败失败：网络不给力");
                    }
                    else
                    {
                        if (!result.IsSucceed())
                        {
                            throw new TaskException("优惠券取消失败失败：" + result.errmsg);
                        }
                    }
                }

                // Discount, gift and member-price lines are undone through the Order's cancel
                // methods; this method does not itself remove them from pay_list.
                mOrder.cancelDiscount();
                return;
            }
            else if (pay.isGift())
            {
                mOrder.cancelGift();
                return;
            }
            else if (pay.isVipPriceDiscount())
            {
                mOrder.cancelVipPrice();
                return;
            }
            else if (pay.isShoppingCard())
            {
                // Shopping-card and wallet lines without a pay_no are removed locally with no
                // refund call.
                string payNo = pay.pay_no;
                if (!string.IsNullOrEmpty(payNo))
                {
                    ParamsMap paramsMap = new ParamsMap();

                    BaseResult result = HttpRequester.PostSync<BaseResult>(ApiClient.REFUND_SHOPPING_CARD_PAY,
                        paramsMap.Put("no", payNo));
                    if (result == null)
                    {
                        throw new TaskException("购物卡退款失败：网络不给力");
                    }
                    else
                    {
                        if (!result.IsSucceed())
                        {
                            throw new TaskException("购物卡退款失败：" + result.errmsg);
                        }
                    }
                }

                mOrder.pay_list.Remove(pay);
            }
            else if (pay.isWallet() || pay.isGiveWallet())
            {
                string payNo = pay.pay_no;
                if (!string.IsNullOrEmpty(payNo))
                {
                    ParamsMap paramsMap = new ParamsMap();

                    BaseResult result = HttpRequester.PostSync<BaseResult>(ApiClient.WALLET_PAY_REFUND,
                        paramsMap.Put("pay_no", payNo));
                    if (result == null)
                    {
                        throw new TaskException("余额退款失败：网络不给力");
                    }
                    else
                    {
                        if (!result.IsSucceed())
                        {
                            throw new TaskException("余额退款失败：" + result.errmsg);
                        }
                    }
                }

                // 如果当前member是支付余额者
                Member member = mOrder.member;
                var wallet = pay.price;
                // The refunded price goes back into the member's wallet only when the order's
                // member holds the card that paid; the wallet string is trimmed to two places,
                // increased and formatted again.
                if (!string.IsNullOrEmpty(pay.card_no) && member != null && member.getCardNo().Equals(pay.card_no))
                {
                    member.wallet = DecimalUtils.Format(DecimalUtils.Trim(member.wallet, 2) + wallet);
                }

                var memberFirstDeductWallet = ShopConfigUtils.Get().IsMemberFirstDeductWallet();

                // Undoes the split of the wallet payment between present wallet and cash balance.
                // If the price equals both parts together within 0.001, both reset to 0.
                // Otherwise, with IsMemberFirstDeductWallet on, cash balance is backed out first:
                // price 30 with cash 20 and present 15 leaves cash 0 and present 5. With it off,
                // present goes first and the same numbers leave present 0 and cash 5; neither part
                // goes below 0.
                if (Math.Abs(wallet - mOrder.now_deduct_present_wallet - mOrder.now_deduct_cash_balance) < 0.001)
                {
                    mOrder.now_deduct_present_wallet = 0;
                    mOrder.now_deduct_cash_balance = 0;
                }
                else
                {
                    if (memberFirstDeductWallet)
                    {
                        wallet -= mOrder.now_deduct_cash_balance;
                        mOrder.now_deduct_cash_balance = 0;
                        if (wallet > 0)
                        {
                            mOrder.now_deduct_present_wallet -= wallet;
                        }

                        if (mOrder.now_deduct_present_wallet < 0) mOrder.now_deduct_present_wallet = 0;
                    }
                    else
                    {
                        wallet -= mOrder.now_deduct_present_wallet;
                        mOrder.now_deduct_present_wallet = 0;
                        if (wallet > 0)
                        {
                            mOrder.now_deduct_cash_balance -= wallet;
                        }

                        if (mOrder.now_deduct_cash_balance < 0) mOrder.now_deduct_cash_balance = 0;
                    }
                }

                mOrder.pay_list.Remove(pay);
            }
            else if (pay.isBonusPay())
            {
                // The bonus payment is removed only once its refund succeeds, so a failed refund
                // throws with the payment still on the order.
                var payNo = pay.pay_no;
                if (string.IsNullOrEmpty(payNo))
                {
                    mOrder.pay_list.Remove(pay);
                    return;
                }
                ParamsMap paramsMap = new ParamsMap();
                LorsaliaResult<Member> memberResult =
                    HttpRequester.PostSync<LorsaliaResult<Member>>(ApiClient.BONUS_REFUND,
                        paramsMap.Put("no", payNo));
                if (memberResult == null)
                {
                    throw new TaskException("积分退款失败：网络不给力");
                }
                else if (!memberResult.IsSucceed())
                {
                    throw new TaskException("积分退款失败：" + memberResult.getErrMsg());
                }
                mOrder.pay_list.Remove(pay);

                // 如果当前member是支付积分者
                Member member = mOrder.member;
                // The member's bonus is taken from the member the server returns, and only when
                // its card number matches the order's member.
                if (memberResult?.data != null && member != null && memberResult.data.getCardNo().Equals(member.getCardNo()))
                    member.bonus = memberResult.data.bonus;
            }
            else if (pay.is_coupon && pay.coupon_id.NotEmpty())
            {
                // Voucher lines with a coupon_id are cancelled on the server by shop id, the
                // line's order_no and its id as verify_id; a null result throws naming the
                // voucher.
                ParamsMap param = new ParamsMap();
                param.Put("shop_id", ShopConfigUtils.Get().GetShopId());
                param.Put("no", pay.order_no);
                param.Put("verify_id", pay.id);
                BaseResult res = HttpRequester.PostSync<BaseResult>(ApiClient.CANCEL_VERIFY, param);
                if (res == null) throw new TaskException("撤销券失败：" + pay.name);
                if (!res.IsSucceed()) throw new TaskException(res.getErrMsg());
                mOrder.pay_list.Remove(pay);

                // 将同批次的付款记录一起移除: the batch's discount line goes with it; the batch's
                // other vouchers hold their own verify ids and stay.
                foreach (var method in mOrder.pay_list.Where(method => method.is_coupon && method.type.Equals("优惠") && method.coupon_id.NotEmpty() && method.coupon_id.Equals(pay.coupon_id)))
                {
                    // break stops after the first match, which also ends the enumeration before
                    // the Where query reads the list it just changed; List<T> throws
                    // InvalidOperationException when enumeration goes on after a change.
                    mOrder.pay_list.Remove(method);
                    break;
                }
            }
            else if (pay.isPromotionPay())
            {
                // Each promotion kind has its own Order cancel method for the price difference it
                // applied, called before the line is removed; the meet-price reduction is
                // cancelled per promotion_id.
                mOrder.cancelPromotionPlanDiffPrice();
                mOrder.pay_list.Remove(pay);
            }
            else if (pay.isMeetCountReducePromotionPay())
            {
                mOrder.cancelPromotionStagedDiffPrice();
                mOrder.pay_list.Remove(pay);
            }
            else if (pay.isComboReducePromotionPay())
            {
                mOrder.cancelComboPromotionDiffPrice();
                mOrder.pay_list.Remove(pay);
            }
            else if (pay.isSpecialComboReducePromotionPay())
            {
                mOrder.cancelPromotionSpecialComboDiffPrice();
                mOrder.pay_list.Remove(pay);
            }
            else if (pay.isProExtraSpecialDiffPrice())
            {
                mOrder.cancelExtraSpecialDiffPrice();
                mOrder.pay_list.Remove(pay);
            }
            else if (pay.isProSecondSpecialPriceDiffPrice())
            {
                mOrder.cancelSecondSpecialPriceDiffPrice();
                mOrder.pay_list.Remove(pay);
            }
            else if (pay.isMeetPriceReducePromotionPay())
            {
                mOrder.cancelMeetPriceReducePrice(pay.promotion_id);
                mOrder.pay_list.Remove(pay);
            }
            else
            {
                // Any other kind of line is removed with no further action.
                mOrder.pay_list.Remove(pay);
            }
        }

        /// <summary>
        /// Opens coupon lookup; the dialog works on OrderManager's current order, while the
        /// duplicate check reads the pay_list of order.
        /// </summary>
        public static void ShowInputCouponDialog(Window window, Order order,
            Action<bool, PayMethod, string> ac)
        {
            var dialog = new QueryCouponDialog(OrderManager.Get().GetOrder(), window)
            {
                ActionOk = delegate (PayMethod coupon)
                {
                    // A null coupon reports success with no line, so the caller still refreshes.
                    if (coupon == null)
                    {
                        ac?.Invoke(true, null, ""); // update 用券折扣变化
                    }
                    else
                    {
                        var card_no = coupon?.card_no;
                        // A coupon whose card_no matches a coupon line already on the order is
                        // refused; the first match is named in the message and nothing is added.
                        foreach (PayMethod method in order.pay_list.Where(payMethod =>
                            payMethod.is_coupon && payMethod.card_no.Equals(card_no)))
                        {
                            ac?.Invoke(false, null, "不能使用相同优惠券：" + method.name);
                            return;
                        }

                        // New coupons are added through OrderManager, not straight onto order.
                        OrderManager.Get().AddPay(coupon);
                        ac?.Invoke(true, coupon, "");
                    }
                }
            };
            // Focus returns to the owner window when the dialog closes.
            dialog.Closed += delegate (object sender, EventArgs args)
            {
                window?.Focus();
            };
            dialog.ShowDialog();
        }

        public static void ShowInputMeiTuanCouponDialog(Window window, Order order,
            Action<bool, PayMethod, string> ac)
        {
            // This dialog and the next one forward whatever coupon their lookup returns, with no
            // duplicate check here.
            var dialog = new QueryMeituanCouponDialog(order, window)
            {
                ActionOk = delegate (PayMethod coupon) { ac?.Invoke(true, coupon, ""); }
            };
            dialog.ShowDialog();
        }
        
        public static void ShowInputDouYinCouponDialog(Window window, Order order,
            Action<bool, PayMethod, string> ac)
        {
            var dialog = new QueryDouYinCouponDialog(order, window)
            {
                ActionOk = delegate (PayMethod coupon) { ac?.Invoke(true, coupon, ""); }
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Finds a member through a fuzzy or an exact query dialog depending on IsFuzzyQueryMember.
        /// action always receives the member; only when the owner window is active and the member's
        /// rights are valid does VipBsProxy.vipGiftRights run afterwards, with failures shown as a
        /// toast and successes ignored.
        /// </summary>
        public static void LoginMember(Window window, Action<Member> action)
        {
            if (GlobalSetting.Get().CommonSetting.IsFuzzyQueryMember)
            {
                FuzzyQueryMemberDialog dialog = new FuzzyQueryMemberDialog(window);
                dialog.SetOkAction(member =>
                {
                    if (window.IsActive && member.RightIsValid())
                    {
                        action.Invoke(member);
                        VipBsProxy.vipGiftRights(member, window, (suc, msg) =>
                        {
                            if (suc)
                            {

                            }
                            else
                            {
                                Toast.InfoGlobal(msg);
                            }
                        });
                    }
                    else
                    {
                        action.Invoke(member);
                    }
                });
                dialog.ShowDialog();
            }
            else
            {
                QueryMemberDialog dialog = new QueryMemberDialog("", window);
                dialog.setOKAction(delegate (Member member)
                {
                    if (window.IsActive && member.RightIsValid())
                    {

                        action.Invoke(member);
                        VipBsProxy.vipGiftRights(member, window, (suc, msg) =>
                        {
                            if (suc)
                            {

                            }
                            else
                            {
                                Toast.InfoGlobal(msg);
                            }
                        });
                    }
                    else
                    {
                        action.Invoke(member);
                    }

                });
                dialog.ShowDialog();

            }
        }

        /// <summary>
        /// Same flow as LoginMember, with the member found by a scan dialog.
        /// </summary>
        public static void LoginMemberForFaceOrCode(Window window, Action<Member> action)
        {
            ScanLoginMemberDialog dialog = new ScanLoginMemberDialog(window);
            dialog.setOKAction(delegate (Member member)
            {
                if (window.IsActive && member.RightIsValid())
                {
                    action.Invoke(member);
                    VipBsProxy.vipGiftRights(member, window, (suc, msg) =>
                    {
                        if (suc)
                        {

                        }
                        else
                        {
                            Toast.InfoGlobal(msg);
                        }
                    });
                }
                else
                {
                    action.Invoke(member);
                }

            });
            dialog.ShowDialog();

        }

        //会员促销
        public static void MemberSelectCoupon(Window window, string vipNo, Action<List<Voucher>> action)
        {
            // Returns without calling action when the window is inactive or vipNo is empty.
            if (!window.IsActive) return;
            if (vipNo.IsEmpty()) return;
            string company_id = ShopConfigUtils.Get().GetShop().company_id;
            string shop_id = ShopConfigUtils.Get().GetShop().id;
            ParamsMap paramsMap = new ParamsMap();
            paramsMap.Put("company_id", company_id);
            paramsMap.Put("shop_id", shop_id);
            paramsMap.Put("vip_no", vipNo);
            paramsMap.Put("type", "可用");
            // Synchronous lookup of the member's "可用" coupons for this company and shop.
            QueryMemberCouponResult memberCouponResult =
                HttpRequester.PostSync<QueryMemberCouponResult>(ApiClient.QUERY_MEMBER_COUPON,
                    paramsMap, 10);

            if (memberCouponResult != null && memberCouponResult.IsSucceed())
            {
                List<Voucher> data =
                    memberCouponResult.result;
                action.Invoke(data);
            }
            else
            {
                // On a null or failed result the message is toasted and action is not called.
                Toast.InfoGlobal(memberCouponResult == null ? "网络不给力" : memberCouponResult.getErrMsg());
            }
        }
    }
}
