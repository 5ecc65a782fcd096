/*
 * Turns an item and its bound collection into the item's one-based position as text, with an
 * optional suffix taken from a third binding value.
 */
namespace Ride.view.converter {
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class IndexConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            object value=values[0];//索引当前值 
            object collection=values[1];//绑定集合
            // IndexOf is resolved at run time on the bound collection, and one is added, so the
            // second item shows as 2.
            dynamic index=((dynamic)collection).IndexOf(value) + 1;
            if (values.Length > 2) {
                index += values[2].ToString();
            }
            return index+"";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
