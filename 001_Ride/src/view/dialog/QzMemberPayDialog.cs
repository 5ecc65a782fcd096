/*
 * Takes a card or code number and an amount, then settles part of the order with a synchronous
 * POST to the QZ_QRCCODE_PAY endpoint. Input can come from the on-screen keypad, hotkeys, typed
 * text or the IC card reader. Every input path ends in Append, BackSpace or OnClickQuery, and
 * Append writes into whichever box SelectInputBox last made current. On success the dialog closes
 * and then passes a PayMethod to the action given through SetListener, so SetListener must be
 * called before a query can succeed. The reader watcher registered in InitData is removed again in
 * OnClosed.
 */
using HandyControl.Controls;
using Ride.hardware.reader;
using Ride.hardware.scangun;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task.pay;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.net.util;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.window;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TextBox = HandyControl.Controls.TextBox;

namespace Ride.view.dialog
{

    /// <summary>
    /// 会员卡支付对话框
    /// </summary>
    public partial class QzMemberPayDialog : BaseDialog, KeyboardEventListener, ReaderWatcher
    {
        /// <summary>
        /// When true, OnClosing cancels the close and asks for confirmation first.
        /// </summary>
        protected bool mIsPaying = false;
        /// <summary>
        /// Set by SelectInputBox so that the next character replaces the box's text instead of
        /// extending it. Append clears it after that first character.
        /// </summary>
        protected bool mRestInput = true;
        protected SolidColorBrush BrushUnselect = new SolidColorBrush { Color = Colors.LightGray };
        protected SolidColorBrush BrushSelect = new SolidColorBrush { Color = Color.FromRgb(15, 125, 255) };
        private module.order.model.Order mOrder;
        private string VipNo;
        private Action<PayMethod> mActionSucceed;
        /// <summary>
        /// The box that Append and BackSpace edit. It is null until InitData selects etNo, and
        /// BackSpace and Append do nothing while it is null.
        /// </summary>
        protected TextBox mCurTextBox;
        protected List<TextBox> mListTextBox;

        /// <summary>
        /// InitView reads the unpaid price from order, so the dialog needs a non-null order even
        /// though the parameter defaults to null.
        /// </summary>
        public QzMemberPayDialog(System.Windows.Window owner = null, module.order.model.Order order = null, string vip_no=null) : base(owner)
        {
            mOrder = order;
            InitializeComponent();
        }

        protected override void InitData()
        {
            mListTextBox = new List<TextBox>
            {
                etNo,
                etPayValue
            };
            crlKeyboard.SetFnText("清空(F11)");
            crlKeyboard.SetListener(this);
            ICReaderManager.Get().RegisterWatcher(this);
            ICReaderManager.Get().OpenIfNotRunning();
            // F11 clears both boxes, Return and F4 both submit the query, and Up and Down cycle
            // the selected box.
            Map<Key, Action> km = new Map<Key, Action>
            {
                { Key.F11,new Action(OnClickFunctionButton)},
                { Key.Back,new Action(BackSpace)},
                { Key.Return,new Action(OnClickConfirm)},

                { Key.Up,new Action(Up)},
                { Key.Down,new Action(Down)},
                {Key.F4,new Action(OnClickQuery)},
            };
            mListTextBox = new System.Collections.Generic.List<TextBox>
            {
                etNo,
                etPayValue
            };
            module.hotkey.HotKeyManager.Get().Register(this, km);
            // Starts with the number box selected, so the first keystroke replaces its text.
            SelectInputBox(etNo);

        }

        public override void InitView()
        {

            // The amount box is pre-filled with the order's formatted unpaid amount. GetPrice
            // sends this value unless the cashier edits it.
            SetPrice(DecimalExtensions.Format(mOrder.getUnpaidPrice()));

            tvClose.OnClickDown((sender, args) =>
            {
                Close();
                args.Handled = true;
            });

            etNo.OnClickDown((sender, args) =>
            {
                SelectInputBox(etNo);
                args.Handled = true;
            });

            etPayValue.OnClickDown((sender, args) =>
            {
                SelectInputBox(etPayValue);
                args.Handled = true;
            });

            tbInputHint.OnClickDown((sender, args) =>
            {
                SelectInputBox(etPayValue);
                args.Handled = true;
            });

            Query.OnClickDown((sender, args)=> {
                OnClickQuery();
                args.Handled = true;
            });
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

        private void BackSpace()
        {
            if (mCurTextBox == null) return;
            var txt = mCurTextBox.Text;
            var l = txt.Length;
            if (l > 0)
                mCurTextBox.Text = (txt.Substring(0, l - 1));
        }

        /// <summary>
        /// Clears both boxes and moves back to the number box, which also sets mRestInput again.
        /// </summary>
        public void OnClickFunctionButton()
        {
            foreach (var b in mListTextBox)
            {
                b.Clear();
            }
            SelectInputBox(etNo);
        }

        public void  OnClickConfirm()
        {
            OnClickQuery();
        }

        public void OnReadSuc(string data)
        {
            if (isClosed && string.IsNullOrEmpty(data)) return;
            // The box update and the query run through RunOnUiThread. A successful read submits at
            // once, with no Return press needed.
            RunOnUiThread(() =>
            {
                etNo.Text = data;
                OnClickQuery();
            });
        }

        /// <summary>
        /// Checks the number, posts the payment and reports the result. The request is synchronous,
        /// so this method waits for the response before doing anything else.
        /// </summary>
        private void OnClickQuery()
        {
            string txt = etNo.Text;
            if (string.IsNullOrEmpty(txt))
            {
                ToastWaring("卡号不能为空");
                return;
            }

            var paramsMap = Map("qrCode", txt);
            paramsMap.Put("deviceNo", PubParamUtils.getSN());
            paramsMap.Put("price", GetPrice());
           // The dining hall id is sent only when a non-empty one is stored locally.
           if( StringExtensions.NotEmpty(LocalData.QZSignId)) paramsMap.Put("diningHallId", LocalData.QZSignId);
            paramsMap.Put("shopId", ShopConfigUtils.Get().GetShopId());

            var scoreResult = HttpRequester.PostSync<LorsaliaResult<GetQzPayResult>>(ApiClient.QZ_QRCCODE_PAY, paramsMap,10);
            if (scoreResult != null && scoreResult.IsSucceed())
            {
                PayMethod p = null;
                // pay_no carries the server's order number and order_no the local order's. The
                // price is the amount box value trimmed to two decimals.
                p = new PayMethod
                {
                    pay_no = scoreResult.data.orderNo,
                    order_no = mOrder.getNo(),
                    name = "取餐码收款",
                    type = "支付",
                    create_time = DateTime.Now.ToString(),
                    price=DecimalUtils.Trim(GetPrice(),2)     
                };

                // The dialog is closed before the listener is invoked with the new payment.
                Close();
                mActionSucceed.Invoke(p);
            }
            else
            {
                // A failure shows the server's message when there is one. A null response or an
                // empty message falls back to a generic error text.
                if (scoreResult!=null && StringExtensions.NotEmpty(scoreResult.msg))
                {
                    ToastWaring("支付失败："+scoreResult.msg);
                }
                else
                {
                    ToastWaring("支付失败：未知的错误");
                }
               
            }

        }

        public void OnReadFail(string errMsg)
        {
            if (isClosed) return;
            RunOnUiThread(() =>
            {
                ToastWaring(errMsg);
            });
        }


        protected override bool OnEscKeyDown()
        {
            Close();
            return true;
        }


        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Growl notifications are directed to this dialog's GrowlPanel while it is active and
            // released when it deactivates.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }

        private void SetPrice(string price)
        {
            etPayValue.Text = price;
        }

        private string GetPrice()
        {
            return etPayValue.Text.Format2();
        }

        public void SetListener(Action<PayMethod> action)
        {
            mActionSucceed = action;
        }


        private void ClearAndSelectetPayValue()
        {
            etPayValue.Clear();
            SelectInputBox(etPayValue);
        }

        /// <summary>
        /// 选择输入框
        /// </summary>
        /// <param name="et"></param>
        protected void SelectInputBox(TextBox et)
        {
            // Every box gets the grey border and only the chosen one gets the blue border, so
            // exactly one box looks selected.
            mCurTextBox = et;
            foreach (var t in mListTextBox)
            {
                t.BorderBrush = BrushUnselect;
            }
            et.BorderBrush = BrushSelect;
            mRestInput = true;
        }

        private void Up()
        {
            var l = mListTextBox.Count;
            if (l == 0) return;
            // If the current box is not in the list, IndexOf gives -1, which becomes -2 and wraps
            // to the last box. From the first box, index 0 becomes -1 and also wraps to the last
            // box.
            var index = mListTextBox.IndexOf(mCurTextBox);
            index--;
            if (index < 0) index = l - 1;
            SelectInputBox(mListTextBox[index]);
        }

        protected void Down()
        {
            var l = mListTextBox.Count;
            if (l == 0) return;
            // Wraps from the last box to the first. A current box missing from the list gives -1,
            // which becomes 0, the first box.
            var index = mListTextBox.IndexOf(mCurTextBox);
            index++;
            if (index > l - 1) index = 0;
            SelectInputBox(mListTextBox[index]);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unregisters the reader watcher so that card reads after closing no longer reach this
            // dialog.
            ICReaderManager.Get().UnRegisterWatcher(this);
            base.OnClosed(e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Cancels this close and posts a confirmation. Confirming clears mIsPaying, so the
            // second Close passes through.
            if (mIsPaying)
            {
                e.Cancel = true;
                PostDelay(() =>
                {
                    this.AlertDialog("顾客可能正在支付，是否关闭窗口？", () =>
                    {
                        mIsPaying = false;
                        Close();
                    }, null, "确定", "取消");
                });
            }
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            Append(e.Text);
        }

        private void Append(string input)
        {
            // Only single characters are accepted, so multi-character text input is dropped whole.
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;
            var txtCon = mCurTextBox;
            if (txtCon == null) return;
            var txt = txtCon.Text;
            var length = txt.Length;
            // The number box allows 40 characters and the amount box 8.
            int maxLength = 8;
            if (txtCon == etNo)
            {
                maxLength = 40;
            }
            if (length >= maxLength) return;
            var isDot = input.Equals(".");
            bool isPrice = txtCon == etPayValue;
            // Dots are accepted only in the amount box.
            if (isDot && !isPrice) return;
            // The first character after a box is selected replaces the old text, and a dot becomes
            // "0.".
            if (mRestInput)
            {
                txtCon.Text = isDot ? "0." : input;
                mRestInput = false;
                return;
            }

            bool already = txt.Contains(".");
            if (already)
            {
                if (isDot) return;
                var p = txt.IndexOf(".", System.StringComparison.Ordinal);
                // At most two decimals are allowed. For "12.3" the dot is at 2 and the length is
                // 4, so 4-2=2 still allows "12.34". After that, 5-2=3 blocks a third decimal.
                if (length - p > 2) return;
            }
            else
            {
                // A dot typed into an empty box becomes "0.".
                if (isDot && length == 0)
                {
                    txtCon.Text = "0.";
                    return;
                }
            }
            string newTxt = txt + input;
            txtCon.Text = newTxt;
        }


    }




}
