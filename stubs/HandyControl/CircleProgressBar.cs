// Part of the stand-in for the HandyControl library (not served by the package registry).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace HandyControl.Controls
{
    // A ring filled clockwise in proportion to Value (0..100 by default), with Text in the middle.
    public class CircleProgressBar : RangeBase
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(CircleProgressBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        static CircleProgressBar() => MaximumProperty.OverrideMetadata(typeof(CircleProgressBar), new FrameworkPropertyMetadata(100.0));

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ValueProperty || e.Property == MinimumProperty || e.Property == MaximumProperty) InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            const double thickness = 4;
            double radius = (Math.Min(ActualWidth, ActualHeight) - thickness) / 2;
            if (radius <= 0) return;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            dc.DrawEllipse(null, new Pen(Palette.Border, thickness), center, radius, radius);
            double range = Maximum - Minimum, fraction = range > 0 ? Math.Max(0, Math.Min(1, (Value - Minimum) / range)) : 0;
            var pen = new Pen(Palette.Primary, thickness) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
            if (fraction >= 1) dc.DrawEllipse(null, pen, center, radius, radius);
            else if (fraction > 0)
            {
                double angle = fraction * 2 * Math.PI;
                var arc = new StreamGeometry();
                using (var ctx = arc.Open())
                {
                    ctx.BeginFigure(new Point(center.X, center.Y - radius), false, false);
                    ctx.ArcTo(new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle)),
                        new Size(radius, radius), 0, fraction > 0.5, SweepDirection.Clockwise, true, false);
                }
                dc.DrawGeometry(null, pen, arc);
            }
            if (string.IsNullOrEmpty(Text)) return;
            var ft = new FormattedText(Text, CultureInfo.CurrentUICulture, FlowDirection,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(ft, new Point(center.X - ft.Width / 2, center.Y - ft.Height / 2));
        }
    }
}
