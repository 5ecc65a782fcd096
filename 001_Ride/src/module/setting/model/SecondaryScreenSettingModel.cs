/*
 * Defaults for the secondary screen: the roll title text, the "半屏" mode, and the screen switched
 * on.
 */
namespace Ride.module.setting.model {
    public class SecondaryScreenSettingModel {
        public string secondary_screen_roll_titles { get; set; } = "欢迎光临!";

        public string secondary_screen_pilot_modei { get; set; } = "半屏";
        public bool is_initiate_secondary_screen { get; set; } = true;
    }
}
