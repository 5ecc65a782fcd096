/*
 * Static WPF helpers for list and input views: focusing a ListBox with a chosen selection, binding
 * Up and Down keys in a key-to-action Map to move a ListBox's selection, passing mouse-wheel input
 * from ListBoxes up to their parents, turning a Key into display text, and drawing a HandyControl
 * TextBox as a row of dots or as plain text. The only shared state is the key-name table that
 * GetStringByKey builds on first use. SetPasswordType and SetClearPasswordType are the two halves
 * of one toggle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using HandyControl.Controls;
using Ride.util;

namespace Ride.Resources
{
    public class ViewUtils
    {
        public static void Focus(System.Windows.Controls.Control view, int childIndex = 0)
        {
            view.Focus();
            // Selection is set only when the list has items, so an empty list just gets focus;
            // Items.Refresh then rebuilds the item views either way.
            if (view is System.Windows.Controls.ListBox lb)
            {
                if (lb.HasItems)
                {
                    lb.SelectedIndex = childIndex;
                }

                lb.Items.Refresh();
            }
        }

        public static void BindListAndDirectionKey(Map<Key, Action> actions, System.Windows.Controls.ListBox lv)
        {
            actions.Put(Key.Up, () =>
            {
                // Up does nothing at index 0 or with no selection (-1), so the selection never
                // wraps past the top.
                if (lv.SelectedIndex > 0)
                {
                    lv.Focus();
                    lv.SelectedIndex--;
                }
            }, KeyAlreadyExistAction.REPLACE);
            actions.Put(Key.Down, () =>
            {
                if (lv.HasItems)
                {
                    // Down stops at the last item: with 3 items at index 2, 2 is not below 2, so
                    // it stays; from no selection (-1) it moves to 0.
                    if (lv.SelectedIndex < lv.Items.Count - 1)
                    {
                        lv.Focus();
                        lv.SelectedIndex++;
                    }
                }
            }, KeyAlreadyExistAction.REPLACE);
        }

        public static void DisableListScroll(params System.Windows.Controls.ListBox[] lv)
        {
            foreach (System.Windows.Controls.ListBox view in lv)
            {
                // The preview wheel event is marked handled so the ListBox's own scrolling never
                // sees it; a new MouseWheel event raised on the ListBox then bubbles to its
                // ancestors, letting an outer container scroll instead.
                view.PreviewMouseWheel += (sender, args) =>
                {
                    args.Handled = true;
                    var eventArg = new MouseWheelEventArgs(args.MouseDevice, args.Timestamp, args.Delta)
                    {
                        RoutedEvent = UIElement.MouseWheelEvent, Source = sender
                    };
                    view.RaiseEvent(eventArg);
                };
            }
        }


        /**
         * 获取按键字符串
         */
        public static string GetStringByKey(Key key)
        {
            // The table is built on the first call; keys not in it fall back to the enum name, so
            // Key.A gives "A".
            if (KeyNameMap == null)
            {
                KeyNameMap = new Map<Key,string>();
                KeyNameMap.Put(Key.Subtract, "-", KeyAlreadyExistAction.REPLACE);
                KeyNameMap.Put(Key.Add, "+", KeyAlreadyExistAction.REPLACE);
                KeyNameMap.Put(Key.Oem102, "\\", KeyAlreadyExistAction.REPLACE);
                KeyNameMap.Put(Key.OemComma, ",", KeyAlreadyExistAction.REPLACE);
                KeyNameMap.Put(Key.Multiply, "*", KeyAlreadyExistAction.REPLACE);
                KeyNameMap.Put(Key.Subtract, "-", KeyAlreadyExistAction.REPLACE);
            }
            if (KeyNameMap.ContainsKey(key))
            {
                return KeyNameMap.Get(key);
            }
            else
            {
                return key.ToString();
            }
        }

        private static Map<Key,string> KeyNameMap = null; //按键的字符串

        public static void SetPasswordType(HandyControl.Controls.TextBox tv)
        {
            // The text is painted transparent and covered by a strikethrough drawn with a 10-thick
            // pen. Its dash array {0, 1.2} is scaled by that thickness, so the zero-length dashes
            // with round caps become 10-wide dots placed every 12 units, showing dots in place of
            // the characters.
            tv.Foreground = new SolidColorBrush {Color = Colors.Transparent};
            tv.TextDecorations = new TextDecorationCollection(new[]
            {
                new TextDecoration
                {
                    Location = TextDecorationLocation.Strikethrough, Pen = new Pen
                    (
                        Brushes.Black, 10)
                    {
                        DashCap = PenLineCap.Round, StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round,
                        DashStyle = new DashStyle(new double[] {0, 1.2}, 0.6f)
                    }

                }
            });
        }

        public static void SetClearPasswordType(HandyControl.Controls.TextBox tv)
        {
            // Undoes SetPasswordType by restoring black text and removing the dot decoration.
            tv.Foreground = new SolidColorBrush {Color = Colors.Black};
            tv.TextDecorations = null;
        }
    }
}
