/*
 * Applies one font family to the content of every window the WPF application currently has open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ride.util
{
    public static class SetFontsUtils
    {
        /// <summary>
        /// 设置当前窗口FontFamily
        /// </summary>
        public static void SetFontFamily()
        {
            // 获取新字体
            FontFamily targetFont = new FontFamily("苹方简-常规体");
            // 遍历所有窗口
            foreach (Window window in Application.Current.Windows)
            {
                // Control content takes the font directly. Any other element gets the inheritable
                // TextElement.FontFamily attached property. Content that is neither is skipped.
                if (window.Content is Control control)//当前对象为Control
                {
                    control.FontFamily = targetFont;
                }
                else if (window.Content is DependencyObject content)
                {
                    TextElement.SetFontFamily(content, targetFont);
                }
            }
        }
    }
}
