// Part of the stand-in for the HandyControl library (not served by the package registry).
using System.Windows.Media;

namespace HandyControl.Controls
{
    internal static class Palette
    {
        public static readonly Brush Primary = Make(0x32, 0x6C, 0xF3), Success = Make(0x2D, 0xB8, 0x4D),
            Warning = Make(0xE9, 0xAF, 0x20), Danger = Make(0xDB, 0x33, 0x40), Border = Make(0xE0, 0xE0, 0xE0),
            Light = Make(0xE8, 0xF0, 0xFE), Placeholder = Make(0x99, 0x99, 0x99);

        public static Brush Make(byte r, byte g, byte b, byte a = 255)
        {
            var brush = new SolidColorBrush(Color.FromArgb(a, r, g, b));
            brush.Freeze();
            return brush;
        }
    }
}
