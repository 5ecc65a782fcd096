/*
 * Exposes the secondary-screen options of SecondaryScreenSettingModel as properties. Each setter
 * writes the model field and then calls Save2Local().
 */
using Ride.module.setting.model;

namespace Ride.module.setting {
    public class SecondaryScreenSetting : BaseSetting<SecondaryScreenSettingModel> {


        public string RollTitles {
            get => GetModel().secondary_screen_roll_titles;
            set {
                GetModel().secondary_screen_roll_titles = value;
                Save2Local();
            }
        }

        /// <summary>
        /// PilotModei maps to secondary_screen_pilot_modei and is stored as text. The default is
        /// "半屏".
        /// </summary>
        public string PilotModei {
            get => GetModel().secondary_screen_pilot_modei;
            set {
                GetModel().secondary_screen_pilot_modei = value;
                Save2Local();
            }
        }
        public bool IsInitiateSecondaryScreen {
            get => GetModel().is_initiate_secondary_screen;
            set {
                GetModel().is_initiate_secondary_screen = value;
                Save2Local();
            }
        }

        public override string LocalDataKey() {
            return "SETTING_SECONDARY_SCREEN";
        }
    }
}
