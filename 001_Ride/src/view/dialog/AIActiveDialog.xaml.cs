/*
 * Runs the activation dialog for the AI scale. It collects a store number and an activation code,
 * either typed into two text boxes or arriving as one JSON string through text input. Every
 * character is caught at window level. It goes into whichever box IsSelectedShopInput points at,
 * and is also added to stringInput. Enter or the confirm button sends both values to
 * AIScaleManager.AIActive. On success a countdown closes the dialog after three seconds.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ride.hardware.scale.aiscale;
using Ride.module.hotkey;
using Ride.net;
using Ride.net.sfresult;
using Ride.util;
using Ride.view.window;
using Keyboard = System.Windows.Input.Keyboard;

namespace Ride.view.dialog
{
    public partial class AIActiveDialog : BaseDialog
    {
        /// <summary>
        /// When true, typed text goes to tbShopNumber; when false, it goes to tbActiveCode. Arrow
        /// keys and focus events keep it in step with the focused box.
        /// </summary>
        private bool IsSelectedShopInput = true;
        /// <summary>
        /// Collects every character typed since the last JSON attempt, whichever box it went to. It
        /// is cleared only when OnClikeEnter tries to parse it.
        /// </summary>
        private String stringInput = "";
        public AIActiveDialog(Window owner = null) : base(null)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            enableHotKeyFuse = false;
            // Escape closes the dialog and Enter submits, the same as the confirm button. REPLACE
            // overrides any binding already held for those keys.
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Enter, OnClikeEnter, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }
        public override void InitView()
        {
            btClose.Click += (sender, args) =>
            {
                Close();
                args.Handled = true;
            };

            ViewOnClick.OnClickDown(crlBack, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            btEter.Click += (sender, args) =>
            {
                OnClikeEnter();
                args.Handled = true;
            };

            // The shop box is the top box, so Up does nothing here. Down moves input and focus to
            // the activation code box.
            tbShopNumber.PreviewKeyDown += (sender, args) =>
            {
                if (Keyboard.IsKeyDown(Key.Up))
                    return;
                if (Keyboard.IsKeyDown(Key.Down))
                {
                    IsSelectedShopInput = false;
                    tbActiveCode.Focus();
                    args.Handled = true;
                }
            };
            // The code box is the bottom box, so Down does nothing here. Up moves back to the shop
            // box.
            tbActiveCode.PreviewKeyDown += (sender, args) =>
            {
                if (Keyboard.IsKeyDown(Key.Down))
                    return;

                if (Keyboard.IsKeyDown(Key.Up))
                {
                    IsSelectedShopInput = true;
                    tbShopNumber.Focus();
                    args.Handled = true;
                }
            };
            // Focus changes made with the mouse also update the routing flag, so typed text
            // follows the focused box.
            tbShopNumber.GotFocus += (sender, args) =>
            {
                IsSelectedShopInput = true;
                args.Handled = true;
            };
            tbActiveCode.GotFocus += (sender, args) =>
            {
                IsSelectedShopInput = false;
                args.Handled = true;
            };

            tbShopNumber.Focus();
        }
        /// <summary>
        /// Handles text before the boxes see it. It appends the text to the selected box, puts the
        /// caret at the end and marks the event handled, so each character is inserted exactly
        /// once.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            var text = e.Text;
            stringInput += text;
            if (IsSelectedShopInput)
            {
                tbShopNumber.AppendText(text);
                tbShopNumber.ScrollToEnd();
                tbShopNumber.SelectionStart = tbShopNumber.Text.Length;
            }
            else
            {
                tbActiveCode.AppendText(text);
                tbActiveCode.ScrollToEnd();
                tbActiveCode.SelectionStart = tbActiveCode.Text.Length;
            }

            e.Handled = true;
        }
        /// <summary>
        /// Input of 57 characters or more is first tried as JSON with storeNo and licenseNo. If
        /// either is non-empty, both boxes are overwritten, and a parse error is ignored. Shorter
        /// input, such as a 20-character typed code, skips the parse and is not cleared. The
        /// request then always uses the boxes' text. Only the activation code must be non-empty;
        /// the store number may be blank. A status of "0" counts as success.
        /// </summary>
        private void OnClikeEnter()
        {
            string storeNo = "";
            string licenseNo = "";
            if (stringInput.Length >= 57)
            {
                try
                {
                    JObject jResult = JObject.Parse(stringInput);
                    storeNo = (string)jResult["storeNo"];
                    licenseNo = (string)jResult["licenseNo"];
                    if (storeNo.NotEmpty() || licenseNo.NotEmpty())
                    {
                        tbShopNumber.Text = storeNo;
                        tbActiveCode.Text = licenseNo;
                    }

                }
                catch (Exception)
                {

                }
                stringInput = "";
            }
            storeNo = tbShopNumber.Text;
            licenseNo = tbActiveCode.Text;
            if (licenseNo.IsEmpty())
            {
                ToastWaring("激活码不能为空",2);
                return ;
            }

            SfResult scaResult = AIScaleManager.Get().AIActive(storeNo, licenseNo);
            if (scaResult.status.Equals("0"))
            {
                ToastSuccess("激活成功", 2);
                DelayClose();
            }
            else
            {
                ToastWaring("激活失败：" + scaResult.message, 2);
            }

        }
        /// <summary>
        /// Seconds left before the automatic close after a successful activation.
        /// </summary>
        int timeCount = 3;
        bool IsClosing = false;
        /// <summary>
        /// Reschedules itself every 1000 ms. From 3 it shows "2秒后关闭", then "1秒后关闭", and the third
        /// tick reaches 0 and closes. The isClosed check stops pending ticks once the dialog is
        /// already closed.
        /// </summary>
        private void DelayClose()
        {
            PostDelay(() =>
            {
                if (isClosed)
                    return;
                timeCount--;
                if (timeCount <= 0)
                {
                    IsClosing = false;
                    Close();
                }
                else
                {
                    tbClose.Text = timeCount.ToString() + "秒后关闭";
                    DelayClose();
                }
            }, 1000, true);
        }
    }
}
