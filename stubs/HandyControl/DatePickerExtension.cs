// Part of the stand-in for the HandyControl library (not served by the package registry).
using System.Windows.Controls;

namespace HandyControl.Tools.Extension
{
    public static class DatePickerExtension
    {
        // Opens the picker's calendar, as OrderListWindow does when Enter is pressed on the focused date picker.
        public static void Show(this DatePicker picker) => picker.IsDropDownOpen = true;
    }
}
