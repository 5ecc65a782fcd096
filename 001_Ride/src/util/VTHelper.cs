/*
 * Searches the WPF visual tree for FrameworkElements of a given type, optionally filtered by Name.
 * An empty name matches every element of that type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Ride.util;

public static class VTHelper
{
    public static List<T> GetAllChildren<T>(DependencyObject obj, string name = "") where T : FrameworkElement
    {
        var list = new List<T>();
        for (var i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
        {
            var child = VisualTreeHelper.GetChild(obj, i);
            if (child is T element)
                if (element.Name == name || string.IsNullOrEmpty(name))
                    list.Add(element);
            // Recursion continues into every child, matched or not. Descendants at any depth are
            // collected depth-first, with each parent listed before its own descendants.
            list.AddRange(GetAllChildren<T>(child, name));
        }

        return list;
    }

    public static T? GetChildren<T>(DependencyObject obj, string name = "") where T : FrameworkElement
    {
        // Only direct children are checked. The first match is returned, or null if none matches.
        for (var i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
        {
            var child = VisualTreeHelper.GetChild(obj, i);
            if (child is T element)
                if (element.Name == name || string.IsNullOrEmpty(name))
                    return element;
        }

        return null;
    }
}
