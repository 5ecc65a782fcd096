/*
 * A TextBox that accepts only decimal numbers, filtering in two stages. KeyDown lets through digit
 * keys from both keyboards, one decimal point and Return. TextChanged then undoes any added text
 * that leaves the whole content unparsable as a Double. The constructor wires both handlers, so
 * every instance filters itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ride.view.control.keyboard
{
    public class DecimalTextBox: TextBox
    {
        public DecimalTextBox() 
        {
            this.KeyDown += new System.Windows.Input.KeyEventHandler(TextBoxDouble_KeyDown);
            this.TextChanged += new TextChangedEventHandler(TextBoxDouble_TextChanged);
        }
        //验证输入如果是负数无法通过。 
        private void TextBoxDouble_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox? oTxt = sender as TextBox;
            if (oTxt != null)
            {
                TextChange[] changes = new TextChange[e.Changes.Count];
                e.Changes.CopyTo(changes, 0);
                // Only the first change is checked. Example: with text "12", typing "a" at offset
                // 1 gives "1a2", TryParse fails, Remove(1, 1) restores "12" and the caret returns
                // to offset 1.
                int offset = changes[0].Offset;
                // Pure deletions are not checked, so clearing the box to empty is allowed.
                if (changes[0].AddedLength > 0)
                {
                    Double cur;
                    if (!Double.TryParse(oTxt.Text, out cur))
                    {
                        oTxt.Text = oTxt.Text.Remove(offset, changes[0].AddedLength);
                        oTxt.Select(offset, 0);
                    }
                }
            }
        }

        //允许小键盘，主键盘的小数点，禁止空格输入 
        private void TextBoxDouble_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox? oTxt = sender as TextBox;
            // The decimal key is refused whenever the text already holds a point, wherever the
            // caret or selection is.
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Decimal)
            {
                //禁止小数点重复输入
                if (oTxt != null && oTxt.Text.Contains(".") && e.Key == Key.Decimal)
                {
                    e.Handled = true;
                }
                else
                    e.Handled = false;
            }
            else if ((e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key == Key.OemPeriod) && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
            {
                // Reached only for digit-row or period keys without Shift as the only modifier;
                // the period is refused once the text has a point.
                if (oTxt != null && oTxt.Text.Contains(".") && e.Key == Key.OemPeriod)
                {
                    e.Handled = true;
                }
                else
                    e.Handled = false;
            }
            else if (e.Key == Key.Return)
            {
                e.Handled = false;
            }
            else
            {
                // Every key not matched above, including Back, Delete, arrows and Tab, is marked
                // handled here.
                e.Handled = true;
            }
        }
    }
}
