/*
 * A cashier dialog for looking up a past sale by its number, showing its products, and then either
 * starting a return or voiding the whole sale. Digits from the physical keyboard or the on-screen
 * keypad build the number in etNo, and Confirm runs the search that fills lvOrder. Selecting a row
 * in lvOrder loads that sale's detail into _onlineOrder and the product list. Voiding first passes
 * a permission, password or confirmation step. Refund then follows one of three paths: refuse a
 * sale already voided locally, refund through the direct pay channel and then scrap the sale on
 * the server, or refund through the HmgPos terminal if needed and then scrap on the server.
 * Whether mCurTextBox is null decides whether Up, Down and Confirm act on the input box or on the
 * list.
 */
namespace Ride.view.dialog
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Text.RegularExpressions;
    using module.order.model;
    using module.runnable;
    using module.order;
    using net;
    using net.RestCsharp;
    using net.result;
    using net.payresult;
    using util;
    using view.dialog.InputDialog;
    using module.hotkey;
    using System.Windows;
    using System.Linq;
    using module.product.model;
    using module.shop;
    using module.database.dbhelper;
    using hardware.bankpos.hmg;
    using System.Windows.Media;
    using System.Windows.Input;
    using module.setting;
    using hardware.printer;
    using module.member.model;
    using view.control.keyboard;
    using RefundResult = Ride.net.result.RefundResult;

    /// <summary>
    /// 退货单
    /// </summary>
    public partial class NewRefundDialogV2 : view.dialog.BaseDialog, KeyboardEventListener
    {
        /// <summary>
        /// Border colours that show focus on etNo. SelectInputBox applies BrushSelect, and moving
        /// into the list applies BrushUnselect.
        /// </summary>
        protected SolidColorBrush BrushUnselect = new SolidColorBrush
        {
            Color = Colors.LightGray
        };
        protected SolidColorBrush BrushSelect = new SolidColorBrush
        {
            Color = Color.FromRgb(80, 187, 123)
        };
        /// <summary>
        /// Non-null, and set only to etNo, while the number box is active. Null while the order
        /// list is active.
        /// </summary>
        public TextBox mCurTextBox;

        /// <summary>
        /// Detail of the sale last loaded for the selected row. Only RefreshUI's success callback
        /// sets it and only OnClickFunctionButton clears it. Confirm and RepealOrder do nothing
        /// while it is null.
        /// </summary>
        private OnlineOrder _onlineOrder = null;
        /// <summary>
        /// 好买购终端已退款成功的订单号
        /// </summary>
        private readonly HashSet<string> mHmgRefundedNos = new HashSet<string>();

        public NewRefundDialogV2(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            enableHotKeyFuse = false;
            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("清空(F11)");
            // REPLACE lets each key here override an earlier binding for that key. R voids the
            // sale and Enter confirms.
            var hotKeys = new Map<Key, Action>();
            hotKeys.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            hotKeys.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
            hotKeys.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            hotKeys.Put(Key.R, RepealOrder, KeyAlreadyExistAction.REPLACE);
            hotKeys.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            hotKeys.Put(Key.Enter, OnClickConfirm, KeyAlreadyExistAction.REPLACE);
            module.hotkey.HotKeyManager.Get().Register(this, hotKeys);


        }

        public override void InitView()
        {
            // The clicked item passed in is ignored. RefreshUI reads lvOrder.SelectedItem itself
            // when it runs.
            MouseEventBinder.BindListBoxButtonUpEvent<OnlineOrder>(lvOrder, (order) =>
            {
                RefreshUI();
            });
            ViewOnClick.OnClickDown(tbClose, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(tbRepealOrder, (sender, args) =>
            {
                RepealOrder();
                args.Handled = true;
            });
            // The dialog opens with the number box active and no row selected.
            SelectInputBox();
            // Key presses while the list has focus go to the same hotkey manager, so the bindings
            // from InitData still work there.
            lvOrder.PreviewKeyDown += EditOnPreviewKeyDown;
        }


        private void EditOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            module.hotkey.HotKeyManager.Get().Handle(this, e, true);
        }


        /// <summary>
        /// 快捷键
        /// </summary>
        public void Up()
        {
            // Moving up from the first row, or from no row, while the list is active returns focus
            // to the number box. For example, Up on row 0 goes back to etNo, and Up on row 3
            // selects row 2.
            if (mCurTextBox == null && lvOrder.SelectedIndex <= 0)
            {
                SelectInputBox();
                return;
            }
            lvOrder.Focus();
            int index = lvOrder.SelectedIndex;
            // When the number box is active, SelectedIndex is -1, so this returns after focusing
            // the list without changing the selection.
            if (index <= 0) return;
            mCurTextBox = null;
            index--;
            lvOrder.SelectedIndex = index;
            etNo.BorderBrush = BrushUnselect;
            OnAutoScrollToCurrentItem(lvOrder, index);
            RefreshUI();
        }

        /// <summary>
        /// 快捷键
        /// </summary>
        private void Down()
        {
            // From the number box, Down enters the list at row 0, but only if the list has rows.
            if (mCurTextBox != null)
            {
                if (!lvOrder.HasItems) return;
                mCurTextBox = null;
                lvOrder.Focus();
                lvOrder.SelectedIndex = 0;
                etNo.BorderBrush = BrushUnselect;
                OnAutoScrollToCurrentItem(lvOrder, 0);

                RefreshUI();
                return;
            }
            if (!lvOrder.HasItems) return;
            lvOrder.Focus();
            var index = lvOrder.SelectedIndex;
            int total = lvOrder.Items.Count;
            // On the last row Down does nothing. With 4 rows and index 3, it returns here.
            if (index >= total - 1) return;
            if (index < total) ++index;
            lvOrder.SelectedIndex = index;
            etNo.BorderBrush = BrushUnselect;
            OnAutoScrollToCurrentItem(lvOrder, index);
            RefreshUI();
        }

        /// <summary>
        /// Clearing SelectedIndex makes RefreshUI skip the detail load, because SelectedItem
        /// becomes null.
        /// </summary>
        protected void SelectInputBox()
        {
            lvOrder.SelectedIndex = -1;
            mCurTextBox = etNo;
            etNo.BorderBrush = BrushSelect;
        }

        private void RefreshUI()
        {
            // The selected row is read when the scheduled task runs, not when RefreshUI is called.
            // Several quick selection changes therefore load whichever row is selected at that
            // moment.
            TaskManager.CoverTask(() =>
            {
                RunOnUiThread(delegate
                {
                    var selectedItem = lvOrder.SelectedItem;
                    var order = selectedItem as OnlineOrder;
                    if (order == null) return;

                    // Each callback checks isClosed so that it does not update or toast on a
                    // dialog that has already closed.
                    HttpRequester.Post<OrderDetailResult>(ApiClient.HISTORY_ORDER_DETAIL, Map("no", order?.no), data =>
                    {
                        if (isClosed) return;
                        if (data.IsSucceed())
                        {
                            RunOnUiThread(delegate // 仍处于异步线程， 通过ui线程执行
                            {
                                _onlineOrder = data.order;
                                lvOrderPro.ItemsSource = _onlineOrder.prolist;
                                tbOrderCreatTime.Text = "订单时间：" + _onlineOrder.create_time;
                                tbOrderTotalPrice.Text = "订单小计：" + _onlineOrder.price + "元";
                            });
                        }
                        else
                        {
                            ToastWaring(data.getErrMsg(), 2);
                        }
                    }, err =>
                    {
                        if (isClosed) return;
                        ToastWaring(err, 2);
                    });

                });
            }, 500, "RefreshUI");
        }

        /// <summary>
        /// Out-of-range indexes are ignored. With 3 items, index 3 or -1 returns without scrolling.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (!(listBox?.Items != null && listBox.Items.Count > index)) return;
            if (index < 0) return;

            listBox.ScrollIntoView(listBox.Items[index]);

        }

        /// <summary>
        /// Marks the current order as a cash return order and closes the dialog.
        /// </summary>
        private void SelectedCheckRefundType()
        {
            OrderManager.Get().GetOrder().type = "现金退货单";
            Close();
        }

        /// <summary>
        /// 控制growl在当前窗口显示
        /// </summary>
        /// <param name="e"></param>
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
        /// Only all-digit text reaches Append, and Append also drops anything longer than one
        /// character. A single "7" is appended, while a two-character input "12" is dropped.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            var input = e.Text;
            var regex = @"^\d+$"; //判断是否是数字
            if (!Regex.IsMatch(input, regex)) return;
            Append(input);
        }




        #region  小键盘回调
        public void OnClickNum(String num)
        {
            Append(num);
        }

        /// <summary>
        /// Append rejects ".", so the dot key never changes etNo.
        /// </summary>
        public void OnClickDot()
        {
            Append(".");
        }

        public void OnClickBackspace()
        {
            BackSpace();
        }

        /// <summary>
        /// Always edits etNo, even when the order list is the active side.
        /// </summary>
        private void BackSpace()
        {
            string inputNO = etNo.Text;

            int len = inputNO.Length;
            if (len > 0) etNo.Text = inputNO.Substring(0, len - 1);
        }

        /// <summary>
        /// The F11 function key clears the number, the search results and the loaded sale. Confirm
        /// then has nothing to act on until a new search is made.
        /// </summary>
        public void OnClickFunctionButton()
        {
            etNo.Clear();
            _onlineOrder = null;
            lvOrder.ItemsSource = new List<OnlineOrder>();
            lvOrderPro.ItemsSource = new List<Product>();
        }

        /// <summary>
        /// Confirm has two modes. With the number box active it searches. With a sale loaded from
        /// the list it starts a return and closes the dialog.
        /// </summary>
        public void OnClickConfirm()
        {
            if (mCurTextBox != null)
            {
                LoadOrderList(etNo.Text);
                return;
            }

            if (!lvOrderPro.HasItems || _onlineOrder == null) return;

            var orderInfo = _onlineOrder;
            // Only entries whose Type is "支付" count. For example, a sale paid partly in cash and
            // partly by card gives two entries, so the alert blocks the return.
            var payMethodList = orderInfo?.paymethod_list.Where(method => method.Type.Equals("支付")).ToList();

            if (payMethodList?.Count != 1)
            {
                this.AlertDialog("检测到本单包含多种付款方式结算,部分退货时不支持原路退款，请和客户协商后选择一种付款方式进行退款!");
                return;
            }

            // When selecting individual products is not allowed, the whole sale becomes the
            // current return order: its number, all its products and its single payment are copied
            // in. Otherwise SelectedRefundProDialog receives the sale number and handles the
            // choice.
            if (!GlobalSetting.Get().CashierSetting.QuickIsAllowSelectedPro)
            {
                // The type check stops a repeated confirm from adding the same products and
                // payment a second time.
                if (!OrderManager.Get().GetOrder().type.Equals("退货单"))
                {
                    OrderManager.Get().GetOrder().type = "退货单";
                    OrderManager.Get().GetOrder().setNo(_onlineOrder.no); // 设置退货单对应的销售单号
                    OrderManager.Get().GetOrder().need_refund_pro_list.AddRange(_onlineOrder.prolist);
                    OrderManager.Get().GetOrder().pay_list.AddRange(payMethodList); // 放入多种支付方式结算集合里面。
                }
            }
            else
            {
                new SelectedRefundProDialog("", "", _onlineOrder?.no).ShowDialog();
            }

            Close();
        }
        #endregion

        /// <summary>
        /// Accepts one character at a time, ignores ".", and caps the number at 20 characters. Once
        /// etNo holds 20 characters, further digits are dropped.
        /// </summary>
        private void Append(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Length > 1)
            {
                return;
            }
            var value = etNo;
            if (value == null) return;
            string inputCode = value.Text;
            var codeLen = inputCode.Length;
            if (codeLen >= 20) return;

            var isInputDot = input.Equals(".");
            if (isInputDot) return;

            var tempCode = inputCode + input;
            value.Text = tempCode;
        }
        #region 退货流程


        /// <summary>
        /// Numbers shorter than 5 characters are not searched. The query sends today's date with
        /// the typed number. The results are filtered to rows of type "销售单" whose number contains
        /// the code, and at most the first 6 are kept.
        /// </summary>
        private void LoadOrderList(string code = "")
        {
            if (code.Length < 5)
            {
                return;
            }
            var curDate = DateUtils.SimpleFormat(DateTime.Now);
            var _map = new ParamsMap()
                .Put("date", curDate)
                .Put("no", code);

            HttpRequester.Post<OrderListResult>(ApiClient.HISTORY_ORDER_LIST, _map, (OrderListResult data) =>
            {
                if (isClosed) return;
                if (data.IsSucceed())
                {
                    var beans = data.list;
                    if (beans != null && beans.Count > 0 && code.NotEmpty())
                    {
                        // For example, 9 matching sales are cut to the first 6 by GetRange.
                        var newList = beans.Where(order => order.no.Contains(code) && "销售单".Equals(order.OrderType)).ToList();

                        if (newList is { Count: >= 1 })
                        {
                            if (newList.Count > 6)
                            {
                                newList = newList.GetRange(0, 6);
                            }

                            lvOrder.ItemsSource = newList;
                        }
                        else
                        {
                            ToastWaring("未找到包含该订单号的订单! 请确定订单号是否正确", 2);
                            // The list is emptied and the method returns before RefreshUI, so the
                            // previous _onlineOrder and product list stay on screen.
                            lvOrder.ItemsSource = newList;
                            return;
                        }
                    }
                    else
                    {
                        ToastWaring("未找到包含该订单号的订单! 请确定订单号是否正确", 2);
                        // Here data.list is null or empty, because code has at least 5 characters.
                        // The RefreshUI call below then finds no selection and loads nothing.
                        lvOrder.ItemsSource = data.list;
                    }

                    // After a successful search the first row is selected and the list becomes
                    // active, so the next Enter starts the return for that sale.
                    if (lvOrder.HasItems)
                    {
                        mCurTextBox = null;
                        etNo.BorderBrush = BrushUnselect;
                        lvOrder.SelectedIndex = 0;
                    }
                    RefreshUI();
                }
                else
                {
                    ToastWaring(data.getErrMsg(), 2);
                }
            }, (err) =>
            {
                if (isClosed) return;
                ToastWaring(err, 2);
            });
        }

        /// <summary>
        /// Voiding is blocked in practice mode. Otherwise it needs one of three steps: a granted
        /// right, a password, or a confirmation prompt.
        /// </summary>
        private void RepealOrder()
        {
            if (_onlineOrder == null) return;

            if (GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                Toast.Waring("练习模式下不支持撤单");
                return;
            }
            // The sale is captured now, so that a password or permission dialog that finishes
            // later refunds this sale even if the selection changes.
            var order = _onlineOrder;
            // When the right is granted through ApplyForRightDialog, its listener calls Refund
            // directly, so the refund-password step below is not asked.
            if (AuthManager.Get().unable("撤单"))
            {
                var applyForRightDialog = new ApplyForRightDialog(this, "撤单");
                applyForRightDialog.SetListener(param => { Refund(order); });
                applyForRightDialog.ShowDialog();
                return;
            }

            // A non-empty refund password decides the check: it is either typed in
            // RefundOrderPswDialog or read by card in BrushCardInputPswDialog.
            // BrushCardInputPswDialog refunds only when its callback reports true.
            if (!ShopConfigUtils.Get().RefundOrderPsw().Equals(""))
            {
                if (ShopConfigUtils.Get().GetIsHandInputPsw())
                {
                    var dialog = new RefundOrderPswDialog(() =>
                    {
                        Refund(order);
                    }, this);
                    dialog.ShowDialog();
                }
                else
                {
                    var dialog = new BrushCardInputPswDialog(this, "退货撤单");
                    dialog.SetListing((isRight) =>
                    {
                        if (isRight)
                            Refund(order);
                    });
                    dialog.ShowDialog();
                }
            }
            else
            {
                this.AlertDialog("确定要撤销订单？撤单后所有支付的款项将退还给客人，包括移动支付和会员支付", () =>
                {
                    Refund(order);
                });
            }
        }

        /// <summary>
        /// direct_refund_pay_list gets at most one entry because of the break: the first "支付"
        /// payment with direct_payment set, a pay_no, and a name other than "余额支付". refundPayList
        /// gets every "支付" payment.
        /// </summary>
        private void Refund(OnlineOrder order)
        {
            var orderNo = order.no;
            List<RefundPay> refundPayList = new List<RefundPay>();
            List<RefundPay> direct_refund_pay_list = new List<RefundPay>();

            if (order.paymethod_list != null)
            {
                foreach (var pay in order.paymethod_list.Where(pay =>
                             pay.type.Equals("支付") && pay.direct_payment != 0 && pay.name != "余额支付" &&
                             pay.pay_no.NotEmpty()))
                {
                    direct_refund_pay_list.Add(new RefundPay(pay));
                    break;
                }

                refundPayList.AddRange((from payMethod in order.paymethod_list
                                        where payMethod.type.Equals("支付")
                                        select new RefundPay(payMethod)).ToList());
            }

            // The local copy of the sale decides whether it was already returned or voided. If so,
            // nothing is refunded.
            var orderDB = DaoManager.Get().OnlineOrderLocalDao().QueryOrderByNo(orderNo);

            if (orderDB is { IsRefundOrder: true })
            {
                ToastWaring("该订单已经退过货或撤过单了，不能再次操作");
            }
            else if (direct_refund_pay_list.Count > 0 && DirectPayChannelUtils.Get().GetIsSignSuccess())
            {
                if (direct_refund_pay_list.Count == 1)
                {
                    float refundPrice = direct_refund_pay_list.Sum(refundPay => refundPay.price);

                    // origOrderNo is the original payment number. orderNo is a newly generated
                    // refund pay number, and amt is the formatted amount of that one payment.
                    var map = Map();
                    map.Put("mno", DirectPayChannelUtils.Get().GetMno());
                    map.Put("origOrderNo", direct_refund_pay_list[0].pay_no);
                    string payNo = GetPayNoUtile.GetPayNo();
                    string refundNo = GetPayNoUtile.GetRefundNo(orderNo);
                    map.Put("orderNo", payNo);
                    map.Put("amt", refundPrice.Format());
                    string storeId = DirectPayChannelUtils.Get().storeId;
                    if (storeId.NotEmpty())
                        map.Put("storeId", storeId);
                    map.Put("refundPass", "000000");
                    map.Put("trmIp", NetInfo.GetLocalIPAddress());

                    // A failed request is logged and rethrown as a new Exception. Nothing in this
                    // method catches it, so the void stops and no local state changes.
                    GetRefundResult tqPayResultEntity;
                    try
                    {
                        tqPayResultEntity = RequesterPostUtils.PostSync<GetRefundResult>(ApiClient.TIANQUE_ORDER_REFUND, map, false);
                    }
                    catch (Exception e)
                    {
                        LogHelper.Warn($"天阙发起退款失败，退款单号：{orderNo}，金额：{refundPrice}", e);
                        throw new Exception($"天阙发起退款失败:{e.Message}");
                    }
                    string tranSts = tqPayResultEntity.respData?.tranSts;
                    var isBizSucc = "0000".Equals(tqPayResultEntity.respData?.bizCode);
                    // The refund fails unless bizCode is "0000", or when tranSts is present but
                    // not "REFUNDSUC". A missing tranSts with bizCode "0000" counts as success.
                    if ((tranSts.NotEmpty() && !tranSts.Equals("REFUNDSUC")) || !isBizSucc)
                    {
                        ToastWaring("天阙发起退款失败：" + tqPayResultEntity.respData?.bizMsg);
                        return;
                    }
                    var scrapList = new List<TQResult>()
                    {
                        new TQResult()
                        {
                            no = orderNo,
                            refund_no = payNo,
                            refund_order_no = refundNo
                        }
                    };

                    // The local sale is marked with status 2 and payNo as soon as the channel
                    // refund succeeds, before the server scrap is sent. A later attempt therefore
                    // hits the already-returned check.
                    DaoManager.Get().OnlineOrderLocalDao().UpdataByNo(new string[] { orderNo }, 2, payNo);

                    // _map holds the data for the refund receipt that the scrap callback prints.
                    var _map = new ParamsMap();
                    _map.Put("refund_no", payNo);
                    _map.Put("no", orderNo);
                    _map.Put("create_time", DateUtils.GetCurFormatDate() ?? "");

                    var pro_list = order.prolist.Select((pro) => new RefundGoods()
                    {
                        Name = pro.name,
                        num = pro.num.Trim(5),
                        price = pro.price.Trim(2),
                        unit_name = pro.unit_name,
                        bar_code = pro.bar_code
                    }).ToList();
                    _map.Put("refund_proList", JsonUtils.ToJson(pro_list));
                    // Every payment entry is listed here, not only the "支付" ones. Each entry's
                    // refund_price equals its price.
                    var list = order.paymethod_list.Select(method => new RefundPay
                    {
                        pay_no = method?.pay_no,
                        type = method.type,
                        refund_price = method.price,
                        price = method.price,
                        name = method.name
                    }).ToList();

                    _map.Put("refund_payList", JsonUtils.ToJson(list));
                    if (order.member != null)
                        _map.Put("member", JsonUtils.ToJson(order.member));
                    // This pending row keeps orderNo with "payNo,refundNo" until a successful
                    // scrap callback deletes it. If the scrap fails or never calls back, the row
                    // remains.
                    DaoManager.Get().TqRefundOrderDao().Insert(new OffLineOrderToLocal
                    {
                        no = orderNo, content = payNo + "," + refundNo, status = 2
                    });
                    // The callback does not check isClosed. Printing and cleanup run only on a
                    // successful response.
                    HttpRequester.Post<RefundResult>(ApiClient.TQ_ORDER_SCRAP, Map("scrap_list", JsonUtils.ToJson(scrapList)), data =>
                    {
                        if (!data.IsSucceed())
                        {
                            ToastWaring(data.errmsg);
                            return;
                        }
                        // On success the void is reported and the receipt printed. The
                        // unusual-order record is marked, the pending row removed, and the dialog
                        // disabled and closed after 1000 ms.
                        Reporter.Get().WithdrawOrder("订单撤单，订单号" + orderNo);
                        PrintManager.Get().PrintTQrderByMap(_map, false, true);
                        DaoManager.Get().SaveOrderForUnusualDao().UpdataByNo(new string[] { orderNo }, 2);
                        DaoManager.Get().TqRefundOrderDao().DeleteByNo(new string[] { orderNo });
                        ToastSuccess("撤单成功");
                        IsEnabled = false;
                        PostDelay(Close, 1000);
                    }, msg =>
                    {
                        ToastWaring(msg);
                    });
                }
                else
                {
                    ToastWaring("暂不支持多笔移动支付的订单撤单");
                }
            }
            else
            {
                // The terminal refund runs before the server scrap. If the scrap then fails, the
                // terminal money has already been returned. A terminal refund that already
                // succeeded for this sale is not repeated.
                var hmgPayList = refundPayList.Where(pay => pay is { name: "好买购支付" }).ToList();
                // Starts as true when this dialog already refunded the sale on the terminal, which
                // skips a second terminal refund.
                bool isHmgRefund = mHmgRefundedNos.Contains(orderNo);
                if (!isHmgRefund && hmgPayList.Count > 0)
                {
                    // Only positive prices are summed, and the whole amount goes out under the
                    // first entry's pay_no. For example, entries of 30 and 20 refund 50 against
                    // the first entry's pay_no.
                    float refundPrice = hmgPayList.Where(pay => pay.price > 0).Sum(pay => pay.price);
                    string pay_no = hmgPayList[0].pay_no;
                    string refundPriceStr = refundPrice.Format();
                    isHmgRefund = HmgPos.HMGRefund(refundPriceStr, pay_no);
                    if (isHmgRefund) mHmgRefundedNos.Add(orderNo);
                }
                // A failed terminal refund stops the void before the server scrap is sent.
                if (hmgPayList.Count > 0 && !isHmgRefund)
                {
                    if (isClosed) return;
                    ToastWaring("好买购退款失败,请稍后重试重试");
                    return;
                }
                // The server's refund_no is stored on the local sale and used to print the refund
                // receipt.
                HttpRequester.Post<RefundResult>(ApiClient.ORDER_SCRAP, Map("no", orderNo), data =>
                {
                    if (data.IsSucceed())
                    {
                        DaoManager.Get().SaveOrderForUnusualDao().UpdataByNo(new string[] { orderNo }, 2);
                        DaoManager.Get().OnlineOrderLocalDao().UpdataByNo(new string[] { orderNo }, 2, data.refund_no);
                        ToastSuccess("撤单成功");
                        Reporter.Get().WithdrawOrder("订单撤单，订单号" + orderNo);
                        PrintManager.Get().PrintOnlineOrderByNo(data.refund_no,false,true);
                        IsEnabled = false;
                        PostDelay(Close, 1000);

                    }
                    else
                    {
                        ToastWaring(data.errmsg);
                    }
                }, msg =>
                {
                    ToastWaring(msg);
                });
            }
        }
        #endregion
    }
}
