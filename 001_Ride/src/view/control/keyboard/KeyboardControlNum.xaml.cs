/*
 * A digit pad built from Border elements that reports digits, backspace and the decimal point to a
 * KeyboardEventListener. Presses fire on PreviewMouseLeftButtonUp, the tunnelling release event,
 * and marking it handled marks the paired bubbling event handled too.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Ride.view.control.keyboard
{
    /// <summary>
    /// KeyboardControlNum.xaml 的交互逻辑
    /// </summary>
    public partial class KeyboardControlNum : UserControl
    {
        /// <summary>
        /// Set only through SetListener; presses before that are ignored by the null-conditional
        /// calls.
        /// </summary>
        private KeyboardEventListener mListener;
        private List<Border> mListButtonNum;

        public KeyboardControlNum()
        {
            InitializeComponent();
            InitData();
            IniView();
        }

        private void IniView()
        {
            // Digit i comes from the list order in InitData, which therefore must run first.
            for (int i = 0; i < mListButtonNum.Count; i++)
            {
                Border button = mListButtonNum[i];
                String num = i.ToString() ?? "";
                button.PreviewMouseLeftButtonUp += (o, e) =>
                {
                    mListener?.OnClickNum(num);
                    e.Handled = true;
                };
            }
            delete.PreviewMouseLeftButtonUp += (o, e) =>
            {
                mListener?.OnClickBackspace();
                e.Handled = true;
            };
            dot.PreviewMouseLeftButtonUp += (o, e) =>
            {
                mListener?.OnClickDot();
                e.Handled = true;
            };
        }

        private void InitData()
        {
            mListButtonNum = new List<Border> { zero, one, two, three, four, five, six, seven, eight, nine };
        }

        public void SetListener(KeyboardEventListener listener)
        {
            mListener = listener;
        }

    }
}
