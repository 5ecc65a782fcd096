// Part of the stand-in for the HandyControl library (not served by the package registry).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace HandyControl.Controls
{
    // A ring of dots that spins while visible; NeedHidden = true collapses it, false shows it.
    public class LoadingCircle : Control
    {
        public static readonly DependencyProperty NeedHiddenProperty = DependencyProperty.Register(
            nameof(NeedHidden), typeof(bool), typeof(LoadingCircle),
            new PropertyMetadata(false, (d, e) => ((UIElement)d).Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible));

        public bool NeedHidden
        {
            get => (bool)GetValue(NeedHiddenProperty);
            set => SetValue(NeedHiddenProperty, value);
        }

        private readonly RotateTransform _rotation = new RotateTransform();

        public LoadingCircle()
        {
            RenderTransform = _rotation;
            RenderTransformOrigin = new Point(0.5, 0.5);
            IsVisibleChanged += (s, e) => _rotation.BeginAnimation(RotateTransform.AngleProperty,
                IsVisible ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever } : null);
        }

        protected override Size MeasureOverride(Size constraint) => new Size(Math.Min(constraint.Width, 40), Math.Min(constraint.Height, 40));

        protected override void OnRender(DrawingContext dc)
        {
            double radius = Math.Min(ActualWidth, ActualHeight) / 2, dot = radius / 5;
            for (int i = 0; i < 8; i++)
            {
                double angle = i * Math.PI / 4;
                dc.PushOpacity((i + 1) / 8.0);
                dc.DrawEllipse(Palette.Primary, null, new Point(ActualWidth / 2 + (radius - dot) * Math.Sin(angle),
                    ActualHeight / 2 - (radius - dot) * Math.Cos(angle)), dot, dot);
                dc.Pop();
            }
        }
    }
}
