// Part of the stand-in for the HandyControl library (not served by the package registry).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using HandyControl.Data;

namespace HandyControl.Controls
{
    // Content with a small red count bubble in its top-right corner (shown while ShowBadge is true);
    // a change of Value raises ValueChanged with the new value as Info.
    public class Badge : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int), typeof(Badge), new PropertyMetadata(0, (d, e) =>
                ((Badge)d).RaiseEvent(new FunctionEventArgs<int>((int)e.NewValue) { RoutedEvent = ValueChangedEvent, Source = d })));
        public static readonly DependencyProperty ShowBadgeProperty = DependencyProperty.Register(
            nameof(ShowBadge), typeof(bool), typeof(Badge), new PropertyMetadata(true));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(System.EventHandler<FunctionEventArgs<int>>), typeof(Badge));

        public int Value { get => (int)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public bool ShowBadge { get => (bool)GetValue(ShowBadgeProperty); set => SetValue(ShowBadgeProperty, value); }

        public event System.EventHandler<FunctionEventArgs<int>> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        public Badge()
        {
            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var bubble = new FrameworkElementFactory(typeof(Border));
            bubble.SetValue(Border.BackgroundProperty, Palette.Danger);
            bubble.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            bubble.SetValue(MinWidthProperty, 16.0);
            bubble.SetValue(HeightProperty, 16.0);
            bubble.SetValue(Border.PaddingProperty, new Thickness(4, 0, 4, 0));
            bubble.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            bubble.SetValue(VerticalAlignmentProperty, VerticalAlignment.Top);
            bubble.SetValue(MarginProperty, new Thickness(0, -8, -8, 0));
            bubble.SetBinding(VisibilityProperty, new Binding(nameof(ShowBadge)) { RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(Value)) { RelativeSource = RelativeSource.TemplatedParent });
            text.SetValue(TextBlock.ForegroundProperty, System.Windows.Media.Brushes.White);
            text.SetValue(TextBlock.FontSizeProperty, 10.0);
            text.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            text.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            bubble.AppendChild(text);
            root.AppendChild(bubble);
            Template = new ControlTemplate(typeof(Badge)) { VisualTree = root };
        }
    }
}
