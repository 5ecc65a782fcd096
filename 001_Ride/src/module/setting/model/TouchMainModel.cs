
/*
 * Layout defaults for the touch main screen. Grid sizes are stored as text: "6" for width and
 * height, and "3" for height while the keyboard is open. Font sizes are also text: "16", "12" and
 * "15". Any code that uses them as numbers has to convert them. Every visibility, selection and
 * shortcut flag starts false, and the sort and selection modes start as the text labels "默认" and
 * "商品选择".
 */
namespace Ride.module.setting.model {
    public class TouchMainModel {
        public string selected_model { get; set; } = "商品选择";
        public string pro_sort { get; set; } = "默认";
        public string pro_width_number { get; set; } = "6";
        
        public string pro_height_number { get; set; } = "6";
        public string when_open_keyboart_pro_height_number { get; set; } = "3";
        public bool is_show_pro_pic { get; set; } = false;
      
        public bool is_show_pro_spe { get; set; } = false;


        public bool is_select_all_pro { get; set; } = false;

        /**
         * 显示称重商品
         */
        public bool is_show_loose_pro { get; set; } = false;

        /**
         * 快捷键开启
         */
        public bool is_initiate_shortcut_key { get; set; } = false;

        /**
         * 隐藏会员信息
         */
        public bool is_hind_member_info { get; set; } = false;

        /**
         * 隐藏功能模式栏按钮状态
         */
        public bool is_hind_func_mode { get; set; } = false;

        public string pro_name_size { get; set; } = "16";

        public string pro_bar_and_price_size { get; set; } = "12";

        public string pro_price_and_num_and_total_size { get; set; } = "15";
    }
}
