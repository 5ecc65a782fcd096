/*
 * Handles checkout, refunds, write-off and code lookup for the touch-screen cashier window. Pay
 * reprices the cart from member pricing or promotions and opens a PayDialog in one of three modes.
 * Refund orders go instead to CashRefundOrder, which checks offline mode, practice mode and an
 * empty cart, then asks for authorization before EnterCashRefund. Authorization is either a right
 * request or a refund password, typed or swiped; with neither configured the refund proceeds
 * directly. EnterCashRefund builds the refund payment and item JSON, takes mLock, and posts to the
 * server. Direct-channel refunds first call the channel synchronously and store a local record.
 * The methods share mListPro, mOrder, mOrderMng, mProCode and mLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using RestSharp;
using Ride.@global;
using Ride.hardware.scale;
using Ride.module.database.dbhelper;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.promotion.promotionactivity;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.payresult;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.net.websocket;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using Ride.view.dialog;
using InputDialog = Ride.view.dialog.InputDialog;
using RefundResult = Ride.net.result.RefundResult;

namespace Ride.view.window
{
    /// <summary>
    /// TouchScreenMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TouchScreenMainWindowDialog : BaseWindow, WebSocketWatcher, ScaleWeighListener, KeyboardEventListener
    {
        /// <summary>
        /// 移动支付后撤单，现金退款
        /// </summary>
        public void Refund()
        {
            // The checks run in a fixed order: offline mode, practice mode, empty cart. Only the
            // first failing one shows a warning, and none of them opens an authorization dialog.
            if (Global.sOfflineMode)
            {
                Toast.WaringGlobal("离线模式下暂不支持该功能");
                return;
            }

            if (module.setting.GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                //练习模式下不允许撤单
                Toast.WaringGlobal("练习模式下不支持退货");
                return;
            }

            // mListPro holds the scanned lines. Each line becomes one RefundGoods entry for the
            // refund dialog.
            if (mListPro.Count == 0)
            {
                Toast.WaringGlobal("请先扫描退款商品");
                return;
            }

            // There are three authorization routes. Staff without the refund right must request it
            // through ApplyForRightDialog. Otherwise, if the shop has a refund password
            // configured, it must be entered. With neither, the refund dialog opens at once. Every
            // route ends in the same ProductRefundDialog setup.
            if (AuthManager.Get().unable("退货"))
            {
                ApplyForRightDialog rightDialog = new ApplyForRightDialog(this, "退货");
                rightDialog.SetListener((param) =>
                {
                    // The list is built inside the callback, so it reflects mListPro at the moment
                    // authorization succeeds, not when Refund was called.
                    List<RefundGoods> list = mListPro.Select(p => new RefundGoods(p)).ToList();

                    ShowHintMessage("退货界面");

                    new ProductRefundDialog(this, list)
                    {
                        // When ProductRefundDialog invokes refundAction, both order collections
                        // are cleared and RefreshUi redraws the now empty cart.
                        refundAction = () =>
                        {
                            mOrderMng.Clear();
                            MOrderPros.Clear();
                            RefreshUi();
                        },
                    }.ShowDialog();
                    // ShowDialog is modal, so the hint text is restored only after the refund
                    // dialog has closed.
                    ShowHintMessage("欢迎使用客无忧收银系统");
                });
                rightDialog.ShowDialog();
            }
            else if (!ShopConfigUtils.Get().RefundOrderPsw().Equals(""))
            {
                // isHandInputPsw picks between a typed password dialog and a card-swipe password
                // dialog. Both lead to the same refund dialog.
                if (isHandInputPsw)
                {
                    new InputDialog.RefundOrderPswDialog(() =>

                    {
                        List<RefundGoods> list = mListPro.Select(p => new RefundGoods(p)).ToList();

                        ShowHintMessage("退货界面");

                        new ProductRefundDialog(this, list)
                            {
                                refundAction = () =>
                                {
                                    mOrderMng.Clear();
                                    MOrderPros.Clear();
                                    RefreshUi();
                                },
                            }
                            .ShowDialog();
                        ShowHintMessage("欢迎使用客无忧收银系统");
                    }, this).ShowDialog();
                }
                else
                {
                    BrushCardInputPswDialog inputPswDialog = new BrushCardInputPswDialog(this, "退货撤单");
                    inputPswDialog.SetListing((isRight) =>
                    {
                        // A false result from the card check ends here without opening the refund
                        // dialog.
                        if (!isRight) return;

                        List<RefundGoods> list = mListPro.Select(p => new RefundGoods(p)).ToList();

                        ShowHintMessage("退货界面");

                        new ProductRefundDialog(this, list)
                            {
                                refundAction = () =>
                                {
                                    mOrderMng.Clear();
                                    MOrderPros.Clear();
                                    RefreshUi();
                                },
                            }
                            .ShowDialog();
                        ShowHintMessage("欢迎使用客无忧收银系统");
                    });
                    inputPswDialog.ShowDialog();
                }
            }
            else
            {
                // Unlike the two routes above, this route leaves the hint message unchanged around
                // the refund dialog.
                List<RefundGoods> list = mListPro.Select(p => new RefundGoods(p)).ToList();

                new ProductRefundDialog(this, list)
                    {
                        refundAction = () =>
                        {
                            mOrderMng.Clear();
                            MOrderPros.Clear();
                            RefreshUi();
                        },
                    }
                    .ShowDialog();
            }
        }

        /// <summary>
        /// Entry point for the settle action. An empty cart either leaves refund mode or prompts
        /// for goods. Refund orders are routed to CashRefundOrder, and anything else is repriced
        /// and paid through PayDialog.
        /// </summary>
        public void Pay()
        {
            if (mListPro.Count == 0)
            {
                // Pressing pay on an empty cart while in refund mode leaves that mode. The order
                // data is cleared, the refund icon is hidden, both texts turn white again, and the
                // function button gets its settle label back.
                if (IsRefundOrder())
                {
                    mOrderMng.Clear();
                    MOrderPros.Clear();
                    ivRefundMode.Visibility = Visibility.Collapsed;
                    tbTotalPrice.Foreground = Brushes.White;
                    tbFunction.Foreground = Brushes.White;
                    tbFunction.Text = "结算";
                }
                else
                {
                    ShowHintMessage("请先添加商品");
                    // mProCode is cleared so that a stored payment code is not picked up by a
                    // later Pay call.
                    mProCode = "";
                }
            }
            else
            {
                // Cash-refund orders and other refund orders both use CashRefundOrder. The flag
                // chooses a cash refund (true) or a refund to the original payment (false).
                if (mOrder.IsCashRefundOrder())
                    CashRefundOrder(); // 现金退款
                else if (mOrder.IsRefundOrder())
                    CashRefundOrder(false); // 退款
                else
                {
                    // The order is repriced before payment. A logged-in member is applied again
                    // through loginMember; otherwise promotions are set up. recountDiscountPrice
                    // then recalculates the discounts. The same sequence runs again when each
                    // PayDialog closes.
                    if (mOrder.isLogined())
                    {
                        mOrder.loginMember(mOrder.member);
                    }
                    else
                    {
                        PromotionManager.Get().setupOrder(mOrder);
                    }

                    mOrder.recountDiscountPrice();

                    // The code comes from the search box first and falls back to mProCode. For
                    // example, FindProByCode stores a scanned payment code in mProCode while the
                    // box is empty, so that stored code is used here.
                    String code = crlSearch.Text;
                    
                    if (StringExtensions.IsEmpty(code))
                        code = mProCode;

                    // The box is cleared after it has been read, so the same text cannot be
                    // processed twice.
                    if (StringExtensions.NotEmpty(crlSearch.Text))
                        crlSearch.Clear();
                    
                    mStashCommand.Clear();
                    ShowHintMessage("正在支付...");

                    PayDialog dialog;
                    
                    // Pending gift items only raise an alert that lists each gift's name and
                    // quantity. Payment still continues afterward.
                    List<OrderPro> giftPros = mOrderMng.GetGiftPros();
                    if (giftPros != null && giftPros.Count > 0)
                    {
                        string giftName = mOrderMng.GetGiftPros().Aggregate("", (current, pro) => current + (pro?.Name + $" 数量：{pro.Num} "));
                        AlertDialog($"当前有赠送商品未赠送(商品：{giftName})");
                    }

                    // PayDialog opens in one of three modes: cash payment preselected when
                    // isShoppingCashPay is set, scan-code payment preselected with the scanned
                    // code when auto-pay applies, or no preselection at all.
                    if (isShoppingCashPay)
                    {
                        mProCode = "";
                        // mFinishOrder receives a list: index 0 is the amount due, 1 the amount
                        // paid, 2 the change, and 3 the change stored to the member. The
                        // stored-change line shows only if index 3, trimmed to 2 decimals, is
                        // above zero, so "0.004" stays hidden.
                        dialog = new PayDialog(this, false, code, true)
                        {
                            ActionScanCode = (s) => { FindProByCode(s, true); },
                            MAction = (s) =>
                            {
                                if (s.Equals("挂单"))
                                    Hangup();
                            },
                            mFinishOrder = (list) =>
                            {
                                totalPrice.Text = "应收：" + list[0];
                                paidPrice.Text = "实收：" + list[1];
                                changePrice.Text = "找零：" + list[2];

                                if (DecimalUtils.Trim(list[3], 2) > 0.0F)
                                {
                                    memberSaveChangePrice.Visibility = Visibility.Visible;
                                    memberSaveChangePrice.Text = "会员存零：" + list[3];
                                }
                                else
                                {
                                    memberSaveChangePrice.Visibility = Visibility.Collapsed;
                                }

                                IsPayFinish.Visibility = Visibility.Visible;
                            },
                        };
                        // The payment method is selected by name and GoToPay is called before the
                        // dialog is shown.
                        PayItemModel payItemByName = dialog.GetPayItemByName("现金支付");
                        dialog.GoToPay(payItemByName);
                        // isShoppingCashPay is cleared so the next Pay uses the normal flow. If
                        // items are still in the cart, the friend-price flag is reset and the
                        // order is repriced. Any exception from repricing is swallowed, so the
                        // member UI and cart refresh still run.
                        dialog.Closed += (sender, args) =>
                        {
                            isShoppingCashPay = false;

                            if (mOrderMng.GetPros().Count > 0)
                            {
                                try
                                {
                                    // 重置订单控制，不让他变成友情价
                                    mOrder.isFriendPrice = false;
                                    if (mOrder.isLogined())
                                    {
                                        mOrder.loginMember(mOrder.member);
                                    }
                                    else
                                    {
                                        PromotionManager.Get().setupOrder(mOrder);
                                    }

                                    mOrder.recountDiscountPrice();
                                }
                                catch (Exception)
                                {
                                }
                            }

                            MemberLoginRefreshUI();
                            RefreshUi();
                        };
                        // ShowDialog blocks until the dialog and its Closed handler have finished.
                        // Only then is the hint reset.
                        dialog.ShowDialog();
                        ShowHintMessage("欢迎使用客无忧收银系统");
                    }
                    else if (IsShoppingCartAutoPay && Utils.IsPayAuthCode(code))
                    {
                        mProCode = "";
                        // In practice mode the scan-code payment is refused. mProCode has already
                        // been cleared, so the code is dropped.
                        if (module.setting.GlobalSetting.Get().CommonSetting.PracticeMode)
                        {
                            ToastWaring("练习模式禁止刷码支付");
                            ShowHintMessage("练习模式禁止刷码支付");
                        } else {
                            
                            dialog = new PayDialog(this, true, code, false)
                            {
                                ActionScanCode = (s) => { FindProByCode(s, true); },
                                MAction = (s) =>
                                {
                                    if (s.Equals("挂单"))
                                        Hangup();
                                },
                                mFinishOrder = (list) =>
                                {
                                    totalPrice.Text = "应收：" + list[0];
                                    paidPrice.Text = "实收：" + list[1];
                                    changePrice.Text = "找零：" + list[2];

                                    if (DecimalUtils.Trim(list[3], 2) > 0.0F)
                                    {
                                        memberSaveChangePrice.Visibility = Visibility.Visible;
                                        memberSaveChangePrice.Text = "会员存零：" + list[3];
                                    }
                                    else
                                    {
                                        memberSaveChangePrice.Visibility = Visibility.Collapsed;
                                    }

                                    IsPayFinish.Visibility = Visibility.Visible;
                                },
                            };
                            PayItemModel payItemByName = dialog.GetPayItemByName("刷码支付");
                            dialog.GoToPay(payItemByName);
                            // Unlike the cash branch, this handler leaves isShoppingCashPay
                            // unchanged. The repricing steps are the same.
                            dialog.Closed += (sender, args) =>
                            {
                                if (mOrderMng.GetPros().Count > 0)
                                {
                                    try
                                    {
                                        // 重置订单控制，不让他变成友情价
                                        mOrder.isFriendPrice = false;
                                        if (mOrder.isLogined())
                                        {
                                            mOrder.loginMember(mOrder.member);
                                        }
                                        else
                                        {
                                            PromotionManager.Get().setupOrder(mOrder);
                                        }

                                        mOrder.recountDiscountPrice();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                                MemberLoginRefreshUI();
                                RefreshUi();
                            };
                            dialog.ShowDialog();
                            ShowHintMessage("欢迎使用客无忧收银系统");
                        }
                    }
                    else
                    {
                        // The default dialog receives no preset code and no MAction handler. It
                        // still forwards scanned codes to FindProByCode.
                        dialog = new PayDialog(this, false, null, false)
                        {
                            ActionScanCode = (s) => { FindProByCode(s, true); },
                            mFinishOrder = (list) =>
                            {
                                totalPrice.Text = "应收：" + list[0];
                                paidPrice.Text = "实收：" + list[1];
                                changePrice.Text = "找零：" + list[2];

                                if (DecimalUtils.Trim(list[3], 2) > 0.0F)
                                {
                                    memberSaveChangePrice.Visibility = Visibility.Visible;
                                    memberSaveChangePrice.Text = "会员存零：" + list[3];
                                }
                                else
                                {
                                    memberSaveChangePrice.Visibility = Visibility.Collapsed;
                                }

                                IsPayFinish.Visibility = Visibility.Visible;
                            },
                        };
                        // Besides repricing, this handler refreshes lvOrderPro so the repriced
                        // line prices are shown.
                        dialog.Closed += (sender, args) =>
                        {
                            if (mOrderMng.GetPros().Count > 0)
                            {
                                try
                                {
                                    // 重置订单控制，不让他变成友情价
                                    mOrder.isFriendPrice = false;
                                    if (mOrder.isLogined())
                                    {
                                        mOrder.loginMember(mOrder.member);
                                    }
                                    else
                                    {
                                        PromotionManager.Get().setupOrder(mOrder);
                                    }

                                    mOrder.recountDiscountPrice();
                                    lvOrderPro.Items.Refresh();
                                }
                                catch (Exception)
                                {
                                }
                            }

                            MemberLoginRefreshUI();
                            RefreshUi();
                        };
                        dialog.ShowDialog();
                        ShowHintMessage("欢迎使用客无忧收银系统");
                    }
                }
            }
        }


        /// <summary>
        /// 现金/原路退款
        /// </summary>
        /// <param name="cashRefund">现金退款：true，原路退款：false</param>
        private void CashRefundOrder(bool cashRefund = true)
        {
            // mLock is set in EnterCashRefund once a request is about to be sent, and the refund
            // callbacks release it. This check rejects a second refund while one is still pending.
            if (mLock)
            {
                AlertDialog("正在退货中，请稍后");
                return;
            }

            if (Global.sOfflineMode)
            {
                Toast.WaringGlobal("离线模式下暂不支持该功能");
                return;
            }

            if (module.setting.GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                //练习模式下不允许撤单
                Toast.Waring("练习模式下不支持退货");
                return;
            }

            // On an empty cart this path shows a hint message, while Refund shows a toast.
            if (mListPro.Count == 0)
            {
                ShowHintMessage("请先扫描退款商品");
                return;
            }

            // Quantities are made positive before the refund lines are built. For example, a line
            // with Num -2 becomes 2.
            foreach (var pro in mListPro)
            {
                pro.Num = Math.Abs(pro.Num);
            }

            // The list is built once, before authorization, so every authorization route passes
            // the same goods to EnterCashRefund.
            List<RefundGoods> mListGoods = mListPro
                .Select(p => new RefundGoods(p))
                .ToList();

            // The authorization routing matches Refund, but each successful route calls
            // EnterCashRefund with the chosen refund flag.
            if (AuthManager.Get().unable("退货"))
            {
                ApplyForRightDialog rightDialog = new ApplyForRightDialog(this, "退货");
                rightDialog.SetListener((param) => EnterCashRefund(mListGoods, cashRefund));
                rightDialog.ShowDialog();
            }
            else if (!ShopConfigUtils.Get().RefundOrderPsw().Equals(""))
            {
                if (isHandInputPsw)
                {
                    new InputDialog.RefundOrderPswDialog(() =>
                    {
                        EnterCashRefund(mListGoods, cashRefund);
                    }, this).ShowDialog();
                }
                else
                {
                    BrushCardInputPswDialog inputPswDialog = new BrushCardInputPswDialog(this, "退货撤单");
                    inputPswDialog.SetListing((isRight) =>
                    {
                        if (!isRight) return;

                        EnterCashRefund(mListGoods, cashRefund);
                    });
                    inputPswDialog.ShowDialog();
                }
            }
            else
            {
                EnterCashRefund(mListGoods, cashRefund);
            }
        }


        /// <summary>
        /// Turns the goods into refund payment lines and JSON, checks the amount limits, takes
        /// mLock, and sends either a cash refund, a direct-channel refund or a plain
        /// original-payment refund.
        /// </summary>
        private void EnterCashRefund(List<RefundGoods> mListGoods, bool cashRefund = true)
        {
            // 退货金额
            float total = mListGoods.Sum(g => DecimalUtils.Trim(g.TotalPrice)); // 应该退的钱
            // Each line's TotalPrice is trimmed before summing and the sum is trimmed again. For
            // example, lines of 10.5 and 4.25 give val = 14.75.
            float val = DecimalUtils.Trim(total);

            // For a refund to the original payment, the amount may exceed the first pay entry of
            // type "支付" by no more than 0.01; with no such entry the limit is 0.
            if (!cashRefund && val - Math.Abs(mOrder?.pay_list?.FirstOrDefault(method => method.type.Equals("支付"))?.price ?? 0) > 0.01)
            {
                ToastWaring("退款金额不能大于支付金额");
                return;
            }

            //  获取当前用户选择的 退款方式 并创建退款支付方式
            List<RefundPay> refundPayments = new List<RefundPay>();

            //  如果是现金退款，只添加现金支付方式
            if (cashRefund)
            {
                // A cash refund has a single cash payment line whose refund_price equals the full
                // amount.
                RefundPay p = new RefundPay()
                {
                    order_no = mOrder?.getNo(),
                    name = "现金支付",
                    price = val
                };
                p.refund_price = p.price;
                refundPayments.Add(p);
            }
            else
            {
                //  选择退款方式
                string payType = "";
                // The dialog is modal, and its callback sets payType. If it closes without a
                // choice, payType stays empty and the method returns before mLock is taken.
                SelectRefundPayTypeDialog selectRefundPayTypeDialog = new SelectRefundPayTypeDialog(this);
                selectRefundPayTypeDialog.SetAction((pay) => { payType = pay; });
                selectRefundPayTypeDialog.ShowDialog();

                // 支付类型为空时，退出函数
                if (StringExtensions.IsEmpty(payType)) return;

                // 添加退款支付方式
                PayMethod payMethod = mOrder.pay_list[0];
                // The refund line copies its type, and any pay_no and card_no, from the first
                // pay_list entry. It is named as cash when the user picked the cash option and
                // otherwise takes the original method's name.
                RefundPay p = new RefundPay()
                {
                    order_no = mOrder?.getNo(),
                    price = val,
                    type = payMethod.type,
                };

                if (StringExtensions.NotEmpty(payMethod.pay_no))
                    p.pay_no = payMethod.pay_no;

                if (StringExtensions.NotEmpty(payMethod.card_no))
                    p.card_no = payMethod.card_no;

                p.refund_price = p.price;
                p.name = payType.Equals("现金退款") ? "现金支付" : payMethod.Name;

                refundPayments.Add(p);
            }

            // refundSum totals the refund_price of the lines that go into the request.
            float refundSum = 0;

            // 退款支付方式
            JsonArray payMthArray = new JsonArray();

            // 退货商品数据
            JsonArray proArray = new JsonArray();

            // 需要除了支付表还要处理的移动支付单
            List<RefundPay> dpRefundPayList = new List<RefundPay>();
            
            bool hasCash = false;
            
            // 构建退款方式列表
            foreach (RefundPay pay in refundPayments.Where(pay => pay.refund_price > 0))
            {
                refundSum += pay.refund_price;
                JsonObject mapPay = new JsonObject();
                if (!String.IsNullOrEmpty(pay.card_no))
                    mapPay.Add("card_no", pay.card_no);

                // hasCash is set when any line's name contains the cash label. It is passed on
                // through RefundScope.
                if (pay.name.Contains("现金"))
                    hasCash = true;

                mapPay.Add("name", pay.name);

                // Lines with a pay_no and a nonzero direct_payment value are also collected in
                // dpRefundPayList. That list decides whether the direct-channel path runs.
                if (StringExtensions.NotEmpty(pay.pay_no))
                {
                    mapPay.Add("pay_no", pay.pay_no);
                    if (pay.direct_payment != 0)
                        dpRefundPayList.Add(pay);
                }

                mapPay.Add("price", pay.refund_price);
                mapPay.Add("type", pay.type);
                payMthArray.Add(mapPay);
            }

            // Refunds totalling more than 100000 are refused before the lock is taken.
            if (refundSum > 100000)
            {
                ToastWaring("退款金额过大，请确认后重试");
                return;
            }

            // The lock is taken here; the refund callbacks release it.
            mLock = true;
            // RefundScope carries the window and the hasCash flag to the callbacks. Its
            // UnlockAndShowWarning clears mLock on failure.
            var scope = new RefundScope { owner = this, hasCash = hasCash };

            // 款项
            if (cashRefund)
            {
                //  构建订单数组
                proArray.AddRange(mListGoods.Select(g =>
                {
                    // Cash-refund items use refundNum as the amount and original_price as both
                    // prices. A null sku_no is sent as an empty style_id.
                    JsonObject item = new JsonObject
                    {
                        {"amount", g.refundNum},
                        {"original_price", g.original_price},
                        {"price", g.original_price},
                        {"name", g.Name},
                        {"proid", g.proid},
                        {"unit_name", g.unit_name},
                        {"bar_code", g.bar_code},
                        {"id", g.Id},
                        {"style_id", g.sku_no ?? ""},
                    };
                    return item;
                }));

                // Only the first payment line is sent as "pay", as a single JSON object. The
                // original-payment branch sends the whole array instead.
                var map = new Map<string, string>()
                {
                    {"prolist", proArray.ToString()},
                    {"test", "demo"},
                    {"staff_id", ShopConfigUtils.Get().GetCurStaff().id},
                    {"pay", payMthArray[0].ToString()},
                };
                if (mOrder.isLogined())
                {
                    map.Put("vip_no", mOrder.member.getCardNo());
                }

                // ProductReturnCallback handles the result, and the failure handler unlocks and
                // shows a warning.
                HttpRequester.Post<RefundResult>(ApiClient.REFUND_GOODS, map,
                    new ProductReturnCallback { map = map, scope = scope }.OnRefundResult,
                    scope.UnlockAndShowWarning);
            }
            else // 移动支付
            {
                // 款项
                proArray.AddRange(mListGoods.Select(g =>
                {
                    // Original-payment items use num as the amount, Price as both prices, and an
                    // empty style_id.
                    JsonObject item = new JsonObject
                    {
                        {"amount", g.num},
                        {"original_price", g.Price},
                        {"price", g.Price},
                        {"name", g.Name},
                        {"proid", g.proid},
                        {"unit_name", g.unit_name},
                        {"bar_code", g.bar_code},
                        {"id", g.Id},
                        {"style_id", ""},
                    };
                    return item;
                }));

                // This request also carries the order number, and "pay" holds the full payment
                // array.
                var map = new Map<string, string>()
                {
                    {"prolist", proArray.ToString()},
                };
                map.Put("no", mOrder.getNo());
                map.Add("test", "demo");
                map.Add("pay", payMthArray.ToString());

                if (mOrder.isLogined())
                {
                    map.Put("vip_no", mOrder.member.getCardNo());
                }


                // 退款请求地址
                string url = ApiClient.REFUND;

                // 如果pay_no存在且不为空,走新流程
                if (dpRefundPayList != null && dpRefundPayList.Count > 0 && DirectPayChannelUtils.Get().GetIsSignSuccess())
                {
                    // Only a single direct-payment line is supported. With more, mLock is released
                    // and a warning is shown.
                    if (dpRefundPayList != null && dpRefundPayList.Count == 1)
                    {
                        var refundAmt = dpRefundPayList[0].price;
                        //封装天阙参数 
                        var paramsMap = Map();
                        // The channel request carries the merchant number, the original pay_no as
                        // origOrderNo, a newly generated refund number, the formatted amount, the
                        // store id when one is set, the fixed refund password field and the local
                        // IP.
                        paramsMap.Put("mno", DirectPayChannelUtils.Get().GetMno());
                        paramsMap.Put("origOrderNo", dpRefundPayList[0].pay_no);
                        var refundNo = GetPayNoUtile.GetPayNo();
                        var refundOrderNo = GetPayNoUtile.GetRefundNo(mOrder.getNo());
                        paramsMap.Put("orderNo", refundNo);
                        paramsMap.Put("amt", refundAmt.Format());
                        var storeId = DirectPayChannelUtils.Get().storeId;
                        if (storeId.NotEmpty())
                        {
                            paramsMap.Put("storeId", storeId);
                        }

                        paramsMap.Put("refundPass", "000000");
                        paramsMap.Put("trmIp", NetInfo.GetLocalIPAddress());
                        GetRefundResult result;
                        try
                        {
                            // This is a synchronous call on the UI thread. A failure is logged and
                            // shown, and mLock is cleared.
                            result = ApiClient.TIANQUE_ORDER_REFUND.PostSync<GetRefundResult>(paramsMap, false);
                        }
                        catch (Exception e)
                        {
                            LogHelper.Warn($"天阙发起退款失败，退款单号：{mOrder.getNo()}，金额：{refundAmt}", e);
                            scope.UnlockAndShowWarning("天阙发起退款失败:" + e.Message);
                            return;
                        }

                        // The refund is treated as failed when bizCode differs from the success
                        // value checked here, or when a transaction status is present and is not
                        // REFUNDSUC. An empty status with a success bizCode is accepted.
                        string tranSts = result.respData?.tranSts;
                        bool sucess = "0000".Equals(result.respData?.bizCode);
                        //接口调用成功部分成功并不成功处理
                        if ((tranSts.NotEmpty() && !tranSts.Equals("REFUNDSUC")) || !sucess)
                        {
                            scope.UnlockAndShowWarning("天阙发起退款失败：" + result.respData?.bizMsg);
                            return;
                        }

                        // After the channel succeeds, the refund numbers, goods, direct-payment
                        // lines and creation time are added to map. The map is wrapped in a
                        // one-element list and serialized.
                        map.Put("refund_no", refundNo);
                        map.Put("refund_order_no", refundOrderNo);
                        map.Put("refund_proList", JsonUtils.ToJson(mListGoods));
                        map.Put("refund_payList", JsonUtils.ToJson(dpRefundPayList));
                        map.Put("create_time", DateUtils.GetCurFormatDate() ?? "");
                        var list = new List<Map<string, string>>
                        {
                            map
                        };
                        var strOrders = JsonUtils.ToJson(list);
                        // The serialized refund is stored locally with status 1, and the original
                        // order's local record is updated with the refund number. Both writes
                        // happen before the server post below.
                        DaoManager.Get().TqRefundOrderDao().Insert(new OffLineOrderToLocal()
                        {
                            no = refundNo,
                            content = strOrders,
                            status = 1
                        });
                        //更新原订单状态
                        DaoManager.Get().OnlineOrderLocalDao().UpdataByNo(new[] {mOrder.getNo()}, 1, refundNo);
                        // No failure handler is passed here. TqRefundCallback holds the refund
                        // number and wraps an OrderRefundCallback that uses the same map and
                        // scope.
                        HttpRequester.Post<RefundResult>(ApiClient.TQ_REFUND,
                            new ParamsMap().Put("refund_list", strOrders),
                            new TqRefundCallback { refundNo = refundNo, parent = new OrderRefundCallback { map = map, scope = scope } }.OnRefundResult, null);
                    }
                    else
                    {
                        // mLock was taken earlier but no request is sent on this path, so it is
                        // released here.
                        mLock = false;
                        ToastWaring("暂不支持多笔移动支付的订单撤单");
                    }
                }
                else
                {
                    // Non-direct original-payment refund.
                    HttpRequester.Post<RefundResult>(url, map,
                        new OrderRefundCallback { map = map, scope = scope }.OnRefundResult,
                        scope.UnlockAndShowWarning);
                }
            }
        }

        /// <summary>
        /// 礼品商品兑换
        /// </summary>
        public void ExchangePro()
        {
            // In offline mode the exchange dialog is not opened. Otherwise
            // CreditsExchangeProDialog handles the whole exchange.
            if (Global.sOfflineMode)
            {
                Toast.WaringGlobal("离线模式下暂不支持该功能");
                return;
            }

            new CreditsExchangeProDialog(this).ShowDialog();
        }

        /// <summary>
        /// 快速退款
        /// </summary>
        public void QuickRefun()
        {
            // Both quick actions pass a fixed command label to mQuickMenuEventHandler, which does
            // the actual work.
            mQuickMenuEventHandler.Handle("快速退款");
        }

        /// <summary>
        /// 收款待确认
        /// </summary>
        public void ConfirmPayOrder()
        {
            mQuickMenuEventHandler.Handle("收款待确认单");
        }

        /// <summary>
        /// 固定核销
        /// </summary>
        public void WriteOff()
        {
            // Write-off needs a non-empty cart. It applies promotions only, with no member branch,
            // before opening a plain PayDialog.
            if (mListPro.Count == 0)
            {
                ShowHintMessage("请先添加商品");
                HintDialog("请先添加商品", true);
            }
            else
            {
                String code = crlSearch.Text;
                if (!TextUtils.isEmpty(code))
                    crlSearch.Clear();
                mStashCommand.Clear();

                ShowHintMessage("正在支付...");

                // The order is repriced before the dialog opens, so it starts with current
                // discounts.
                PromotionManager.Get().setupOrder(mOrder);

                mOrder.recountDiscountPrice();


                PayDialog dialog = new PayDialog(this, false, null, false)
                {
                    ActionScanCode = (s) => { FindProByCode(s, true); },
                };
                // On close, the order list is redrawn only if it has items. RefreshUi always runs.
                dialog.Closed += (sender, args) =>
                {
                    if (lvOrderPro.HasItems)
                        lvOrderPro.Items.Refresh();
                    //还原到默认状态
                    RefreshUi();
                };

                // 核销按钮处理
                PostDelay(() => { dialog.WriteOffThis(); }, 330);
                // WriteOffThis is queued with a 330 ms delay before the modal ShowDialog blocks.
                // This lets it act on the dialog while it is open.
                dialog.ShowDialog();
                ShowHintMessage("欢迎使用客无忧收银系统");
            }
        }

        /// <summary>
        /// 查找商品 扫码或输入条码 搜索
        /// </summary>
        /// <param name="code"></param>
        /// <param name="scanGun"></param>
        public void FindProByCode(string code, bool scanGun)
        {
            // Empty codes are ignored. With auto-pay on, a payment code is stored in mProCode and
            // Pay is called. Pay uses it only if the search box is empty.
            if (string.IsNullOrEmpty(code)) return;

            if (IsShoppingCartAutoPay && Utils.IsPayAuthCode(code))
            {
                mProCode = code;
                Pay();
            }
            else if (code.Length > 21)
            {
                ShowHintMessage("错误的条码");
            }
            else if (scanGun)
            {
                // Scanner input uses an exact code lookup, and typed input uses a keyword search.
                // Each result goes to its own handler together with the original code.
                ProPool.Get().FindProByCode(code,
                    result => AccurateQueryPro(result, code));
            }
            else
            {
                ProPool.Get().SearchProByKeyword(code, result => DimQueryPro(result, code));
            }
        }
    }
}
