/*
 * Colours whole grid rows rather than single items. The item's position in the bound collection is
 * divided by the configured column count, and alternate rows get either a transparent brush or a
 * colour: light grey by default, or the third binding value. With fewer than two binding values
 * the brush is transparent.
 */
namespace Ride.view.converter {
    using Ride.module.setting;
    using Ride.util;
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    public class ItemBackgroundConverterV2: IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush bg = new SolidColorBrush();
            string color = "#FBFBFB";
            if (values.Length > 1)
            {
                if (values.Length > 2)
                {
                    color = values[2].ToString();
                }
                var value = values[0];//索引当前值 
                var collection = values[1];//绑定集合
                 int index = ((dynamic)collection).IndexOf(value);
                //20为主菜列数
                int width=DecimalUtils.ParseInt(GlobalSetting.Get().TouchMainSetting.WidthNumber);
                if (width > 20) width=20;
                if (width < 1) width=1;
                // With 5 columns, indexes 0–4 are transparent, 5–9 are coloured, and so on. A
                // configured width below 1 is treated as a single column.
                int b = index / width;
                // Even row numbers, counting from 0, are transparent.
                if (b % 2 == 0)
                {
                    bg.Color = (Color)ColorConverter.ConvertFromString("#00FFFFFF");
                }
                else
                {
                    bg.Color = (Color)ColorConverter.ConvertFromString(color);
                }
            }
            else
            {
                bg.Color = (Color)ColorConverter.ConvertFromString("#00FFFFFF");
            }
            return bg;
        }

        public object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
