/*
 * An on-screen digit pad that forwards presses to one KeyboardEventListener: each digit button
 * reports its digit, back reports a backspace and ok reports a confirm. The constructor runs
 * InitData before IniView because the styling loop reads the button list filled there. Presses
 * before SetListener is called are dropped by the null-conditional calls.
 */
using HandyControl.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using static System.Net.Mime.MediaTypeNames;

namespace Ride.view.control.keyboard
{
    /// <summary>
    /// KeyboardControlForNumber.xaml 的交互逻辑
    /// </summary>
    public partial class KeyboardControlForNumber : UserControl
    {
        /// <summary>
        /// Null until SetListener; the handlers read this field at click time, so replacing it
        /// redirects all later presses.
        /// </summary>
        private KeyboardEventListener? mListener;
        private List<KeyboardNumButton> mListButtonNum;
        private List<UIElement> mListButtonAll;

        public KeyboardControlForNumber()
        {
            InitializeComponent();
            InitData();
            IniView();
            BindListener();
        }

        private void IniView()
        {
            var normalBgColor1 = Color.FromRgb(247, 248, 248);
            var normalBgColor2 = Color.FromRgb(255, 255, 255);
            var pressedBgColor = Color.FromRgb(30, 48, 73);
            var normalBgBrush1 = new SolidColorBrush
            {
                Color = normalBgColor1,
            };
            var normalBgBrush2 = new SolidColorBrush
            {
                Color = normalBgColor2,
            };

            // The list order zero..nine makes index i the digit of that button, e.g. index 7 is
            // the seven button and sends "7".
            for (int i = 0; i < mListButtonNum.Count; i++)
            {
                KeyboardNumButton button = mListButtonNum[i];
                var repeatButton = button.tvNum;
                repeatButton.Background = normalBgBrush1;
                // Hover uses the same colour as the normal state, so only the pressed state
                // changes the look.
                repeatButton.SetValue(BackgroundSwitchElement.MouseHoverBackgroundProperty, new SolidColorBrush
                {
                    Color = normalBgColor1,
                });
                repeatButton.SetValue(BackgroundSwitchElement.MouseDownBackgroundProperty, new SolidColorBrush
                {
                    Color = pressedBgColor,
                });
                // A fresh string is captured per iteration, so each handler sends its own digit.
                String num = i.ToString() ?? "";
                repeatButton.Click += (o, e) =>
                {
                    mListener?.OnClickNum(num);
                    e.Handled = true;
                };
            }

            back.Click += (o, e) =>
            {
                mListener?.OnClickBackspace();
                e.Handled = true;
            };

            // ok reacts on mouse-down instead of Click, and marks that event handled.
            ok.MouseLeftButtonDown += (o, e) =>
            {
                mListener?.OnClickConfirm();
                e.Handled = true;
            };


        }

        private void InitData()
        {
            mListButtonNum = new List<KeyboardNumButton> { zero, one, two, three, four, five, six, seven, eight, nine };
            mListButtonAll = new List<UIElement>(mListButtonNum) { ok };
        }

        public void SetListener(KeyboardEventListener listener)
        {
            mListener = listener;
        }

        private void BindListener()
        {

        }



    }
}
