/*
 * Touch-screen keyboard that turns button clicks into callbacks and keeps its layout proportional
 * when resized. Each button's Content text chooses the action. The hide label collapses the
 * keyboard itself, and the function labels go to ActionFun. The two mode labels swap ButtonGrid1
 * and ButtonGrid2 and also go to ActionFun, and every other label goes to ActionInput. InitData
 * fixes the starting size and aspect ratio, and the SizeChanged handler works out the height, grid
 * sizes and TextFontSize again from the width.
 */
namespace Ride.view.dialog
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;
    using Ride.util;

    /// <summary>
    /// FullKeyboard.xaml 的交互逻辑 触屏操作界面键盘
    /// </summary>
    public sealed partial class FullKeyboard : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the host; receives the label of each ordinary character key.
        /// </summary>
        public Action<string> ActionInput;
        public Action<string> ActionFun;

        //根据长宽变更字体大小
        private double ratio;
        public int TextFontSize { get; set; } = 24;

        public event PropertyChangedEventHandler PropertyChanged;
        //标示组件是否在变更
        private bool hold = false;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public FullKeyboard()
        {
            InitializeComponent();
        }

        private void ButtonGrid_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A click whose source is not a Button, or a button with null Content, throws
                // here; the catch logs it and the event is still marked handled.
                var but = (Button)e.OriginalSource;
                string str = but.Content.ToString();

                switch (str)
                {
                    case "收起":
                        Visibility = Visibility.Collapsed;
                        break;
                    case "退格":
                        ActionFun?.Invoke(str);
                        break;
                    case "确定":
                        ActionFun?.Invoke(str);
                        break;
                    case "清空":
                        ActionFun?.Invoke(str);
                        break;
                    case "数字":
                        ButtonGrid1.Visibility = Visibility.Collapsed;
                        ButtonGrid2.Visibility = Visibility.Visible;
                        ActionFun?.Invoke(str);
                        break;
                    case "字母":
                        ButtonGrid2.Visibility = Visibility.Collapsed;
                        ButtonGrid1.Visibility = Visibility.Visible;
                        ActionFun?.Invoke(str);
                        break;
                    default:
                        ActionInput?.Invoke(str);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Warn("软键盘点击触发异常",ex);
            }
            e.Handled = true;
        }

        protected override void InitData()
        {
            System.Windows.Forms.Screen primary = System.Windows.Forms.Screen.PrimaryScreen;
            int width = primary.Bounds.Width;
            int height = primary.Bounds.Height;
            // Uses 620x250 on a 1024x768 primary screen and 840x230 otherwise, so ratio becomes
            // 250/620 ≈ 0.40 or 230/840 ≈ 0.27.
            bool match = Math.Abs(height - 768) < 1 && Math.Abs(width - 1024) < 1;
            if (match)
            {
                Height = 250;
                Width = 620;
            }
            else
            {
                Height = 230;
                Width = 840;
            }

            ratio = Height / Width;
        }

        protected override void InitView()
        {
            SizeChanged += (sender, args) =>
            {
                // hold keeps the handler from running again while it is still setting the new
                // sizes.
                if (!hold)
                {
                    hold = true;
                    Height = Width * ratio;
                    ButtonGrid1.Height = ButtonGrid2.Height = Height - 10;
                    ButtonGrid1.Width = ButtonGrid2.Width = Width - 10;
                    // Example: Height 230 gives 230/15 = 15.3, truncated to 15; PropertyChanged is
                    // raised only when the value actually changes.
                    int fixTextSize = (int)(Height / 15);
                    if (fixTextSize != TextFontSize)
                    {
                        TextFontSize = fixTextSize;
                        OnPropertyChanged("TextFontSize");
                    }

                    hold = false;
                }
            };
        }
    }
}
