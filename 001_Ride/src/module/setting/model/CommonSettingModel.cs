/*
 * Data model for the general options, with defaults given by property initializers. practice_mode
 * has no initializer and starts false. full_screen takes its default from Debug.show_full_screen
 * each time a model is constructed, so its starting value follows that flag rather than a
 * constant. The interval and loose-code fields hold text labels, not numbers.
 */
using Ride.util;

namespace Ride.module.setting.model {
    public class CommonSettingModel {

        public bool practice_mode { get; set; }

        /**
         * 显示设置
         */
        public bool full_screen { get; set; } = Debug.show_full_screen;

        public bool is_show_vip_coupon { get; set; } = false;
        public bool is_allow_no_num_add { get; set; } = false;
        public bool is_secondary_confirtion { get; set; } = false;
        public bool is_auto_sync_time { get; set; } = true;
        public string is_auto_sync_time_interval { get; set; } = "5分";
        public string is_loose_code_13 { get; set; } = "13位金额码";
        /// <summary>
        /// This field, spelled oose_code_18_num_unit, backs LooseCode18NumUnit and defaults to
        /// "kg".
        /// </summary>
        public string oose_code_18_num_unit { get; set; } = "kg";
        public string is_loose_code_18 { get; set; } = "18位重量码(金额 + 重量)";
        public bool is_showmenu { get; set; } = false;
        public bool full_keyBoard { get; set; } = false;
        public bool fuzzy_query { get; set; } = false;
        public bool is_fuzzy_query_member { get; set; } = false;

        public bool is_creat_member { get; set; } = true;
        /** 自动称重 */
        public bool auto_take_weight { get; set; } = true;
        /** 连续称重 */
        public bool continuous_take_weight { get; set; } = false;
        /** 键入13位码时不自动称重 */
        public bool no_auto_take_weight_if_code_is_thirteen { get; set; } = true;
        public bool allow_loosepro_change_num { get; set; } = false;
        public bool is_jude_date { get; set; } = false;
        public bool open_weight_mode { get; set; } = false;
        /// <summary>
        /// Defaults to true, as do is_creat_member, auto_take_weight and is_auto_sync_time.
        /// </summary>
        public bool save_staff_no { get; set; } = true;

        public bool in_store_auto_accept { get; set; } = false;
        public bool delivery_auto_accept { get; set; } = false;
        public bool store_auto_accept { get; set; } = false;
    }
}
