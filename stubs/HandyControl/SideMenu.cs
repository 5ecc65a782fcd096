// Part of the stand-in for the HandyControl library (not served by the package registry).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using HandyControl.Data;

namespace HandyControl.Controls
{
    // A vertical menu of (nestable) SideMenuItems; selecting one deselects the others and raises
    // SelectionChanged with the selected item as Info.
    public class SideMenu : ItemsControl
    {
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectionChanged), RoutingStrategy.Bubble, typeof(EventHandler<FunctionEventArgs<object>>), typeof(SideMenu));

        public event EventHandler<FunctionEventArgs<object>> SelectionChanged
        {
            add => AddHandler(SelectionChangedEvent, value);
            remove => RemoveHandler(SelectionChangedEvent, value);
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is SideMenuItem;
        protected override DependencyObject GetContainerForItemOverride() => new SideMenuItem();

        internal void OnItemSelected(SideMenuItem selected)
        {
            foreach (var item in AllItems(this).Where(i => i != selected)) item.IsSelected = false;
            RaiseEvent(new FunctionEventArgs<object>(selected) { RoutedEvent = SelectionChangedEvent, Source = this });
        }

        private static IEnumerable<SideMenuItem> AllItems(ItemsControl parent) =>
            parent.Items.OfType<SideMenuItem>().SelectMany(i => new[] { i }.Concat(AllItems(i)));
    }

    // A menu entry (Header, optional child items); a click on its header selects it.
    public class SideMenuItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(SideMenuItem), new PropertyMetadata(false, OnIsSelectedChanged));
        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent(
            nameof(Selected), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(SideMenuItem));

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        public event RoutedEventHandler Selected
        {
            add => AddHandler(SelectedEvent, value);
            remove => RemoveHandler(SelectedEvent, value);
        }

        static SideMenuItem() => PaddingProperty.OverrideMetadata(typeof(SideMenuItem), new FrameworkPropertyMetadata(new Thickness(16, 10, 16, 10)));

        public SideMenuItem()
        {
            var root = new FrameworkElementFactory(typeof(StackPanel));
            var header = new FrameworkElementFactory(typeof(Border), "Header");
            header.SetValue(Border.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
            header.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            header.AppendChild(content);
            root.AppendChild(header);
            var items = new FrameworkElementFactory(typeof(ItemsPresenter));
            items.SetValue(MarginProperty, new Thickness(16, 0, 0, 0));
            root.AppendChild(items);
            var template = new ControlTemplate(typeof(SideMenuItem)) { VisualTree = root };
            var selected = new Trigger { Property = IsSelectedProperty, Value = true };
            selected.Setters.Add(new Setter(Border.BackgroundProperty, Palette.Light, "Header"));
            selected.Setters.Add(new Setter(TextElement.ForegroundProperty, Palette.Primary, "Header"));
            template.Triggers.Add(selected);
            Template = template;
            Cursor = Cursors.Hand;
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is SideMenuItem;
        protected override DependencyObject GetContainerForItemOverride() => new SideMenuItem();

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (e.Handled || !(GetTemplateChild("Header") is UIElement header) || !header.IsMouseOver) return;
            IsSelected = true;
            e.Handled = true;
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue) return;
            var item = (SideMenuItem)d;
            item.RaiseEvent(new RoutedEventArgs(SelectedEvent, item));
            DependencyObject parent = item;
            while ((parent = ItemsControlFromItemContainer(parent)) != null && !(parent is SideMenu)) { }
            (parent as SideMenu)?.OnItemSelected(item);
        }
    }
}
