/*
 * Activates the AI scale from a shop number and activation code, passing both to AIScaleManager
 * synchronously. On success it counts down from 3 seconds and closes itself. Escape and Enter are
 * the only hotkeys, and Up and Down move focus between the two text boxes.
 */
using HandyControl.Controls;
using Ride.hardware.scale.aiscale;
using Ride.module.hotkey;
using Ride.net.sfresult;
using Ride.util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Window = System.Windows.Window;
using Keyboard = System.Windows.Input.Keyboard;

namespace Ride.view.dialog
{
    public partial class CzlAIActiveDialog : BaseDialog
    {
        /// <summary>
        /// Seconds left in the closing countdown; each tick of DelayClose takes one off.
        /// </summary>
        private int timeCount = 3;

        /// <summary>
        /// The owner argument is not used; the base is always given null.
        /// </summary>
        public CzlAIActiveDialog(Window owner = null) : base(null)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            enableHotKeyFuse = false;
            var actions = new Map<Key, Action>();
            actions.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            actions.Put(Key.Enter, () => OnClikeEnter(), KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, actions);
        }

        public override void InitView()
        {
            btClose.Click += (sender, args) =>
            {
                Close();
                args.Handled = true;
            };
            crlBack.OnClickDown((sender, args) =>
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
                // Key state is read live through Keyboard.IsKeyDown. Down in the shop box moves
                // focus to the code box, and the next handler moves it back on Up.
                if (Keyboard.IsKeyDown(Key.Up)) return;
                if (Keyboard.IsKeyDown(Key.Down))
                {
                    tbActiveCode.Focus();
                    args.Handled = true;
                }
            };
            tbActiveCode.PreviewKeyDown += (sender, args) =>
            {
                if (Keyboard.IsKeyDown(Key.Down)) return;
                if (Keyboard.IsKeyDown(Key.Up)) { tbShopNumber.Focus(); args.Handled = true; }
            };
            tbShopNumber.Focus();
        }
        private void OnClikeEnter()
        {
            string shop_id = tbShopNumber.Text;
            string activeCode = tbActiveCode.Text;
            // Only the activation code must be non-empty; the shop number is passed on as typed.
            if (activeCode.IsEmpty())
            {
                ToastWaring("激活码不能为空");
                return;
            }
            // The activation call runs directly on the UI thread and returns its result
            // synchronously.
            SfResult sfResult =AIScaleManager.Get().AIActive(shop_id, activeCode);
            if (sfResult.IsSuccess())
            {
                ToastSuccess("激活成功");
                DelayClose();
            }
            else {
                ToastWaring("激活失败："+sfResult.GetMessage());
            }
        }
        /// <summary>
        /// Schedules one tick 1000 ms ahead and reschedules itself. Starting from 3, the first tick
        /// shows 2, the second shows 1, and the third reaches 0 and closes, about 3 seconds after
        /// success.
        /// </summary>
        private void DelayClose()
        {
            PostDelay(()=>
            {
                // Stops the chain if the dialog was already closed by another route.
                if (isClosed) return;
                timeCount--;
                if (timeCount <= 0)
                {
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
