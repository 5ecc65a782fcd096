/*
 * Sets up the common base for dialogs. It hides them from the taskbar, applies the shared
 * non-resizable window style and sets the owner when one is given. After loading it shrinks any
 * dialog larger than the primary screen. It records the time of the last text input so subclasses
 * can ignore confirm presses that follow typing too closely. Escape closes the dialog unless a
 * subclass overrides it.
 */
using	System;
using System.Windows;
using System.Windows.Input;
using Ride.util;
using Ride.view.window;

namespace Ride.view.dialog
{
    public abstract class BaseDialog : BaseWindow
    {
        /// <summary>
        /// Timestamp of the most recent text input, taken from DateUtils.getTimeStamp. It stays 0
        /// until the first input.
        /// </summary>
        protected long mLastInputTimeStamp = 0;

        protected BaseDialog(Window owner)
        {
            if (owner != null)
            {
                Owner = owner;
            }

            // A failure while setting the taskbar flag or the style is logged and does not stop
            // the dialog from being built.
            try
            {
                this.ShowInTaskbar = false;
                this.Style = System.Windows.Application.Current.Resources[ "for_noresize_window"] as Style;
            }
            catch (Exception e)
            {
                LogHelper.Error(e,"窗口加载异常2");
            }
            
            // Resizing waits for Loaded because subclasses call InitializeComponent after this
            // constructor, so their XAML sizes are not set yet.
            this.Loaded += (sender, args) =>
            {
                try
                {
                    var ww = SystemParameters.FullPrimaryScreenWidth;
                    var wh = SystemParameters.FullPrimaryScreenHeight;
                    // Shrinks to 80% of screen width while keeping the aspect ratio; e.g. 1600x900
                    // on a 1366-wide screen becomes about 1093x615. Width is also capped so that
                    // the scaled height does not exceed the screen height.
                    if (this.Width > ww || this.Height > wh)
                    {
                        //保持高宽比
                        var z = this.Height / this.Width;
                        this.Width = Math.Min(ww * 0.8f, wh / z);
                        this.Height = this.Width * z;
                        Scaled = true;
                        //重新居中
                        CenterWindowOnScreen();
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Error(e, "窗口加载异常");
                }
            };
        }

        /// <summary>
        /// Runs for every text input after the base handling and refreshes the timestamp used by
        /// the subclasses' fast-input checks.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            mLastInputTimeStamp = DateUtils.getTimeStamp();
        }

        /// <summary>
        /// Escape closes by default and returns true to report the key as handled.
        /// </summary>
        protected override bool OnEscKeyDown()
        {
            Close();
            return true;
        }

        public override void InitView()
        {
        }
    }
}
