using System.Windows.Input;

namespace Ride.module.product.model
{
    /// <summary>
    /// Preset product kept in local settings (SET_PRESET_PRODUCT); shortcut is the key that adds
    /// it to the order.
    /// </summary>
    public class PresetProduct
    {
        public string name { get; set; }
        public string bar_code { get; set; }
        public string remark { get; set; }
        public Key shortcut { get; set; }
    }
}
