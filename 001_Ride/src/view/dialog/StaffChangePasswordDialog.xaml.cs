/*
 * Activates a device through AIScaleManager using a shop account and activation code typed by the
 * cashier. Escape or the close controls close the dialog, and Return or the confirm button run
 * OnClikeEnter. OnClikeEnter checks that both fields are filled before calling the activation. On
 * success it starts a one-second countdown that updates tbClose and then closes the dialog. The Up
 * and Down arrows move focus between the two text boxes.
 */
using HandyControl.Controls;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.module.order;
using Ride.module.order.model;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.net.sfresult;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using System;

using System.Management.Instrumentation;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;

using Ride.hardware.scale.aiscale;

namespace Ride.view.dialog
{
    /// <summary>
    /// StaffChangePasswordDialog.xaml 的交互逻辑
    /// </summary>
    public partial class StaffChangePasswordDialog : BaseDialog
    {

        int timeCount = 3;
        bool IsClosing = false;

        public StaffChangePasswordDialog(HandyControl.Controls.Window owner) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            enableHotKeyFuse = false;
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Escape, () => Close(), KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Return, () => OnClikeEnter(), KeyAlreadyExistAction.REPLACE);
            // The map is registered against this dialog, so Escape and Return act only while this
            // dialog's hot keys are handled.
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

            tbShopNumber.PreviewKeyDown += (sender, args) =>
            {
                // Keyboard.IsKeyDown reads the live key state, not args.Key. The handler never
                // sets Handled, so the key still reaches the text box after focus moves.
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Up))
                {
                    return;
                }

                // The shop account box is the upper field: Up does nothing here, and Down moves to
                // the activation code box.
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Down))
                {
                    tbActiveCode.Focus();
                }

            };

            tbActiveCode.PreviewKeyDown += (sender, args) =>
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Down))
                {
                    return;
                }

                // Mirrors the handler above: Down is ignored in the lower field, and Up returns
                // focus to the shop account box.
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Up))
                {
                    tbShopNumber.Focus();
                }


            };

            tbShopNumber.Focus();

        }

        private void OnClikeEnter()
        {

            string shopNumber = tbShopNumber.Text;
            string activeCode = tbActiveCode.Text;

            // Checks run in field order, so an empty shop account is reported before an empty
            // activation code.
            if (shopNumber.IsEmpty())
            {
                ToastWaring("门店账号不能为空");
                return;
            }

            if (activeCode.IsEmpty())
            {
                ToastWaring("激活码不能为空");
                return;
            }

            SfResult result = AIScaleManager.Get().AIActive(shopNumber, activeCode);
            if (result.Equals("Success"))
            {
                ToastSuccess("激活成功");
                DelayClose();
            }
            else
            {
                ToastWaring(string.Format("激活失败：{0}", result));
            }
        }

        private void DelayClose()
        {
            // Each tick reschedules itself. From timeCount 3, the ticks show "2秒后关闭" and then
            // "1秒后关闭", and the third tick reaches 0 and closes the dialog, about three seconds
            // after activation.
            PostDelay(() => {
                // Ends the chain if the user already closed the dialog during the countdown, so
                // Close is not called a second time.
                if (isClosed)
                {
                    return;
                }
                timeCount--;
                if (timeCount <= 0)
                {
                    IsClosing = false;
                    Close();
                    return;
                }
                tbClose.Text = timeCount.ToString() + "秒后关闭";
                DelayClose();
            }, 1000);
        }

    }

}
