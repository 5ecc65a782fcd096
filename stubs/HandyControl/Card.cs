// Part of the stand-in for the HandyControl library (not served by the package registry).
using System.Windows;
using System.Windows.Controls;

namespace HandyControl.Controls
{
    public class Card : ContentControl
    {
        static Card()
        {
            BackgroundProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.White));
            BorderBrushProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(Palette.Border));
            BorderThicknessProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(new Thickness(1)));
        }

        public Card()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(Card)) { VisualTree = border };
        }
    }
}
