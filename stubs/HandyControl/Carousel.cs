// Part of the stand-in for the HandyControl library (not served by the package registry).
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace HandyControl.Controls
{
    // Shows one item (page) at a time with a row of page dots; AutoRun advances a page every Interval.
    public class Carousel : ItemsControl
    {
        public static readonly DependencyProperty AutoRunProperty = DependencyProperty.Register(
            nameof(AutoRun), typeof(bool), typeof(Carousel), new PropertyMetadata(false, (d, e) => ((Carousel)d).UpdateTimer()));
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register(
            nameof(Interval), typeof(TimeSpan), typeof(Carousel), new PropertyMetadata(TimeSpan.FromSeconds(2), (d, e) => ((Carousel)d)._timer.Interval = (TimeSpan)e.NewValue));
        public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register(
            nameof(PageIndex), typeof(int), typeof(Carousel), new PropertyMetadata(0, (d, e) => ((Carousel)d).ShowPage()));

        public bool AutoRun { get => (bool)GetValue(AutoRunProperty); set => SetValue(AutoRunProperty, value); }
        public TimeSpan Interval { get => (TimeSpan)GetValue(IntervalProperty); set => SetValue(IntervalProperty, value); }
        public int PageIndex { get => (int)GetValue(PageIndexProperty); set => SetValue(PageIndexProperty, value); }

        private static readonly Brush DotBrush = Palette.Make(255, 255, 255, 0x80);
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private Panel _pages;

        public Carousel()
        {
            _timer.Interval = Interval;
            _timer.Tick += (s, e) => { if (Items.Count > 0) PageIndex = (PageIndex + 1) % Items.Count; };
            Loaded += (s, e) => UpdateTimer();
            Unloaded += (s, e) => _timer.Stop();
            ClipToBounds = true;
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
            var root = new FrameworkElementFactory(typeof(Grid));
            root.SetValue(Panel.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            root.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var pages = new FrameworkElementFactory(typeof(StackPanel), "PART_Pages");
            pages.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            pages.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            pages.SetValue(VerticalAlignmentProperty, VerticalAlignment.Bottom);
            pages.SetValue(MarginProperty, new Thickness(0, 0, 0, 8));
            root.AppendChild(pages);
            Template = new ControlTemplate(typeof(Carousel)) { VisualTree = root };
        }

        // Rebuilds the page dots to match the items; clicking a dot shows that page.
        public void UpdatePageButtons()
        {
            if (_pages == null) return;
            _pages.Children.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                int index = i;
                var dot = new Border { Width = 10, Height = 10, CornerRadius = new CornerRadius(5), Margin = new Thickness(4), Cursor = Cursors.Hand };
                dot.MouseLeftButtonUp += (s, e) =>
                {
                    PageIndex = index;
                    if (_timer.IsEnabled) { _timer.Stop(); _timer.Start(); }
                };
                _pages.Children.Add(dot);
            }
            ShowPage();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _pages = GetTemplateChild("PART_Pages") as Panel;
            UpdatePageButtons();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is UIElement container) container.Visibility = Items.IndexOf(item) == PageIndex ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ShowPage();
        }

        private void ShowPage()
        {
            for (int i = 0; i < Items.Count; i++)
                if (ItemContainerGenerator.ContainerFromIndex(i) is UIElement container)
                    container.Visibility = i == PageIndex ? Visibility.Visible : Visibility.Collapsed;
            if (_pages == null) return;
            for (int i = 0; i < _pages.Children.Count; i++)
                ((Border)_pages.Children[i]).Background = i == PageIndex ? Brushes.White : DotBrush;
        }

        private void UpdateTimer()
        {
            if (AutoRun && IsLoaded) _timer.Start();
            else _timer.Stop();
        }
    }
}
