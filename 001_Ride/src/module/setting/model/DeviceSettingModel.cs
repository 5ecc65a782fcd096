/*
 * Data model for device and printing options. Fields without initializers start at their type
 * defaults: print_type is 0, the plain bools are false, and receipt_bottom_info, template_id and
 * the custom print template strings are null. Port fields are text: "lpt1" for both printer and
 * cash box, and the literal "无" for scale port and brand. The network printer port is the int
 * 9100.
 */
using log4net;

namespace Ride.module.setting.model {
    public class DeviceSettingModel {

        /**
         * 0 USB
         * 1 NET
         */
        public int print_type { get; set; }

        public string receipt_bottom_info { get; set; }

        public bool auto_cut_paper { get; set; }

        public bool qt_vice_enable { get; set; }

        public string template_id { get; set; }

        public string print_spe { get; set; } = "58mm";
        public int extra_feed_line_count { get; set; } = 2;

        public int finish_order_print_count { get; set; } = 1;

        public bool receipt_payable_font_size { get; set; } = true;

        public bool receipt_change_price_font_size { get; set; } = true;

        public bool receipt_is_print_barcode { get; set; } = false;

        public bool is_show_dj_checked { get; set; } = false;

        public bool is_show_member_card_no { get; set; } = false;

        public bool order_finish_is_print_receive { get; set; } = true;

        public string printer_device_port { get; set; } = "lpt1";

        public string usb_printer_name { get; set; } = "";

        public string net_printer_ip { get; set; } = "";

        public int net_printer_port { get; set; } = 9100;

        public string cash_box_device_port { get; set; } = "lpt1";

        public string scale_port { get; set; } = "无";

        public string scale_brand { get; set; } = "无";

        /// <summary>
        /// Empty by default. DeviceSetting registers the LED watcher only when a non-empty value is
        /// assigned.
        /// </summary>
        public string led_port { get; set; } = "";

        public string led_baud_rate { get; set; } = "2400";

        public string ele_scale_rate { get; set; } = "9600";

        /// <summary>
        /// Independent of AISettingModel.qt_open_ai_scale.
        /// </summary>
        public bool qt_open_ai_scale { get; set; } = false;
        
        public bool ai_match_when_keep { get; set; } = false;

        public bool direct_call_face_pay { get; set; } = true;

        public bool enable_face_login { get; set; } = true;

        public string print_price_font_size { get; set; }

        public string print_vip_price_font_size { get; set; }

        public string print_direction { get; set; }

        public string print_product_bar_code { get; set; }

        public string print_product_ZZ_type { get; set; }

        public string custom_page_print_model { get; set; }

        public string print_hand_over { get; set; } = "打印";

        public string usb_price_tag_printer_name { get; set; } = "";

        
    }
}
