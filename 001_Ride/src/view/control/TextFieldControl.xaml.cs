/*
 * Both properties read and write the two text blocks directly; the control keeps no separate
 * state.
 */
using System.Windows.Controls;

namespace Ride.view.control
{
    /// <summary>
    /// 只读的一行字段：名称 + 值
    /// </summary>
    public partial class TextFieldControl : UserControl
    {
        public TextFieldControl()
        {
            InitializeComponent();
        }

        public string FieldName
        {
            get => tvFieldName.Text;
            set => tvFieldName.Text = value;
        }

        public string FieldValue
        {
            get => tvFieldValue.Text;
            set => tvFieldValue.Text = value;
        }
    }
}
