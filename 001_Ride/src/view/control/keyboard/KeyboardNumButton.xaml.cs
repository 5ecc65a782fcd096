/*
 * Keypad button whose NumText keeps its value in a field and also shows it as the inner button's
 * content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.control.keyboard
{
    public partial class KeyboardNumButton : UserControl
    {
        private string numText;

        public KeyboardNumButton()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
        }

        public string NumText
        {
            get => numText;
            // The chained assignment stores value in numText first, then puts the same value into
            // tvNum.Content.
            set => tvNum.Content = numText = value;
        }
    }
}
