/*
 * On-screen numeric keypad that forwards its button presses to the single KeyboardEventListener
 * given through SetListener. The constructor wires every button once in InitData. Until a listener
 * is set, each press is dropped by the null-conditional call. The host can only change the
 * function key's label and the confirm tip.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.control.keyboard
{
    /// <summary>
    /// Callbacks a host implements to receive keypad input; digits arrive as the strings "0" to
    /// "9".
    /// </summary>
    public interface KeyboardEventListener
    {
        void OnClickNum(string num);

        void OnClickBackspace();

        void OnClickConfirm();

        void OnClickFunctionButton();
        void OnClickDot();
    }
    public partial class KeyboardControl : UserControl
    {
        private KeyboardEventListener mListener;
        private List<KeyboardNumButton> mListButtonNum;
        private List<UIElement> mListButtonAll;

        public KeyboardControl()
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
            // The list order sets each button's value: index i sends i as a string, so zero must
            // stay first. num is a fresh local on each pass, so each handler keeps its own digit.
            for (int i = 0; i < mListButtonNum.Count; i++)
            {
                var kb = mListButtonNum[i];
                var num = i.ToString();
                kb.tvNum.Click += (o, e) => { mListener?.OnClickNum(num); };
            }

            dot.tvNum.ClickMode = ClickMode.Release;
            dot.tvNum.Click += (o, e) =>
            {
                mListener?.OnClickDot();
                e.Handled = true;
            };

            back.Click += (o, e) =>
            {
                mListener?.OnClickBackspace();
                e.Handled = true;
            };
            // The function and confirm keys listen on the tunneling mouse-up and mark it handled,
            // so controls inside them do not also react to the release.
            fn.PreviewMouseLeftButtonUp += (o, e) =>
            {
                mListener?.OnClickFunctionButton();
                e.Handled = true;
            };

            ok.PreviewMouseLeftButtonUp += (o, e) =>
            {
                mListener?.OnClickConfirm();
                e.Handled = true;
            };
            bindListener();
        }


        public void SetFnText(string fn)
        {
            tvFn.Text = fn;
        }

        public void SetOkTip(string tip)
        {
            tvOkTip.Text = tip;
        }

        public void SetListener(KeyboardEventListener listener)
        {
            mListener = listener;
        }

        private void bindListener()
        {
        }
    }
}
