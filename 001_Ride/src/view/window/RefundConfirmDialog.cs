/*
 * Shows the refund confirmation for a whole order, or for loose goods when no order is given, and
 * splits the refund total across the order's payment entries before submitting it. InitData totals
 * the goods and builds the payment rows, InitView fills the header and wires the input, and Edit
 * and RefreshUI keep the unallocated amount in step as the cashier types. OnClickRefund checks the
 * split and then takes one of three routes: practice mode, a direct-payment channel refund when a
 * paid entry has direct_payment set, or the HmgPos terminal followed by the server refund. mLock
 * starts true, blocks submission until InitView releases it, and is held again while a refund is
 * in flight.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Ride.net.payresult;
using Ride.net.RestCsharp;
using Ride.hardware;
using Ride.hardware.printer;
using Ride.hardware.printer.model;
using Ride.module.database.dbhelper;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.module.setting;
using Ride.net;
using Ride.net.result;
using Ride.util;
using Ride.view.dialog;
using Ride.view.dialog.InputDialog;
using RestSharp;
using DecimalExtensions = Ride.util.DecimalExtensions;
using Ride.hardware.bankpos.hmg;
using RefundResult = Ride.net.result.RefundResult;

namespace Ride.view.window
{
    /// <summary>
    /// 退货确认弹框
    /// </summary>
    public partial class RefundConfirmDialog : BaseDialog
    {
        /// <summary>
        /// 订单
        /// </summary>
        private OnlineOrder mOrder;

        /// <summary>
        /// 退货的商品列表
        /// </summary>
        private List<RefundGoods> mListGoods;

        /// <summary>
        /// 退货的商品数量
        /// </summary>
        private int mRefundCount;

        /// <summary>
        /// 退货退款总金额
        /// </summary>
        private float mRefundPrice;

        /// <summary>
        /// 支付方式列表
        /// </summary>
        public List<RefundPay> mListPay { get; set; }

        /// <summary>
        /// 天阙支付方式列表（移动支付）
        /// </summary>
        public List<RefundPay> mTQListPay { get; set; }
        /// <summary>
        /// 是否从本地拿到的数据
        /// </summary>
        private bool IsLoadLocal;
        /// <summary>
        /// 是否仅有现金支付
        /// </summary>
        private bool mOnlyCashPay;

        /// <summary>
        /// 是否是商品退货
        /// </summary>
        private bool mIsGoodsRefund;

        /// <summary>
        /// 按钮是否被锁定
        /// </summary>
        private bool mLock = true;

        /// <summary>
        /// 好买购终端是否已退款成功
        /// </summary>
        private bool mHmgRefunded;

        /// <summary>
        /// 红色
        /// </summary>
        private SolidColorBrush red = new SolidColorBrush { Color = Colors.IndianRed };

        /// <summary>
        /// 绿色
        /// </summary>
        private SolidColorBrush gre = new SolidColorBrush { Color = Colors.SeaGreen };

        /// <summary>
        /// 允许退货超额
        /// </summary>
        public bool mAllowOverFlow;

        /// <summary>
        /// 退货之后执行的动作
        /// </summary>
        public Action refundAction;

        /// <summary>
        /// A null order marks the dialog as a goods refund, and later code branches on that flag
        /// instead of the order. The fields are set before InitializeComponent, so they are already
        /// filled when the base dialog's setup methods read them.
        /// </summary>
        public RefundConfirmDialog(Window owner, OnlineOrder order, List<RefundGoods> list, bool onlyCash = false,bool isLoadLocal = false) : base(owner)
        {
            mOrder = order;
            // 没有订单的时候为商品退货
            if (order == null)
                mIsGoodsRefund = true;
            mListGoods = list;
            IsLoadLocal = isLoadLocal;
            mOnlyCashPay = onlyCash;
            InitializeComponent();
        }

        //初始化数据
        protected override void InitData()
        {
            // Each key uses REPLACE, so Enter, F3, Esc and the arrows map to this dialog's
            // handlers even if earlier entries exist for the same keys.
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Return, OnClickRefund, KeyAlreadyExistAction.REPLACE);//提交退款
            map.Put(Key.F3, Edit, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);

            //计算退货总量和退货总金额
            int num = 0;
            // Each line total is trimmed before it is added, and the sum is trimmed again. For
            // example, 12.5 and 7.5 give a total of 20 and num 2. num counts list entries, not
            // quantities.
            float price = 0;
            foreach (var refundGoods in mListGoods)
            {
                num++;
                price += (float)DecimalUtils.Trim(refundGoods.TotalPrice);
            }
            mRefundCount = num;
            mRefundPrice = DecimalUtils.Trim((double)price);

            tvRefundNum.Text = DecimalUtils.Format(mRefundPrice);

            // Both lists are rebuilt here, and RefreshUI, Edit and OnClickRefund read them later,
            // so InitData must run before those methods.
            mListPay = new List<RefundPay>();
            mTQListPay = new List<RefundPay>();
            //创建退款方式列表
            if (mOnlyCashPay)//仅有现金支付
            {
                // In cash-only mode one synthetic cash row carries the whole refund and is already
                // fully allocated, so no manual split is needed.
                RefundPay refundPay = new RefundPay
                {
                    order_no = mOrder?.no,
                    name = "现金支付",
                    price = mRefundPrice,
                };
                refundPay.refund_price = refundPay.price;
                mListPay.Add(refundPay);
            }
            else
            {
                if (mOrder?.paymethod_list != null)
                {
                    // Only entries whose type is "支付" become refund rows. Other entries and a null
                    // list leave mListPay empty, and nothing can then be allocated.
                    foreach (var payMethod in mOrder.paymethod_list.Where(payMethod => payMethod.type.Equals("支付")))
                    {
                        mListPay.Add(new RefundPay(payMethod)
                        {
                        });
                    }
                }
            }

            //如果只有一笔支付方式，且大于实际退款金额
            if (mListPay.Count == 1)
            {
                // With a single payment row that covers the refund, that row is prefilled. For
                // example, price 30 and refund 20 give refund_price 20. If the row is smaller, it
                // stays unfilled for the cashier to enter.
                var refundPay = mListPay[0];
                if ((decimal)refundPay.price >= (decimal)mRefundPrice)
                {
                    //默认选中
                    refundPay.refund_price = mRefundPrice;
                }
            }

            // Selecting the first row lets Enter and F3 act on it at once.
            gv.ItemsSource = mListPay;
            gv.Items.Refresh();
            if (mListPay.Count > 0)
                gv.SelectedIndex = 0; //默认可编辑
        }

        /// <summary>
        /// Moves the selection up one row and stops at the first row. Focus goes to the grid so
        /// that key handling continues there.
        /// </summary>
        private void Up()
        {
            gv.Focus();
            int index = gv.SelectedIndex;
            if (index <= 0)
                return;
            index--;
            gv.SelectedIndex = index;
            OnAutoScrollToCurrentItem(gv, index);
        }

        /// <summary>
        /// Moves the selection down one row when the grid has items, and then scrolls the new row
        /// into view.
        /// </summary>
        private void Down()
        {
            if (!gv.HasItems)
                return;
            gv.Focus();

            int index = gv.SelectedIndex, count = gv.Items.Count;
            if (index == count)
                return;
            if (index < count)
                index++;
            gv.SelectedIndex = index;
            OnAutoScrollToCurrentItem(gv, index);
        }

        /// <summary>
        /// Ignores a null list and any index outside 0..Count-1, so callers can pass an unchecked
        /// index.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (listBox?.Items == null || listBox.Items.Count <= index || index < 0)
                return;
            listBox.ScrollIntoView(listBox.Items[index]);
        }

        /// <summary>
        /// Builds the refund request from the allocated rows, checks the total against the goods
        /// total, and then dispatches by mode. It returns early with a warning while mLock is set,
        /// on a repeat refund, or on a mismatched or oversized amount.
        /// </summary>
        private void OnClickRefund()
        {
            if (mLock)
            {
                ToastWaring("请勿过快操作");
                return;
            }

            //若支付的有好买购时单独拎出来处理
            List<RefundPay> list = mListPay.Where(pay => pay != null && pay.name == "好买购支付").ToList();

            // Only rows with refund_price > 0 are sent. Their sum is checked against mRefundPrice
            // below.
            float payPrice = 0;

            JsonArray payList = new JsonArray();
            JsonArray pros = new JsonArray();
            bool hasCash = false;
            mTQListPay.Clear();
            foreach (RefundPay refundPay in mListPay.Where(pay => pay.refund_price > 0))
            {
                payPrice += refundPay.refund_price;

                JsonObject payItem = new JsonObject();
                if (!string.IsNullOrEmpty(refundPay.card_no))
                    payItem.Add("card_no", refundPay.card_no);

                // A cash row makes the successful paths open the cash drawer.
                if (refundPay.name.Contains("现金"))
                {
                    hasCash = true;
                }

                payItem.Add("name", refundPay.name);
                // Only rows with a pay number carry pay_no. Of those, rows with direct_payment set
                // are collected for the channel refund.
                if (refundPay.pay_no.NotEmpty())
                {
                    payItem.Add("pay_no", refundPay.pay_no);
                    // mTQListPay is cleared before this loop and rebuilt on every click.
                    if (refundPay.direct_payment != 0) mTQListPay.Add(refundPay);
                }
                payItem.Add("price", refundPay.refund_price);
                payItem.Add("type", refundPay.type);
                payList.Add(payItem);
            }
            // The local copy of the order is looked up by number, and IsRefundOrder there blocks a
            // second refund. With no order, the lookup uses a null number.
            OnlineOrder order = DaoManager.Get().OnlineOrderLocalDao().QueryOrderByNo(mOrder?.no);
            //判断订单是否已经存在退款或者撤单的数据，存在的话进行提示-防止重复退款
            if (order != null&&order.IsRefundOrder == true)
            {
                ToastWaring("该订单已经退过货或撤过单了，不能再次操作");
                return;
            }
            // The sum is trimmed before the comparison so that float noise does not count as a
            // mismatch. For example, 19.999999 trims to match 20. Without mAllowOverFlow the
            // totals must match exactly.
            payPrice = (float)DecimalUtils.Trim(payPrice);
            bool inequality = (decimal)(payPrice - mRefundPrice) != 0;
            if (!mAllowOverFlow && inequality)
            {
                ToastWaring("退款金额必须等于商品退货金额：" + DecimalUtils.Format(mRefundPrice));
                return;
            }
            // When overflow is allowed, a mismatched total above 100000 is still refused.
            if (inequality && payPrice > 100000)
            {
                ToastWaring("退款金额过大，请确认后重试");
                return;
            }
            // Each goods line is sent with original_price as both its price and original price. A
            // missing sku_no is sent as an empty string.
            pros.AddRange(mListGoods.Select(g => new JsonObject
            {
                {"amount", g.refundNum},
                {"original_price", g.original_price},
                {"price", g.original_price},
                {"name", g.Name},
                {"proid", g.proid},
                {"unit_name", g.unit_name},
                {"bar_code", g.bar_code},
                {"id",g.Id},
                {"style_id",g.sku_no??""}
            }));

            // prolist always goes into the request. The order number is added only for an order
            // refund.
            Map<string, string> map = new Map<string, string>() { { "prolist", pros.ToString() } };
            if (!mIsGoodsRefund)
                map.Put("no", mOrder.no, KeyAlreadyExistAction.REPLACE);

            //加入密钥
            map.Add("test", "YOUR_TEST_KEY");

            // A goods refund posts to REFUND_GOODS with the staff id and only the first pay entry
            // as a single object. An order refund posts the whole pay array to REFUND.
            string url;
            if (mIsGoodsRefund)
            {
                url = ApiClient.REFUND_GOODS;
                map.Add("staff_id", ShopConfigUtils.Get().GetCurStaff().id);
                map.Add("pay", payList[0].ToString());
            }
            else
            {
                map.Add("pay", payList.ToString());
                url = ApiClient.REFUND;
            }

            // The lock and disabled button are restored on the server-failure, 好买购-failure and
            // mobile-payment request-error paths. After a successful refund, or a rejected
            // mobile-payment refund, the dialog stays locked.
            mLock = true;
            btnRefund.IsEnabled = false;

            //仅仅练习模式的提示
            if (GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                // Practice mode disables the window and closes with the success callback, and it
                // sends nothing to the server or the terminal.
                this.IsEnabled = false;
                ToastSuccess("退货退款成功（练习模式下退款不会产生数据）");
                PostDelay(CloseAndResult, 1000);
            }
            else
            {
                // The channel route is taken only when a row has direct_payment set and the
                // channel reports a successful sign-in. Otherwise control falls through to the
                // HmgPos and server path.
                if (mTQListPay != null && mTQListPay.Count > 0
                    && DirectPayChannelUtils.Get().GetIsSignSuccess())
                {
                    // 天阙退款
                    if (mTQListPay != null && mTQListPay.Count == 1)
                    {
                        // Only one direct-payment row is allowed, so amt is that row's
                        // refund_price. origOrderNo links the refund to its original payment.
                        var amt = mTQListPay.Sum(refundPay => refundPay.refund_price);
                        ParamsMap paraMap = Map();
                        paraMap.Put("mno", DirectPayChannelUtils.Get().GetMno());
                        paraMap.Put("origOrderNo", mTQListPay[0].pay_no);
                        // refundNo identifies the channel refund and is also the local refund
                        // order number. refundOrderNo is derived from the original order number.
                        string refundNo = GetPayNoUtile.GetPayNo();
                        string refundOrderNo = GetPayNoUtile.GetRefundNo(mOrder.no);
                        paraMap.Put("orderNo", refundNo);
                        paraMap.Put("amt", amt.Format());
                        string storeId = DirectPayChannelUtils.Get().storeId;
                        if (storeId.NotEmpty())
                            paraMap.Put("storeId", storeId);
                        paraMap.Put("refundPass", "YOUR_REFUND_PASS");
                        paraMap.Put("trmIp", NetInfo.GetLocalIPAddress());
                        GetRefundResult result;
                        try
                        {
                            result = RequesterPostUtils.PostSync<GetRefundResult>(ApiClient.TIANQUE_ORDER_REFUND, paraMap, false);
                        }
                        catch (Exception e)
                        {
                            LogHelper.Warn($"天阙发起退款失败，退款单号：{mOrder.no}，金额：{amt}", e);
                            // The error is shown as a toast, and the lock and button are released.
                            btnRefund.IsEnabled = true;
                            mLock = false;
                            ToastWaring("天阙发起退款失败:" + e.Message);
                            return;
                        }
                        // The channel refund counts as successful only when bizCode is "0000" and
                        // tranSts is empty or "REFUNDSUC". Any other status shows bizMsg.
                        string resultTranStat = result.respData?.tranSts;
                        bool resultBizCode = "0000".Equals(result.respData?.bizCode);
                        if (!(!resultTranStat.NotEmpty() || resultTranStat.Equals("REFUNDSUC")) || !resultBizCode)
                        {
                            ToastWaring("天阙发起退款失败：" + result.respData?.bizMsg);
                        }
                        else
                        {
                            //天阙退款成功 获取新的退货单 生成退货单数据 保存本地数据生成小票
                            map.Put("refund_no", refundNo, KeyAlreadyExistAction.REPLACE);
                            map.Put("refund_order_no", refundOrderNo, KeyAlreadyExistAction.REPLACE);
                            map.Put("refund_proList", JsonUtils.ToJson(mListGoods), KeyAlreadyExistAction.REPLACE);
                            map.Put("refund_payList", JsonUtils.ToJson(mTQListPay), KeyAlreadyExistAction.REPLACE);
                            map.Put("create_time", DateUtils.GetCurFormatDate() ?? "", KeyAlreadyExistAction.REPLACE);
                            // The request map, extended with the refund numbers, goods and pay
                            // rows, is serialized as a one-element list. That becomes both the
                            // stored content and the refund_list upload.
                            List<Map<string, string>> mapList = new List<Map<string, string>> { map };
                            string content = JsonUtils.ToJson(mapList);
                            // The refund record is saved locally before the upload, and it is
                            // deleted only when the upload succeeds. A failed upload therefore
                            // leaves the record stored.
                            DaoManager.Get().TqRefundOrderDao().Insert(new OffLineOrderToLocal
                            {
                                no = refundNo,
                                content = content,
                                status = 1
                            });
                            // The original order is marked refunded with refundNo straight after
                            // the channel refund succeeds, whatever the later upload result.
                            DaoManager.Get().OnlineOrderLocalDao().UpdataByNo(new[] { mOrder.no }, 1, refundNo);
                            // For orders loaded from local data, the receipt, unusual-order update
                            // and local refund order are written at once and the upload runs in
                            // the background. Otherwise all of that waits for the upload's
                            // success.
                            if (IsLoadLocal)
                            {
                                PrintManager.Get().PrintTQrderByMap(map, false);
                                DaoManager.Get().SaveOrderForUnusualDao().UpdataByNo(new[] { mOrder.no }, 1);
                                GetOnlineRefundOrder(map);
                                HttpRequester.Post<RefundResult>(ApiClient.TQ_REFUND, new ParamsMap().Put("refund_list", content), data =>
                                {
                                    if (data.IsSucceed())
                                        DaoManager.Get().TqRefundOrderDao().DeleteByNo(new[] { refundNo });
                                });
                                if (hasCash)
                                {
                                    CashBoxUtils.OpenCashBox();
                                }
                                this.IsEnabled = false;
                                ToastSuccess("退货退款成功");
                                PostDelay(CloseAndResult, 1000);
                            }
                            else
                                HttpRequester.Post<RefundResult>(ApiClient.TQ_REFUND, new ParamsMap().Put("refund_list", content), data =>
                                {
                                    // Once the dialog has closed, the callback stops before it
                                    // touches UI or storage.
                                    if (isClosed) return;
                                    if (data.IsSucceed())
                                    {
                                        PrintManager.Get().PrintTQrderByMap(map, false);
                                        DaoManager.Get().SaveOrderForUnusualDao().UpdataByNo(new[] { mOrder.no }, 1);
                                        DaoManager.Get().TqRefundOrderDao().DeleteByNo(new[] { refundNo });

                                        if (hasCash)
                                        {
                                            CashBoxUtils.OpenCashBox();
                                        }
                                        this.IsEnabled = false;
                                        ToastSuccess("退货退款成功");
                                        PostDelay(CloseAndResult, 1000);
                                    }
                                    else
                                    {
                                        ToastWaring("退款失败,请稍后重试：" + data.getErrMsg());
                                    }
                                });
                        }
                    }
                    else
                    {
                        ToastWaring("暂不支持多笔移动支付的订单撤单");
                    }
                }
                else
                {
                    //处理好买购的退款
                    bool hmg = mHmgRefunded;
                    // mHmgRefunded remembers a terminal refund that succeeded. When a later server
                    // call fails and the cashier retries, the terminal is not charged back a
                    // second time.
                    if (!hmg && list != null && list.Count > 0)
                    {
                        // The terminal refund sends the positive total of all matching rows
                        // against the first row's pay number.
                        float sum = list.Where(pay => pay.refund_price > 0).Sum(pay => pay.refund_price);
                        string payNo = list[0].pay_no;
                        string formatSum = sum.Format();
                        hmg = HmgPos.HMGRefund(formatSum, payNo);
                        mHmgRefunded = hmg;
                    }

                    // If the terminal refund fails, the dialog is unlocked and the server is never
                    // called.
                    if (list != null && list.Count > 0 && !hmg)
                    {
                        btnRefund.IsEnabled = true;
                        mLock = false;
                        if (isClosed)
                            return;
                        ToastWaring("好买购退款失败,请重试");
                    }
                    else
                        HttpRequester.Post<RefundResult>(url, map, data =>
                        {
                            // The callback is skipped after the dialog closes, so it does not
                            // update a closed window.
                            if (isClosed)
                                return;
                            if (data.IsSucceed())
                            {
                                // The refund number comes from refund_no, or from result.no when
                                // that is empty. It then feeds the local updates, the report and
                                // the receipt.
                                string refundNo = data.refund_no;
                                if (string.IsNullOrEmpty(refundNo))
                                {
                                    refundNo = data.result?.no;
                                }
                                // Both local tables are marked with the original order number. A
                                // goods refund passes a null number.
                                DaoManager.Get().SaveOrderForUnusualDao().UpdataByNo(new[] { mOrder?.no }, 1);
                                DaoManager.Get().OnlineOrderLocalDao().UpdataByNo(new[] { mOrder?.no }, 1, refundNo);
                                Reporter.Get().put(mIsGoodsRefund ? "商品退货" : "退货退款", "退货单号：" + refundNo + "，原订单号：" + mOrder?.no + "，" + map.Get("prolist"));
                                PrintManager.Get().PrintOnlineOrderByNo(refundNo, false);

                                if (hasCash)
                                {
                                    CashBoxUtils.OpenCashBox();
                                }
                                this.IsEnabled = false;
                                ToastSuccess("退货退款成功");
                                PostDelay(CloseAndResult, 1000);
                            }
                            else
                            {
                                // A server rejection unlocks the dialog for a retry. Because
                                // mHmgRefunded is kept, the terminal is not refunded again.
                                btnRefund.IsEnabled = true;
                                mLock = false;
                                ToastWaring(data.getErrMsg());
                            }
                        }, msg =>
                        {
                            // A request error unlocks the dialog before the closed check, so the
                            // state is reset even when no toast is shown.
                            btnRefund.IsEnabled = true;
                            mLock = false;
                            if (isClosed)
                                return;
                            ToastWaring(msg);
                        });
                }
            }

        }

        /// <summary>
        /// The window closes before refundAction runs, so the caller's refresh happens after the
        /// dialog is gone.
        /// </summary>
        public void CloseAndResult()
        {
            Close();
            refundAction?.Invoke();
        }

        /// <summary>
        /// Recomputes the unallocated amount as the goods total minus all allocations. For example,
        /// 20 - (15 + 5) = 0 turns the label green and enables the button. A remainder of -2 or 3
        /// turns it red and disables the button.
        /// </summary>
        private void RefreshUI()
        {
            float price = mListPay.Sum(pay => pay.refund_price);
            var notAllocated = (float)DecimalUtils.Trim((double)(mRefundPrice - price));
            tvUnAllocationPrice.Text = DecimalUtils.Format(notAllocated);
            tvUnAllocationPrice.Foreground = notAllocated == 0 ? gre : red;
            //若允许超额退货则不判断
            if (!mAllowOverFlow)
            {
                btnRefund.IsEnabled = notAllocated == 0;
            }
        }

        /// <summary>
        /// Fills the header from either the current staff and time or the order, wires the mouse
        /// and key handlers, and releases mLock 500 ms later. It reads mRefundCount, mRefundPrice
        /// and mListPay, which InitData sets.
        /// </summary>
        public override void InitView()
        {
            base.InitView();
            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });
            btnRefund.Click += (sender, args) =>
            {
                OnClickRefund();
                args.Handled = true;
            };
            string saler, time;
            // 商品退货
            if (mIsGoodsRefund)
            {
                // A goods refund has no order, so the cashier shown is the current staff member.
                // The staff number is resolved to a name below when it is found.
                saler = ShopConfigUtils.Get().GetCurStaff()?.no;
                time = "当前时间：" + DateUtils.GetCurFormatDate();

                tvOrderNo.Text = "商品退货";
            }
            else //订单退款退货
            {
                OnlineOrder order = mOrder;
                tvOrderNo.Text = "订单编号：" + order.no;
                saler = order.staff_no ?? "";
                time = "完成时间：" + order.create_time;
            }
            
            if (GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                tvOrderNo.Text += "    注：练习模式下退款不会产生数据";
            }
            Staff staff = ShopConfigUtils.Get().GetStaffByNo(saler);
            string saleName = staff != null ? staff.name : saler;
            tvOrderInfo.Text = "收银员：" + saleName + "    " + time;
            // The count label is filled here from mRefundCount, and the price label from
            // mRefundPrice.
            tvRefundNum.Text = mRefundCount.ToString() ?? "";
            tvRefundPrice.Text = DecimalUtils.Format(mRefundPrice);

            // Keys pressed in the grid go through the hotkey map and are marked handled, so the
            // grid does not also act on them.
            gv.PreviewKeyDown += (sender, args) =>
            {
                HotKeyManager.Get().Handle(this, args);
                args.Handled = true;
            };
            gv.MouseLeftButtonUp += (sender, args) =>
            {
                Edit();
                args.Handled = true;
            };
            // A simulated Tab runs 100 ms after load when rows exist, which moves keyboard focus
            // on.
            gv.Loaded += (sender, args) =>
            {
                if (gv.Items.Count > 0)
                    PostDelay(() => { Ride.util.Keyboard.Press(Key.Tab); }, 100);
                args.Handled = true;
            };
            RefreshUI();
            // The delayed release prevents an Enter held from the previous screen from submitting
            // at once. It is skipped if the dialog has already closed.
            PostDelay(() =>
            {
                if (!isClosed)
                    mLock = false;
            }, 500);
        }

        /// <summary>
        /// Opens a numeric input for the selected row. It shows the unallocated amount and the
        /// row's allocatable amount, and it writes the entered value back through RefundPrice.
        /// </summary>
        private void Edit()
        {
            object item = gv.SelectedItem;
            if (!(item is RefundPay refundPay))
                return;
            float price = mListPay.Sum(pay => pay.refund_price);
            var notAllocated = (float)DecimalUtils.Trim((double)(mRefundPrice - price));
            InputNumDialog inputNumDialog = new InputNumDialog(this);
            // Without overflow, the input is capped at the row's original paid price. With
            // overflow allowed, it is capped at 10000.
            if (mAllowOverFlow)
                inputNumDialog.SetLimit(10000f);
            else
                inputNumDialog.SetLimit((float)DecimalUtils.Trim((double)refundPay.price));
            inputNumDialog.DistributableMoney.Visibility = Visibility.Visible;
            inputNumDialog.tvKprice.Text =
                    $"未分配金额:{notAllocated}";
            // The allocatable hint is the smaller of the row price and the unallocated amount. For
            // example, price 30 with 5 unallocated shows 5.
            inputNumDialog.tvXprice.Text = notAllocated >= refundPay.price ? $"当前可分配金额：{refundPay.price}" : $"当前可分配金额：{notAllocated}";
            inputNumDialog.tvHint.Text = "输入退款金额:" + refundPay.name;
            inputNumDialog.setInputValue(DecimalUtils.Format(refundPay.refund_price));
            inputNumDialog.setAllowDecimalPlace(4);
            inputNumDialog.SetAction(s =>
            {
                // Negative input is clamped to 0. RefreshUI then recomputes the remainder and the
                // button state.
                var value = (float)DecimalUtils.Trim(s);
                value = value <= 0 ? 0 : value;
                refundPay.RefundPrice = DecimalUtils.Format(value);
                RefreshUI();
                return true;
            });
            inputNumDialog.ShowDialog();
        }

        /// <summary>
        /// Builds a local refund order from the request map, with the receipt data formatted for
        /// the inner printer. It does nothing for a null or empty map.
        /// </summary>
        private void GetOnlineRefundOrder(Map<string, string> _map)
        {
            if (_map == null || _map.Count <= 0) return;
            List<string[]> printData = TicketFormatV2.FormatTQRefundOrder(_map, false, Printer.getInnerPrinter());
            Member member = null;
            if (mOrder.member != null)
                member = mOrder.member;
            // Quantities are negated, so the record stores the goods as returned lines.
            List<OrderPro> orderProList = mListGoods.Select(refundPro => new OrderPro
            {
                Price = refundPro.original_price,
                OriginalPrice = refundPro.original_price,
                Num = -refundPro.num,
                Name = refundPro.Name,
                ProId = refundPro.proid,
                UnitName = refundPro.unit_name,
                Barcode = refundPro.bar_code,
                Id = refundPro.Id
            }).ToList();
            // Every payment row is included with a negated refund_price, including rows with 0.
            List<PayMethod> paymethod_list = mListPay.Select(refundPay => new PayMethod
            {
                price = -refundPay.refund_price,
                name = refundPay.name,
                pay_no = refundPay.pay_no.IsEmpty() ? "" : refundPay.pay_no,
                direct_payment = refundPay.direct_payment,
                type = refundPay.type
            }).ToList();
            // The order price is the sum of the negated payments. For example, refunds of 15 and 5
            // give -20.00.
            float originalPrice = paymethod_list.Sum(method => method.price);
            OnlineOrder tqOrder = new OnlineOrder
            {
                no = _map.Get("refund_no"),
                type = "退货单",
                create_time = DateUtils.SimpleFormat(),
                price = originalPrice.Format(),
                original_price = originalPrice.Format(),
                staff_no = LoginWindow.staffid,
                relation_no = _map.Get("no"),
                pro_list = orderProList,
                paymethod_list = paymethod_list,
                member = member,
                remark = "",
                shop_name = ShopConfigUtils.Get().GetShop().name,
                PrintData = JsonUtils.ToJson(printData),
                change_price = "0.00",
                is_refund_order = 1,
                direct_payment = 0
            };
            DaoManager.Get().OnlineOrderLocalDao().Insert(tqOrder);
        }

        /// <summary>
        /// Toast messages appear in this dialog's GrowlPanel while it is active, and the parent is
        /// released when it deactivates.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }
        /// <summary>
        /// A click handler that opens the same edit input as F3.
        /// </summary>
        private void OnClickEdit(object sender, MouseButtonEventArgs e)
        {
            Edit();
            e.Handled = true;
        }
    }
}
