// Part of the stand-in for the HandyControl library (not served by the package registry).
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using HandyControl.Data;

namespace HandyControl.Controls
{
    // A WPF TextBox whose TextType limits what the user can type or paste (text set from code is not checked).
    public class TextBox : System.Windows.Controls.TextBox
    {
        public static readonly DependencyProperty TextTypeProperty = DependencyProperty.Register(
            nameof(TextType), typeof(TextType), typeof(TextBox), new PropertyMetadata(TextType.Common));

        public TextType TextType
        {
            get => (TextType)GetValue(TextTypeProperty);
            set => SetValue(TextTypeProperty, value);
        }

        public TextBox() => DataObject.AddPastingHandler(this, (s, e) =>
        {
            if (!(e.DataObject.GetData(typeof(string)) is string text) || !Accepts(text)) e.CancelCommand();
        });

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!Accepts(e.Text)) e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        // Space does not arrive as text input in a WPF TextBox, so it is blocked here.
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (TextType != TextType.Common && e.Key == Key.Space) e.Handled = true;
            base.OnPreviewKeyDown(e);
        }

        private bool Accepts(string input)
        {
            if (TextType == TextType.Common) return true;
            var result = Text.Substring(0, SelectionStart) + input + Text.Substring(SelectionStart + SelectionLength);
            return Regex.IsMatch(result, @"^[1-9][0-9]*$");
        }
    }
}
