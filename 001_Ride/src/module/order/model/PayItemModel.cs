/*
 * Backs one selectable payment option with its name and shortcut key, and derives display brushes
 * from the Selected flag. The derived properties are read-only views of Selected, so changing
 * Selected changes every colour on the next read.
 */
using Ride.Resources;
using System.Windows.Input;
using System.Windows.Media;

namespace Ride.module.order.model
{
    public class PayItemModel {
        public bool Selected { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The setter discards assignments, so the text always follows HotKey.
        /// </summary>
        public string UIHotKey { get => ViewUtils.GetStringByKey(HotKey); set {  } }
        public Key HotKey { get; set; }
        /// <summary>
        /// Selected items share the blue fill; other items use the light grey brush.
        /// </summary>
        public Brush UIBackground => Selected ? BrushSelect : BrushUnselect;
        public Brush UIBorderColor => Selected ? BrushSelect : Brush6c;
        /// <summary>
        /// The V2 border uses green instead of blue when selected.
        /// </summary>
        public Brush UIBorderColorV2 => Selected ? BrushSelectV2 : Brush6c;
        /// <summary>
        /// A new brush is built on each read, white when selected and grey otherwise.
        /// </summary>
        public Brush UITextColor => new SolidColorBrush { Color = Selected ? Colors.White : Color.FromRgb(0x99, 0x99, 0x99) };
        /// <summary>
        /// Each instance creates its own brushes rather than sharing them.
        /// </summary>
        private SolidColorBrush BrushUnselect = new SolidColorBrush { Color = Color.FromRgb(0xEE, 0xEE, 0xEE) };
        private SolidColorBrush BrushSelect = new SolidColorBrush { Color = Color.FromRgb(0x0F, 0x7D, 0xFF) };
        private SolidColorBrush BrushSelectV2 = new SolidColorBrush { Color = Color.FromRgb(0x50, 0xBB, 0x7B) };
        private SolidColorBrush Brush6c = new SolidColorBrush { Color = Color.FromRgb(204, 204, 204) };
        public PayItemModel(string name, Key hotKey)
        {
            Name = name;
            HotKey = hotKey;
        }
    }
}
