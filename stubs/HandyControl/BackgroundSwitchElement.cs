// Part of the stand-in for the HandyControl library (not served by the package registry).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HandyControl.Controls
{
    // While the mouse is over (or pressing) a Control, its Background is switched to
    // MouseHoverBackground (or MouseDownBackground) and restored afterwards.
    public static class BackgroundSwitchElement
    {
        /// <summary>
        /// In this stub the brush is swapped by mouse events hooked on the control itself, and the
        /// value does not pass down to child elements; HandyControl registers these properties as
        /// inherited and leaves the swapping to its control templates.
        /// </summary>
        public static readonly DependencyProperty MouseHoverBackgroundProperty = DependencyProperty.RegisterAttached(
            "MouseHoverBackground", typeof(Brush), typeof(BackgroundSwitchElement), new PropertyMetadata(null, Hook));
        public static Brush GetMouseHoverBackground(DependencyObject element) => (Brush)element.GetValue(MouseHoverBackgroundProperty);

        public static readonly DependencyProperty MouseDownBackgroundProperty = DependencyProperty.RegisterAttached(
            "MouseDownBackground", typeof(Brush), typeof(BackgroundSwitchElement), new PropertyMetadata(null, Hook));
        public static Brush GetMouseDownBackground(DependencyObject element) => (Brush)element.GetValue(MouseDownBackgroundProperty);

        private static readonly DependencyProperty HookedProperty = DependencyProperty.RegisterAttached("Hooked", typeof(bool), typeof(BackgroundSwitchElement));
        private static readonly DependencyProperty NormalBackgroundProperty = DependencyProperty.RegisterAttached("NormalBackground", typeof(Brush), typeof(BackgroundSwitchElement));

        private static void Hook(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Control control) || (bool)control.GetValue(HookedProperty)) return;
            control.SetValue(HookedProperty, true);
            control.MouseEnter += (s, a) => Update(control, false);
            control.MouseLeave += (s, a) => Update(control, false);
            control.PreviewMouseLeftButtonDown += (s, a) => Update(control, true);
            control.PreviewMouseLeftButtonUp += (s, a) => Update(control, false);
        }

        private static void Update(Control control, bool pressed)
        {
            var brush = pressed ? GetMouseDownBackground(control) : control.IsMouseOver ? GetMouseHoverBackground(control) : null;
            bool saved = control.ReadLocalValue(NormalBackgroundProperty) != DependencyProperty.UnsetValue;
            if (brush != null)
            {
                if (!saved) control.SetValue(NormalBackgroundProperty, control.Background);
                control.Background = brush;
            }
            else if (saved)
            {
                control.Background = (Brush)control.GetValue(NormalBackgroundProperty);
                control.ClearValue(NormalBackgroundProperty);
            }
        }
    }
}
