/*
 * Attaches a mouse handler to several WPF and HandyControl element types through a single
 * extension method.
 */
using System.Windows;
using System.Windows.Input;
using HandyControl.Controls;
using Grid = System.Windows.Controls.Grid;
using TextBlock = System.Windows.Controls.TextBlock;
using TextBox = HandyControl.Controls.TextBox;
using Panel = System.Windows.Controls.Panel;
using Image = System.Windows.Controls.Image;
using Border = System.Windows.Controls.Border;
using Ride.view.control;

namespace Ride.util;

public static class ViewOnClick
{
    /// <summary>
    /// The handler is attached to PreviewMouseLeftButtonUp, so it runs on the tunnelling
    /// left-button release. Elements of any type not listed are ignored without error.
    /// </summary>
    public static void OnClickDown(this UIElement element, MouseButtonEventHandler handler)
    {
        switch (element)
        {
            // The first matching case wins, so Grid is tested before its base class Panel, which
            // then catches every other panel type.
            case Grid grid:
                grid.PreviewMouseLeftButtonUp += handler;
                break;
            case TextBlock textBlock:
                textBlock.PreviewMouseLeftButtonUp += handler;
                break;
            case Panel panel:
                panel.PreviewMouseLeftButtonUp += handler;
                break;
            case Card card:
                card.PreviewMouseLeftButtonUp += handler;
                break;
            case SearchBar sbSearch:
                sbSearch.PreviewMouseLeftButtonUp += handler;
                break;
            case Border border:
                border.PreviewMouseLeftButtonUp += handler;
                break;
            // TextBox here is the HandyControl TextBox from the alias above, not the WPF one.
            case TextBox textBox:
                textBox.PreviewMouseLeftButtonUp += handler;
                break;
            case PropControl control:
                control.PreviewMouseLeftButtonUp += handler;
                break;
            case Image image:
                image.PreviewMouseLeftButtonUp += handler;
                break;
        }
    }
}
