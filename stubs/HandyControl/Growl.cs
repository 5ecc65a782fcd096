// Part of the stand-in for the HandyControl library (not served by the package registry).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using HandyControl.Data;

namespace HandyControl.Controls
{
    // Short messages shown as items of the panel registered with SetGrowlParent and removed after
    // GrowlInfo.WaitTime seconds (or on click). The *Global forms, and all forms while no panel is
    // registered, use a small top-most window in the top-right corner of the screen.
    public static class Growl
    {
        private static Panel _parent;
        private static System.Windows.Window _window;

        public static void SetGrowlParent(DependencyObject element, bool value)
        {
            if (value) _parent = element as Panel;
            else if (ReferenceEquals(_parent, element)) _parent = null;
        }

        public static void Info(GrowlInfo info) => Show(info, Palette.Primary, false);
        public static void Success(GrowlInfo info) => Show(info, Palette.Success, false);
        public static void Warning(GrowlInfo info) => Show(info, Palette.Warning, false);
        public static void Error(GrowlInfo info) => Show(info, Palette.Danger, false);
        public static void InfoGlobal(GrowlInfo info) => Show(info, Palette.Primary, true);
        public static void SuccessGlobal(GrowlInfo info) => Show(info, Palette.Success, true);
        public static void WarningGlobal(GrowlInfo info) => Show(info, Palette.Warning, true);
        public static void ErrorGlobal(GrowlInfo info) => Show(info, Palette.Danger, true);

        private static void Show(GrowlInfo info, Brush background, bool global)
        {
            var parent = global ? null : _parent;
            var dispatcher = parent?.Dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => Show(info, background, global)));
                return;
            }
            var panel = parent ?? GlobalPanel();
            var item = new Border
            {
                Background = background, CornerRadius = new CornerRadius(4), Padding = new Thickness(14, 10, 14, 10),
                Margin = new Thickness(0, 0, 0, 8), MinWidth = 200, MaxWidth = 320,
                Child = new TextBlock { Text = info.Message, Foreground = Brushes.White, FontSize = 14, TextWrapping = TextWrapping.Wrap }
            };
            void Remove()
            {
                panel.Children.Remove(item);
                if (panel.Children.Count == 0 && _window != null && _window.Content == panel) { _window.Close(); _window = null; }
            }
            item.MouseLeftButtonUp += (s, e) => Remove();
            panel.Children.Add(item);
            if (info.WaitTime <= 0) return;
            var timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = TimeSpan.FromSeconds(info.WaitTime) };
            timer.Tick += (s, e) => { timer.Stop(); Remove(); };
            timer.Start();
        }

        private static Panel GlobalPanel()
        {
            if (_window != null) return (Panel)_window.Content;
            var app = Application.Current;
            var mainWindow = app?.MainWindow;
            var window = new System.Windows.Window
            {
                WindowStyle = WindowStyle.None, AllowsTransparency = true, Background = Brushes.Transparent, Topmost = true,
                ShowInTaskbar = false, ShowActivated = false, SizeToContent = SizeToContent.WidthAndHeight,
                Content = new StackPanel { Margin = new Thickness(10) },
                Left = SystemParameters.WorkArea.Right - 340, Top = SystemParameters.WorkArea.Top
            };
            if (app != null && app.MainWindow == window) app.MainWindow = mainWindow;
            window.SizeChanged += (s, e) =>
            {
                var area = SystemParameters.WorkArea;
                window.Left = area.Right - window.ActualWidth;
                window.Top = area.Top;
            };
            window.Closed += (s, e) => { if (_window == window) _window = null; };
            _window = window;
            window.Show();
            return (Panel)window.Content;
        }
    }
}
