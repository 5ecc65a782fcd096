/*
 * Holds the touch main-screen layout taken from TouchMainModel through GetModel(): product grid
 * sizes, font sizes and visibility flags. Each setter assigns the model field and calls
 * Save2Local(). Grid dimensions and font sizes are stored as strings such as "6" or "16". Code
 * that sizes the grid must therefore convert them and cope with text that is not a number, since
 * no setter checks the format.
 */
using Ride.hardware.printer;
using Ride.module.setting.model;
using Ride.util;

namespace Ride.module.setting {
    public class TouchMainSetting : BaseSetting<TouchMainModel> {
        /// <summary>
        /// Text that defaults to "商品选择".
        /// </summary>
        public string SelectedModel {
            get => GetModel().selected_model;
            set {
                GetModel().selected_model = value;
                Save2Local();
            }
        }

        public string ProSort
        {
            get => GetModel().pro_sort;
            set
            {
                GetModel().pro_sort = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Maps to pro_width_number and defaults to "6".
        /// </summary>
        public string WidthNumber
        {
            get => GetModel().pro_width_number;
            set
            {
                GetModel().pro_width_number = value;
                Save2Local();
            }
        }

        public string ProNameSize
        {
            get => GetModel().pro_name_size;
            set
            {
                GetModel().pro_name_size = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Maps to pro_bar_and_price_size and defaults to "12".
        /// </summary>
        public string ProbarAndPriceSize
        {
            get => GetModel().pro_bar_and_price_size;
            set
            {
                GetModel().pro_bar_and_price_size = value;
                Save2Local();
            }
        }

        public string ProPriceAndNumAndTotalSize
        {
            get => GetModel().pro_price_and_num_and_total_size;
            set
            {
                GetModel().pro_price_and_num_and_total_size = value;
                Save2Local();
            }
        }

        /// <summary>
        /// HeightNumber ("6") and WhenKeyboardOpenHeightNumber ("3", field
        /// when_open_keyboart_pro_height_number) are two stored values. Nothing in this class picks
        /// between them.
        /// </summary>
        public string HeightNumber
        {
            get => GetModel().pro_height_number;
            set
            {
                GetModel().pro_height_number = value;
                Save2Local();
            }
        }

        public string WhenKeyboardOpenHeightNumber
        {
            get => GetModel().when_open_keyboart_pro_height_number;
            set
            {
                GetModel().when_open_keyboart_pro_height_number = value;
                Save2Local();
            }
        }

        public bool IsShowProPic
        {
            get => GetModel().is_show_pro_pic;
            set
            {
                GetModel().is_show_pro_pic = value;
                Save2Local();
            }
        }

        public bool IsShowProSpe
        {
            get => GetModel().is_show_pro_spe;
            set
            {
                GetModel().is_show_pro_spe = value;
                Save2Local();
            }
        }

        public bool IsSelectAllPro
        {
            get => GetModel().is_select_all_pro;
            set
            {
                GetModel().is_select_all_pro = value;
                Save2Local();
            }
        }

        public bool IsShowLoosePro
        {
            get => GetModel().is_show_loose_pro;
            set
            {
                GetModel().is_show_loose_pro = value;
                Save2Local();
            }
        }

        public bool IsInitiateShortcutKey
        {
            get => GetModel().is_initiate_shortcut_key;
            set
            {
                GetModel().is_initiate_shortcut_key = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Maps to is_hind_member_info.
        /// </summary>
        public bool ISHindMemberInfo
        {
            get => GetModel().is_hind_member_info;
            set
            {
                GetModel().is_hind_member_info = value;
                Save2Local();
            }
        }

        /// <summary>
        /// IsHideFuncMode maps to is_hind_func_mode.
        /// </summary>
        public bool IsHideFuncMode
        {
            get => GetModel().is_hind_func_mode;
            set
            {
                GetModel().is_hind_func_mode = value;
                Save2Local();
            }
        }

        /// <summary>
        /// The key is spelled "SETTING_TOUCHU_MAIN". Altering the spelling changes the key string
        /// this class supplies.
        /// </summary>
        public override string LocalDataKey() {
            return "SETTING_TOUCHU_MAIN";
        }
    }
}
