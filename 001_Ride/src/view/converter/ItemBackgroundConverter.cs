/*
 * Gives list items alternating backgrounds by their position in the bound collection. Even
 * positions get a transparent brush, and odd ones get light grey or the colour string passed as a
 * third binding value.
 */
namespace Ride.view.converter {
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    public class ItemBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var bg = new SolidColorBrush();
            string colorBase = "#00FFFFFF", color = "#FBFBFB";
            // Without both an item and a collection there is nothing to look up, so the brush
            // stays transparent.
            if (values.Length > 1)
            {
                if (values.Length > 2)
                {
                    color = values[2].ToString();
                }
                var value = values[0];//索引当前值 
                var collection = values[1];//绑定集合
                int index = ((dynamic)collection).IndexOf(value);
                // For example, positions 0 and 2 stay transparent and position 1 gets the colour.
                bg.Color = (Color)ColorConverter.ConvertFromString(index % 2 == 0 ? colorBase : color);
            }
            else
            {
                bg.Color = (Color)ColorConverter.ConvertFromString(colorBase);
            }
            return bg;
        }

        public object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
