// Part of the stand-in for the HandyControl library (not served by the package registry).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using HandyControl.Data;

namespace HandyControl.Controls
{
    // A WPF ComboBox that reserves room for, and draws, its InfoElement.Title (above or to the left).
    public class ComboBox : System.Windows.Controls.ComboBox
    {
        private const double Gap = 6;

        private FormattedText TitleText()
        {
            var title = InfoElement.GetTitle(this);
            return string.IsNullOrEmpty(title) ? null : new FormattedText(title, CultureInfo.CurrentUICulture, FlowDirection,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        private Vector Offset(FormattedText title) => title == null ? new Vector()
            : InfoElement.GetTitlePlacement(this) == TitlePlacementType.Left ? new Vector(title.Width + Gap, 0) : new Vector(0, title.Height + Gap);

        protected override Size MeasureOverride(Size constraint)
        {
            var title = TitleText();
            var offset = Offset(title);
            var size = base.MeasureOverride(new Size(Math.Max(0, constraint.Width - offset.X), Math.Max(0, constraint.Height - offset.Y)));
            if (title == null) return size;
            return new Size(Math.Max(size.Width + offset.X, title.Width), Math.Max(size.Height + offset.Y, title.Height));
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var offset = Offset(TitleText());
            if (VisualChildrenCount > 0 && GetVisualChild(0) is UIElement child)
                child.Arrange(new Rect(offset.X, offset.Y, Math.Max(0, arrangeBounds.Width - offset.X), Math.Max(0, arrangeBounds.Height - offset.Y)));
            return arrangeBounds;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            var title = TitleText();
            if (title == null) return;
            bool left = InfoElement.GetTitlePlacement(this) == TitlePlacementType.Left;
            dc.DrawText(title, new Point(0, left ? (ActualHeight - title.Height) / 2 : 0));
        }
    }
}
