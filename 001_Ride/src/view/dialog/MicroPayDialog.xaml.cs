/*
 * Runs the checkout dialog that collects one mobile payment for an order, from a scanned payment
 * code, a face-pay token or, in query mode, a customer's transaction serial number. Keyboard input
 * is buffered and checked, then OnGetCode starts either a MicroPayWrapperTask or a
 * QueryPayOrderByFirstNoTask on TaskManager, and each result ends in OnPayResult. That method
 * either hands the PayMethod to the SetListener callback and closes, or shows the failure panel.
 * The flags mIsPaying and isBeginPay are shared by input handling, hotkeys, Esc and closing. They
 * block a second code, and they turn a close during payment into a cancel request.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ride.abcp;
using Ride.hardware.scangun;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.pay;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;

namespace Ride.view.dialog
{
    /// <summary>
    /// MicroPayDialog.xaml 微信支付宝支付
    /// </summary>
    public partial class MicroPayDialog : BaseDialog
    {
        /// <summary>
        /// Turns raw keystrokes passed in from OnTextInput into complete codes and calls the
        /// listener registered in InitData.
        /// </summary>
        private ScanGunHelper mScaGunHelper;
        /// <summary>
        /// True from the moment a code is accepted until OnPayResult or a confirmed cancel. While
        /// it is set, new codes, the Enter and write-off hotkeys and plain closing are all held
        /// back.
        /// </summary>
        private bool mIsPaying;

        /// <summary>
        /// When true, InitView does not start face pay, so only scanned codes can pay.
        /// </summary>
        private bool IsFastPayment;

        private string IsThirdPay;
        /// <summary>
        /// The amount charged, trimmed to two decimals in the constructor; InitView displays it and
        /// every payment request sends it.
        /// </summary>
        private float mPrice;
        private String mOrderNo;
        /// <summary>
        /// Filled in by the MicroPayTask callback; ManuallyAffirm and CancelPay need it and do
        /// nothing useful while it is empty.
        /// </summary>
        private String mPayNo;
        /// <summary>
        /// Keystroke buffer that OnTextInput appends to; the Enter hotkey submits it and then
        /// clears it.
        /// </summary>
        public string mPayCode;
        /// <summary>
        /// The last code sent to MicroPayTask; ManuallyAffirm uses it to pick the payment method
        /// name.
        /// </summary>
        public string mPayCodeV2;
        private Action<PayMethod> mActionSucceed;

        public Action<PayMethod> ActionVerifyCoupon;

        private Order mOrder;
        private MicroPayWrapperTask mTask;
        public DiyPayChannel mDiyPayChannel;

        public MicroPayTask mMicroPayTask;

        //查单循环
        private System.Timers.Timer mTimer;
        /// <summary>
        /// Set when a code is accepted and cleared by OnPayResult, by SetQueryMode or by the
        /// DelayClose countdown; while it is set, Esc is refused.
        /// </summary>
        private bool isBeginPay = false; //开始支付
        /// <summary>
        /// In milliseconds; used both as the countdown step and as the progress timer interval.
        /// </summary>
        private const int mIntervalShowPayHint = 1000;
        /// <summary>
        /// Decremented once per DelayClose step, so starting from 30 the lock ends after about 30
        /// intervals.
        /// </summary>
        private int timeCount = 30; //三十秒中查单

        public MicroPayDialog(string price, Order order, Window owner = null, DiyPayChannel diyPayChannel = null, Boolean isFastPayment = false, string isThirdPay = "")
                : base(owner)
        {

            // The order number is read once here and reused for the payment request, manual
            // confirmation and log lines.
            mOrder = order;
            mOrderNo = mOrder.getNo();
            mPrice = DecimalUtils.Trim(price, 2);
            IsFastPayment = isFastPayment;
            IsThirdPay = isThirdPay;
            mDiyPayChannel = diyPayChannel;
            InitializeComponent();
        }

        /// <summary>
        /// Wires input before the view is used: scan-gun codes and the Enter key both go through
        /// OnGetCode, and both are ignored while a payment is running.
        /// </summary>
        protected override void InitData()
        {
            mScaGunHelper = new ScanGunHelper();
            mScaGunHelper.SetListener((code, scanGun) =>
            {
                // A scan that arrives mid-payment is dropped silently here; OnGetCode would only
                // toast for it.
                if (mIsPaying) return;
                mPayCode = code;
                OnGetCode(mPayCode);
            });
            this.Closed += (sender, args) =>
            {
                StopAnim();
            };

            //初始化查单快捷键
            PayShotCut payShotCut = PayShotCut.Get();
            Map<Key, Action> actionMap = new Map<Key, Action>();
            // Enter submits whatever OnTextInput buffered and marks the input as keyed, which
            // makes IsScanGunInput accept it in query mode.
            actionMap.Put(Key.Return, () =>
            {
                if (mIsPaying) return;
                isOnClickEnter = true;
                OnGetCode(mPayCode);
                mPayCode = "";
            }, KeyAlreadyExistAction.REPLACE);

            // The write-off shortcut switches to query mode only when no payment is in progress.
            actionMap.Put(payShotCut.WriteOff, () =>
            {
                if (!mIsPaying) SetQueryMode(true);
            }, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, actionMap);

        }

        /// <summary>
        /// Shows the amount and item count, wires the close and manual-confirm buttons, and starts
        /// face pay unless this is a fast payment.
        /// </summary>
        public override void InitView()
        {
            tbShouldPrice.Text = "￥" + DecimalUtils.Format(mPrice);
            tbShouldCount.Text = string.Format("应收(共{0}件)", mOrder.pro_list.Count);
            tbClose.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                Close();
            };
            PayShotCut payShotCut = PayShotCut.Get();
            btAffirmPaySuccess.Click += (sender, args) =>
            {
                // Manual confirmation always goes through this warning first; ManuallyAffirm runs
                // only on the confirming button.
                this.AlertDialog("请务必确认顾客向您出示了付款成功的结果页面，以免跑单！由于网络处于不稳定状态，收银机不能及时获得支付结果，请您拍照留存证据，以免跑单！",
                                () => ManuallyAffirm(), null, "我已确认", "再看看", "");
                args.Handled = true;
            };

            // OnFacePayCallback receives the face token and feeds it into the same OnGetCode path
            // used by scanned codes.
            if (!IsFastPayment)
                QtUtils.Get().callFacePay(DecimalUtils.Format(mPrice), false, OnFacePayCallback);

            //同时扫码
            if (GlobalSetting.Get().CommonSetting.PracticeMode) tvHint.Text = "请扫码(练习模式下扫码不会收款)";
        }

        protected override void AfterInit()
        {
            base.AfterInit();
            // The suffix is added only if query mode is already set when initialisation finishes.
            OpDetailUtils.Get().put("打开扫码窗口" + (mQueryMode ? "（核销查单）" : ""));
        }

        public void OnFacePayCallback(bool suc, string msg, string fToken, string buyerId)
        {
            // Failed face attempts are dropped without UI feedback, and a token that arrives
            // during a payment is ignored.
            if (!suc) return;
            //正在支付
            if (!mIsPaying) OnGetCode(fToken, true, buyerId);
        }

        /// <summary>
        /// Recursive one-second countdown: each step decrements timeCount and schedules the next
        /// until it reaches zero, then clears isBeginPay. Closing the dialog stops the chain.
        /// </summary>
        private void DelayClose()
        {
           
            PostDelay(() =>
            {
                if (isClosed) return;
                                
                timeCount -= 1;
                if (timeCount <= 0)
                {
                    isBeginPay = false;
                }
                else {
                    DelayClose();
                }
            }, mIntervalShowPayHint);
        }

        /// <summary>
        /// 得到付款码
        /// </summary>
        /// <param name="code">付款码 </param>
        /// <param name="isFace">是否刷脸（刷脸支付时，这个code是facetoken）</param>
        /// <param name="buyerId">买家id（刷脸支付是用户电话号码）</param>
        public void OnGetCode(string code, bool isFace = false, string buyerId = "")
        {
            // Checks run in order: closed, already paying, the query-mode source check, then code
            // format. Only a code that passes all of them starts a task.
            if (isClosed) return;
            if (mIsPaying)
            {
                ToastWaring("请先等待上一笔支付完成", 2);
                return;
            }
            //核销模式下 只接受扫描枪的扫码枪
            if (mQueryMode && !IsScanGunInput(code)) return;
            // A face token skips the format check because it is not a payment authorisation code.
            if (!mQueryMode && !isFace && !Utils.IsPayAuthCode(code))
            {
                this.AlertDialog("付款码:" + code + "有误,请重新扫描", null, null, "确定", "取消");
                mPayCode = "";
                return;
            }
            OpDetailUtils.Get().ScanPayBarCode(code, isFace);
            // In query mode a code in payment-code format is refused, because this mode looks up
            // an existing transaction by its serial number.
            if (mQueryMode && Utils.IsPayAuthCode(code))
            {
                ToastWaring("手动核销时请扫顾客的微信支付宝流水号", 2);
                return;
            }

            // Flags are set before any task starts so that a second scan arriving during setup is
            // refused.
            mIsPaying = true;
            isBeginPay = true;
            DelayClose();

            RunOnUiThread(() =>
            {
                StartAnim();
                tvHint.Text = "正在处理...";
            });

            if (mQueryMode)
            {
                mTaskQuery?.Release();
                mTaskQuery = new QueryPayOrderByFirstNoTask(code);

                mTaskQuery.setListener(queryMsg =>
                {
                    RunOnUiThread(() =>
                    {
                        if (isClosed) return;
                        tvHint.Text = queryMsg;
                    });
                });
                TaskManager.Get().Enqueue(mTaskQuery, payRes =>
                {
                    PayMethod pay = payRes.Data;
                    if (payRes.IsSucceed && pay != null)
                    {
                        // If the found payment's pay_no is already in the order's pay_list, it
                        // stops here instead of adding the same payment twice.
                        if (mOrder.pay_list.Any(method => !TextUtils.isEmpty(method.pay_no) && method.pay_no.Equals(pay.pay_no)))
                        {
                            mIsPaying = false;
                            RunOnUiThread(() =>
                            {
                                TaskError("当前订单已有该笔支付，不需要核销：" + pay.name);
                                PayHintMessage.Text = "不需要核销：" + pay.name;
                            });
                            return;
                        }
                    }
                    OnPayResult(isFace, payRes);
                });
                return;
            }
            else
            {
                if (isFace)
                {
                    QtUtils.Get().reportTradeCall(mOrder, "刷脸支付");
                }
                else
                {
                    // A scanned code is reported only when this dialog covers the whole unpaid
                    // amount (within 0.001); a face payment is always reported.
                    if (Math.Abs(mOrder.getUnpaidPrice() - mPrice) < 0.001) QtUtils.Get().reportTradeCall(mOrder, "刷码支付");
                }

                mPayCodeV2 = code;
                bool isReport = true;
                Action showAffirmDialog = null;
                // Any earlier task is released before a new one replaces it, so its callbacks no
                // longer drive this dialog.
                mMicroPayTask?.Release();
                mMicroPayTask = new MicroPayTask(mPrice, code, mOrderNo, isFace, mDiyPayChannel, IsThirdPay);
                mMicroPayTask.setPayNo(payNo =>
                {
                    mPayNo = payNo;                    
                });
                mMicroPayTask.setListener((tryCount, queryMsg) =>
                {
                    RunOnUiThread(() =>
                    {
                        if (isClosed) return;
                        string prefix = "第" + (tryCount + 1) + "次查询...\n" + queryMsg;
                        // From the fifth query onward (tryCount 4 and up) it assumes the customer
                        // may need to enter a password. It shows the manual-confirm and close
                        // controls and plays the prompt sound once, guarded by isReport.
                        if (tryCount + 1 > 4)
                        {
                            prefix = $"请询问顾客是否需要填写支付密码";
                            tvHint.Foreground = Brushes.Red;
                            tvHint1.Text = prefix;
                            btAffirmPaySuccess.Visibility = Visibility.Visible;
                            tbClose.Visibility = Visibility.Visible;
                            if (isReport)
                            {
                                isReport = false;
                                string filePath = AppDomain.CurrentDomain.BaseDirectory;
                                string playPath = filePath + @"extend\media\input_psd.mp3";
                                System.Windows.Media.MediaPlayer media = new System.Windows.Media.MediaPlayer();
                                media.Open(new System.Uri(playPath, UriKind.RelativeOrAbsolute));
                                media.Play();
                            }

                            Map<Key, Action> actionMap = new Map<Key, Action>();
                            
                            // The confirm action is created on first use and cached in
                            // showAffirmDialog, so later queries register the same delegate for
                            // F3.
                            actionMap.Put(Key.F3, showAffirmDialog ?? (showAffirmDialog = () =>
                            {
                                this.AlertDialog("请务必确认顾客向您出示了付款成功的结果页面，以免跑单！由于网络处于不稳定状态，收银机不能及时获得支付结果，请您拍照留存证据，以免跑单！",
                                              () => ManuallyAffirm(), null, "我已确认", "再看看", "");
                            }), KeyAlreadyExistAction.REPLACE);
                            HotKeyManager.Get().Register(this, actionMap);
                            
                            
                        }
                        tvHint.Text = prefix;
                    });
                });
                mTask?.Release();
                // The wrapper runs MicroPayTask for this order and buyer, and hands it the coupon
                // verification callback set by the caller.
                mTask = new MicroPayWrapperTask(mOrder, buyerId, mMicroPayTask)
                {
                    ActionVerifyCoupon = ActionVerifyCoupon
                };
                TaskManager.Get().Enqueue(mTask, payRes =>
                {
                    OnPayResult(isFace, payRes);
                });
            }
        }

        //强制确认支付
        private void ManuallyAffirm()
        {
            // Manual confirmation is refused when the local IS_TQ_PAY flag is "true" and all three
            // shop and direct-channel checks pass.
            if ((LocalData.Get("IS_TQ_PAY", "")).Equals("true") && ShopConfigUtils.Get().IsUseTqPay() && DirectPayChannelUtils.Get().GetIsSignSuccess() && DirectPayChannelUtils.Get().GetMno().NotEmpty())
            {
                ToastWaring("天阙直连支付暂不支持该功能", 2);
                return;
            }
            if (StringExtensions.IsEmpty(mPayNo))
            {
                ToastWaring("未获取到支付单号，请稍后重试", 2);
                return;
            }
            // The query task is released first so that a late result cannot arrive after the
            // manual one.
            mMicroPayTask?.Release();
            // Builds a paid PayMethod with zero fee, the name taken from the scanned code and the
            // price trimmed to two decimals.
            PayMethod pay = new PayMethod()
            {
                name = Utils.GetPayMethodByAuthCode(mPayCodeV2),
                auth_code = mPayCodeV2,
                pay_no = mPayNo,
                first_no = "",
                order_no = mOrderNo,
                paid = true,
                fee = 0,
                fee_back_price = 0,
                price = DecimalUtils.Trim(mPrice, 2)
            };
            LogHelper.OpRecord(string.Format("手动确认移动支付：订单号：{0}，支付单号：{1}，金额：{2}，商品：{3}", mOrderNo, mPayNo, mPrice, JsonUtils.ToJson(mOrder.pro_list)));
            Reporter.Get().ManuallyAffirm(string.Format("手动确认移动支付：订单号：{0}，支付单号：{1}，金额：{2}，商品：{3}", mOrderNo, mPayNo, mPrice, JsonUtils.ToJson(mOrder.pro_list)));
            mOrder.isManuallyAffirm = true;
            // Routed through OnPayResult like a real result, so the success listener and close
            // happen the same way.
            OnPayResult(false, new TaskResult<PayMethod>()
            {
                ErrCode = "0",
                Data = pay
            });
        }

        //扫描时，下面会默认带一个回车
        private bool IsScanGunInput(string code)
        {
            // Input submitted by the Enter hotkey is accepted outright; otherwise length and
            // typing speed decide.
            if (isOnClickEnter) return isOnClickEnter; //判断是否是回车键的进来的搜索
            int length = code.Length;
            //如果内容小于9，肯定不是扫描枪扫出来的
            if (length < 9) return false;
            //如果平均一个字符的毫秒数小于200，就认为是扫描枪扫出来的
            return (DateUtils.getTimeStamp() - firstInputTime) / length < 200;
        }

        /// <summary>
        /// Single end point for both payment and query results. Paying state and buffers are
        /// cleared first, so the Close below passes OnClosing without the cancel prompt.
        /// </summary>
        private void OnPayResult(bool isFace, TaskResult<PayMethod> payRes)
        {
            if (isClosed) return;
            mIsPaying = false;
            isBeginPay = false;
            mPayCode = "";
            tvHint1.Text = "";
            if (payRes.IsSucceed)
            {
                PayMethod pay = payRes.Data;
                if (pay != null)
                {
                    // The successful payment is tagged as face or barcode so that later handling
                    // can tell which way it was paid.
                    if (isFace)
                        pay.is_face_pay = true;
                    else
                        pay.is_barcode_pay = true;
                }

                if (isClosed) return;
                gZfHint.Visibility = Visibility.Hidden;
                gPayFail.Visibility = Visibility.Hidden;
                gPaySuccess.Visibility = Visibility.Visible;
                tbClose.Visibility = Visibility.Hidden;
                gPayLoading.Visibility = Visibility.Hidden;
                mActionSucceed?.Invoke(pay);
                Close();
            }
            else
            {
                gZfHint.Visibility = Visibility.Hidden;
                gPayFail.Visibility = Visibility.Visible;
                gPaySuccess.Visibility = Visibility.Hidden;
                tbClose.Visibility = Visibility.Visible;
                gPayLoading.Visibility = Visibility.Hidden;
                tbFailHint.Text = "订单已取消";
                string errMsg = payRes.ErrMsg;
                // Queues a spoken failure notice on the default queue, then shows the error text.
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask("支付失败,请重新扫码"), "DEF_QUEUE_TAG", 50);
                TaskError(errMsg);
            }
        }

        private void TaskError(string msg)
        {
            if (isClosed) return;
            tbFailHint.Text = msg;
            // Only real payment failures are reported; failed lookups in query mode are not.
            if (!mQueryMode) QtUtils.Get().reportTradeFail(mOrder, msg);
        }

        public void SetQueryMode(bool queryMode)
        {
            //停止当前任务
            if (mIsPaying && isBeginPay && timeCount < 16)
            {
                mIsPaying = false; isBeginPay = false;
                mMicroPayTask?.Release();
            }
            mQueryMode = queryMode;
            //查询模式不展示应付金额
            if (!queryMode) return;
            tbShouldPrice.Text = "--";
            tvHint.Text = "请扫描顾客微信支付宝流水号进行查单";
            ToastInfo("请扫描顾客微信支付宝流水号进行查单", 2);
        }

        private bool isFirstInputTime = true;
        private bool isOnClickEnter = false;
        private long firstInputTime;

        /// <summary>
        /// Records when the first keystroke arrived for the speed check, feeds the scan-gun parser
        /// and appends to the Enter buffer; input is ignored during payment.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (mIsPaying) return;

            if (isFirstInputTime)
            {
                firstInputTime = DateUtils.getTimeStamp();
                isFirstInputTime = false;
            }
            mScaGunHelper.Analysis(e);

            mPayCode += e.Text;
        }

        public void SetListener(Action<PayMethod> action)
        {
            mActionSucceed = action;
        }

        private void StartAnim()
        {
            try
            {
                gZfHint.Visibility = Visibility.Hidden;
                gPayFail.Visibility = Visibility.Hidden;
                gPaySuccess.Visibility = Visibility.Hidden;
                tbClose.Visibility = Visibility.Hidden;
                gPayLoading.Visibility = Visibility.Visible;
                InitTimer();
            }
            catch (Exception e)
            {
                LogHelper.Error(e,"StartAnimException");
            }
        }

        /// <summary>
        /// Replaces any earlier timer. Elapsed fires off the UI thread, which is why ShowPayMessage
        /// switches to it before touching controls.
        /// </summary>
        private void InitTimer()
        {
            mTimer?.Stop();
            mTimer = new System.Timers.Timer(mIntervalShowPayHint);
            mTimer.Elapsed += (object o, System.Timers.ElapsedEventArgs e) =>
            {
                ShowPayMessage();
            };
            mTimer.Start();
        }

        int count = 0;
        /// <summary>
        /// Each tick schedules a label update one interval later, so the seconds shown lag the
        /// timer by one step.
        /// </summary>
        public void ShowPayMessage()
        {
            if (!mIsPaying || isClosed) return;

            RunOnUiThread(() =>
            {
                PostDelay(() =>
                {
                    PayHintMessage.Text = String.Format("支付反馈中({0}S)", count);
                    count++;
                }, mIntervalShowPayHint);
            });
        }

        /// <summary>
        /// Runs on Closed; it puts the panels back to the hint state and stops the progress timer.
        /// </summary>
        private void StopAnim()
        {
            try
            {
                gZfHint.Visibility = Visibility.Visible;
                gPayFail.Visibility = Visibility.Hidden;
                gPaySuccess.Visibility = Visibility.Hidden;
                tbClose.Visibility = Visibility.Hidden;
                gPayLoading.Visibility = Visibility.Hidden;
                mTimer?.Stop();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // ignored 
            }
        }

        protected override bool OnEscKeyDown()
        {
            // Esc is refused while the countdown lock is on, unless debug is set; both branches
            // report the key as handled.
            if (isBeginPay && !Debug.debug) {

                ToastWaring("查单中禁止操作,请30S后在进行操作", 2);
                return true;
            }
            Close();
            return true;
        }

        //根据是否查询中，弹出询问框
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // A close goes through unchanged when nothing is paying, or while CancelPay's request
            // is in flight. Otherwise it is cancelled and replaced by a confirmation prompt.
            if (!mIsPaying || isCheckPayResulting) return;
            e.Cancel = true;
            PostDelay(() =>
            {
                mTimer?.Stop();
                string hint = "顾客可能正在支付，是否确认取消支付？\r\n如果没有查询到支付结果，可以F2使用手动查单核销功能";
                if (mQueryMode) hint = "是否确认取消查询？";
                this.AlertDialog(hint, () =>
                {
                    // mIsPaying is cleared before cancelling, so the Close calls that follow are
                    // not intercepted again.
                    mIsPaying = false;
                    bool suc = CancelPay();

                    // False means the payment had already gone through; OnPayResult has then
                    // handled and closed the dialog.
                    if (!suc) return;
                    Reporter.Get().cancelPayQuery(mOrder.getNo(), mPrice);
                    Close();
                }, null, "确定", "取消");
            }, 100);
        }

        private bool isCheckPayResulting = false; //是否正在检查支付结果

        public bool mQueryMode; //true 查询模式
        private QueryPayOrderByFirstNoTask mTaskQuery;

        //发送取消查询请求
        private bool CancelPay()
        {
            // With no pay number there is nothing to cancel on the server, so closing can go
            // ahead.
            if (TextUtils.isEmpty(mPayNo)) return true;
            pbLoading.Visibility = Visibility.Visible;
            ParamsMap map = Map();
            map.Put("pay_no", mPayNo);
            isCheckPayResulting = true;
            try
            {
                // Blocking POST with a timeout of 10; isCheckPayResulting lets OnClosing pass
                // closes through while it runs.
                GetCanclePayResult result = HttpRequester.PostSync<GetCanclePayResult>(ApiClient.CANCEK_ORDER_PAY, map, 10);
                isCheckPayResulting = false;
                // A "支付成功" status means the payment completed despite the cancel. A PayMethod is
                // rebuilt from the response, with fee and fee_back_price both taken from fee_info
                // and the price trimmed to two decimals when present.
                if (result.IsSucceed() && result.status.NotEmpty() && result.status.Equals("支付成功"))
                {//吐单了
                    PayMethod pay = new PayMethod()
                    {
                        name = result.data.pay_method,
                        pay_no = result.data.pay_no,
                        first_no = result.data.first_no,
                        paid = true
                    };
                    FeeInfo feeInfo = result.data.fee_info;
                    if (feeInfo != null)
                        pay.fee = pay.fee_back_price = DecimalUtils.Parse(feeInfo.fee);
                    if (!string.IsNullOrEmpty(result.data.price))
                        pay.price = DecimalUtils.Trim(result.data.price, 2);
                    LogHelper.Info(string.Format("刷码取消查单成功{0}，单号{1}，金额：{2} ", pay.name, mPayNo, pay.price));
                    tbLoadingHint.Text = "取消失败，交易已完成!";
                    OnPayResult(false, new TaskResult<PayMethod>()
                    {
                        ErrCode = "0",
                        Data = pay
                    });
                    return false;
                }

                // A cancel that is not confirmed as paid records the order and pay number as an
                // exception order before allowing the close.
                ExceptionOrdersUtils.SaveExceptionOrder(mOrder, mPayNo);

                return true;
            }
            catch (Exception e)
            {
                LogHelper.Warn("刷码订单取消异常：" + e.Message);
                // Request errors are only logged, and the dialog is still allowed to close.
                return true;
            }
        }

        /// <summary>
        /// Cleanup after closing: stops face pay, restores the product menu for the order and
        /// releases the payment wrapper task.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            QtUtils.Get().cancelFacePay();
            QtUtils.Get().ShowProMenu(mOrder);
            mTask?.Release();
        }
    }
}
