/*
 * Wraps an editable text field with an optional right-hand button; clicks are forwarded to
 * whatever handler is set at the time.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.control
{
    /// <summary>
    /// 可编辑的属性值，设置了 ClickRightBtnAction 时右侧显示按钮
    /// </summary>
    public partial class PropControl : UserControl
    {
        private RoutedEventHandler mClickRightBtnAction;

        public PropControl()
        {
            InitializeComponent();
            // The button is wired once to the field rather than to a handler, so replacing or
            // clearing ClickRightBtnAction needs no re-subscription; with null the click does
            // nothing.
            btRight.Click += (sender, args) => mClickRightBtnAction?.Invoke(sender, args);
        }

        public string PropValue
        {
            get => etPropValue.Text;
            set => etPropValue.Text = value;
        }

        public RoutedEventHandler ClickRightBtnAction
        {
            get => mClickRightBtnAction;
            set
            {
                mClickRightBtnAction = value;
                // Collapsed also frees the button's layout space.
                btRight.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
