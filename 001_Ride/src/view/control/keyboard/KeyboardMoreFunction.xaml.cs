/*
 * Numeric keypad variant with three extra function keys and a lower-left key, reporting presses to
 * the KeyboardMoreFunctionListener given through SetListener. InitData wires every button once
 * from the constructor. Handlers reach the listener through a null-conditional call, so presses
 * before SetListener are ignored. The Set methods only change labels, the lower-left font size and
 * the confirm tip, never the wiring.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ride.util;

namespace Ride.view.control.keyboard
{ 
    public partial class KeyboardMoreFunction : UserControl
    {
        private KeyboardMoreFunctionListener mListener;
        private List<KeyboardNumButton> mListButtonNum;
        private List<UIElement> mListButtonAll;

        public KeyboardMoreFunction()
        {
            InitializeComponent();
            InitData();
            InitView();
        }

        private void InitView()
        {
        }

        private void InitData()
        {
            mListButtonNum = new List<KeyboardNumButton>
            {
                zero, one, two, three, four, five, six, seven, eight, nine
            };
            mListButtonAll = new List<UIElement>(mListButtonNum) {ok};
            // Index i in the list becomes the digit i sent on click, so the list must stay in
            // zero-to-nine order; unlike KeyboardControl, digit clicks are also marked handled
            // here.
            for (int i = 0; i < mListButtonNum.Count; i++)
            {
                var kb = mListButtonNum[i];
                var num = i.ToString();
                kb.tvNum.Click += (o, e) =>
                {
                    mListener?.OnClickNum(num);
                    e.Handled = true;
                };
            }

            // Click mode is set explicitly to Release, so the dot fires only when the button is
            // let go.
            dot.tvNum.ClickMode = ClickMode.Release;
            dot.tvNum.Click += (o, e) =>
            {
                mListener?.OnClickDot();
                e.Handled = true;
            };

            LeftLowerFn.Click += (o, e) =>
            {
                mListener?.OnClickLeftLowerFn();
                e.Handled = true;
            };
            // The three function keys are hooked through ViewOnClick.OnClickDown instead of Click,
            // and each one marks its event handled so it goes no further.
            ViewOnClick.OnClickDown(tvFristFn, (sender, args) =>
            {
                mListener?.OnClickFristFunctionButton();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(tvSecondFn, (sender, args) =>
            {
                mListener?.OnClickSecondFunctionButton();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(tvTirdlyFn, (sender, args) =>
            {
                mListener?.OnClicktTirdlyFunctionButton();
                args.Handled = true;
            });
            ok.PreviewMouseLeftButtonUp += (sender, args) =>
            {
                mListener?.OnClickConfirm();
                args.Handled = true;
            };
            bindListener();
        }


        public void SetFristFnText(string fn)
        {
            tbFristFn.Text = fn;
        }


        public void SetSecondFnText(string fn)
        {
            tbSecondFn.Text = fn;
        }


        public void SetTirdlyFnText(string fn)
        {
            tbTirdlyFn.Text = fn;
        }
        /// <summary>
        /// Sets the label text and its font size in one call; the size applies to the whole
        /// lower-left label.
        /// </summary>
        public void SetLeftLowerFnTextAndFontSize(string fn
            , int size)
        {
            LeftText.Text = fn;
            LeftText.FontSize = size;
        }
        
        public void SetOkTip(string tip)
        {
            tvOkTip.Text = tip;
        }

        public void SetListener(KeyboardMoreFunctionListener listener)
        {
            mListener = listener;
        }

        private void bindListener()
        {
        }
    }
}
