/*
 * Lets a caller react to a left-button press or release on a ListBox item through a tunnelling
 * Preview handler. The clicked element is mapped to its ListBoxItem container, and the callback
 * gets the item's DataContext only when that is a T. Clicks outside any item are left unhandled.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view;

public class MouseEventBinder
{
    
        public static void BindListBoxClickEvent<T>(ListBox lv, Action<T> action)
        {
            lv.PreviewMouseLeftButtonDown += (o, e) =>
            {
                // ContainerFromElement returns null for empty space in the list, so such clicks
                // pass through untouched.
                if (ItemsControl.ContainerFromElement(lv, e.OriginalSource as DependencyObject) is ListBoxItem lbi)
                {
                    T t = default(T);
                    if (lbi.DataContext is T bean)
                    {
                        t = bean;
                    
                        action?.Invoke(t);
                    }

                    // The event is marked handled for any item click, even when the DataContext
                    // isn't a T. This stops the ListBox's own mouse-down handling, such as
                    // selection, for that click.
                    e.Handled = true;
                }
            };
        }
        public static void BindListBoxButtonUpEvent<T>(ListBox lv, Action<T> action)
        {
            lv.PreviewMouseLeftButtonUp += (o, e) =>
            {
                if (ItemsControl.ContainerFromElement(lv, e.OriginalSource as DependencyObject) is ListBoxItem lbi)
                {
                    T t = default(T);
                    if (lbi.DataContext is T bean)
                    {
                        t = bean;
                    
                        action?.Invoke(t);
                    }

                    e.Handled = true;
                }
            };
        }
        
        /// <summary>
        /// Same as the single-argument overload, but the callback also gets the ListBoxItem
        /// container, for example to read its position or state.
        /// </summary>
        public static void BindListBoxClickEvent<T>(ListBox lv, Action<ListBoxItem, T> action)
        {
            lv.PreviewMouseLeftButtonDown += (o, e) =>
            {
                if (ItemsControl.ContainerFromElement(lv, e.OriginalSource as DependencyObject) is ListBoxItem lbi)
                {
                    T t = default(T);
                    if (lbi.DataContext is T bean)
                    {
                        t = bean;
                    
                        action?.Invoke(lbi, t);
                    }

                    e.Handled = true;
                }
            };
        }
}
