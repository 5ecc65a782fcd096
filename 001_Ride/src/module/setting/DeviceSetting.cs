/*
 * Wraps DeviceSettingModel, the options for printers, cash box, scale, LED and face pay, in
 * properties backed by GetModel(). Each setter stores the value in the model and calls
 * Save2Local(). The two LED setters also call LedUtils.Get().RegisterEventWatcher() when the new
 * value is non-empty, and that call comes after the model already holds the new value but before
 * the save. The custom print template strings have no model default and read null until set.
 */
using Ride.module.setting.model;

namespace Ride.module.setting {
    public class DeviceSetting : BaseSetting<DeviceSettingModel> {

        /// <summary>
        /// Paper width as text, defaulting to "58mm".
        /// </summary>
        public string PrintSpe {
            get => GetModel().print_spe;
            set {
                GetModel().print_spe = value;
                Save2Local();
            }
        }

        /**
         * 0 USB
         * 1 NET
         */
        public int PrintType {
            // Any int is stored. Only 0 and 1 are listed above, and a fresh model holds 0 because
            // the field has no initializer.
            get => GetModel().print_type;
            set {
                GetModel().print_type = value;
                Save2Local();
            }
        }

        /// <summary>
        /// The name CutPaper maps to the model field auto_cut_paper. That field has no initializer,
        /// so it starts false.
        /// </summary>
        public bool CutPaper {
            get => GetModel().auto_cut_paper;
            set {
                GetModel().auto_cut_paper = value;
                Save2Local();
            }
        }

        public bool QtViceEnable {
            get => GetModel().qt_vice_enable;
            set {
                GetModel().qt_vice_enable = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Writes DeviceSettingModel.qt_open_ai_scale. AISettingModel declares a field with the
        /// same name that this setter does not touch, so the two can hold different values.
        /// </summary>
        public bool QtOpenAIScale {
            get => GetModel().qt_open_ai_scale;
            set {
                GetModel().qt_open_ai_scale = value;
                Save2Local();
            }
        }

        /// <summary>
        /// OnlyKeepWeight maps to DeviceSettingModel.ai_match_when_keep. This is also separate from
        /// the same-named field in AISettingModel.
        /// </summary>
        public bool OnlyKeepWeight {
            get => GetModel().ai_match_when_keep;
            set {
                GetModel().ai_match_when_keep = value;
                Save2Local();
            }
        }

        /// <summary>
        /// EnableFaceLogin and DirectCallFacePay both default to true.
        /// </summary>
        public bool EnableFaceLogin {
            get => GetModel().enable_face_login;
            set {
                GetModel().enable_face_login = value;
                Save2Local();
            }
        }

        public bool DirectCallFacePay {
            get => GetModel().direct_call_face_pay;
            set {
                GetModel().direct_call_face_pay = value;
                Save2Local();
            }
        }

        /**
         * 打印附加行数
         */
        public int ExtraFeedLineCount {
            // Defaults to 2. There is no range check, so zero or a negative count is saved as
            // given.
            get => GetModel().extra_feed_line_count;
            set {
                GetModel().extra_feed_line_count = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Defaults to 1. Zero or negative values are accepted unchanged.
        /// </summary>
        public int FinishOrderPrintCount {
            get => GetModel().finish_order_print_count;
            set {
                GetModel().finish_order_print_count = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Despite the Fontsize name, this is a bool that defaults to true, and the same holds for
        /// ReceiptChangePriceFontsize.
        /// </summary>
        public bool ReceiptPayableFontsize {
            get => GetModel().receipt_payable_font_size;
            set {
                GetModel().receipt_payable_font_size = value;
                Save2Local();
            }
        }

        public bool ReceiptChangePriceFontsize {
            get => GetModel().receipt_change_price_font_size;
            set {
                GetModel().receipt_change_price_font_size = value;
                Save2Local();
            }
        }

        public bool ReceiptIsPrintBarcode {
            get => GetModel().receipt_is_print_barcode;
            set {
                GetModel().receipt_is_print_barcode = value;
                Save2Local();
            }
        }
        public bool IsShowDjChecked {
            get => GetModel().is_show_dj_checked;
            set {
                GetModel().is_show_dj_checked = value;
                Save2Local();
            }
        }

        public bool IsShowMemberCardNo {
            get => GetModel().is_show_member_card_no;
            set {
                GetModel().is_show_member_card_no = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool OrderFinishIsPrintReceive {
            get => GetModel().order_finish_is_print_receive;
            set {
                GetModel().order_finish_is_print_receive = value;
                Save2Local();
            }
        }

        /// <summary>
        /// The model field has no initializer, so this reads null until assigned.
        /// </summary>
        public string ReceiptBottomInfo {
            get => GetModel().receipt_bottom_info;
            set {
                GetModel().receipt_bottom_info = value;
                Save2Local();
            }
        }

        /**
         * 钱箱设备 接口
         */
        public string CashBoxDevicePort {
            // Defaults to "lpt1", the same text as PrinterDevicePort.
            get => GetModel().cash_box_device_port;
            set {
                GetModel().cash_box_device_port = value;
                Save2Local();
            }
        }

        /** 电子称 begin */
        public string ScalePort {
            // A fresh model holds the literal "无" here rather than an empty string, and ScaleBrand
            // starts the same way.
            get => GetModel().scale_port;
            set {
                GetModel().scale_port = value;
                Save2Local();
            }
        }

        public string ScaleBrand {
            get => GetModel().scale_brand;
            set {
                GetModel().scale_brand = value;
                Save2Local();
            }
        }
        /** 电子称 end */

        /** LEDPort begin */
        public string LedPort {
            // A null or empty value skips the watcher call and is only saved. The model default is
            // "", so nothing registers until a port is assigned. Assigning a non-empty port twice
            // calls RegisterEventWatcher twice.
            get => GetModel().led_port;
            set {
                GetModel().led_port = value;
                if (!string.IsNullOrEmpty(value)) {
                    hardware.led.LedUtils.Get().RegisterEventWatcher();
                }
                Save2Local();
            }
        }
        /// <summary>
        /// Follows the LedPort pattern, but the check looks only at the rate. Changing the rate to
        /// a non-empty value calls RegisterEventWatcher even while LedPort is still empty.
        /// </summary>
        public string LedBaudRate {
            get => GetModel().led_baud_rate;
            set {
                GetModel().led_baud_rate = value;
                if (!string.IsNullOrEmpty(value)) {
                    hardware.led.LedUtils.Get().RegisterEventWatcher();
                }
                Save2Local();
            }
        }
        /** LEDPort end */

        public string EleScaleRate {
            // Text that defaults to "9600". Unlike the LED setters, this one triggers no watcher
            // call.
            get => GetModel().ele_scale_rate;
            set {
                GetModel().ele_scale_rate = value;
                Save2Local();
            }
        }

        /**
         * printer device port
         */
        public string PrinterDevicePort {
            // Defaults to "lpt1".
            get => GetModel().printer_device_port;
            set {
                GetModel().printer_device_port = value;
                Save2Local();
            }
        }

        /** USB Printer begin */
        public string UsbPrinterName {
            // Defaults to an empty string.
            get => GetModel().usb_printer_name;
            set {
                GetModel().usb_printer_name = value;
                Save2Local();
            }
        }
        /** USB Printer end */


        /** LAN Printer begin */
        public string NetPrinterIp {
            // NetPrinterIp defaults to "" and NetPrinterPort defaults to 9100. Neither value is
            // validated before it is saved.
            get => GetModel().net_printer_ip;
            set {
                GetModel().net_printer_ip = value;
                Save2Local();
            }
        }
        public int NetPrinterPort {
            get => GetModel().net_printer_port;
            set {
                GetModel().net_printer_port = value;
                Save2Local();
            }
        }
        /** LAN Printer end */

        /** START:自定义打印模板 */
        public string TEemplateId
        {
            // Maps to template_id, which has no initializer and reads null on a fresh model.
            get => GetModel().template_id;
            set
            {
                GetModel().template_id = value;
                Save2Local();
            }
        }

        /// <summary>
        /// This size and PrintVipPriceSizeFontSize are strings that stay null until set.
        /// </summary>
        public string PrintPriceSizeFontSize
        {
            get => GetModel().print_price_font_size;
            set
            {
                GetModel().print_price_font_size = value;
                Save2Local();
            }
        }

        public string PrintVipPriceSizeFontSize
        {
            get => GetModel().print_vip_price_font_size;
            set
            {
                GetModel().print_vip_price_font_size = value;
                Save2Local();
            }
        }

        public string PrintDirection
        {
            get => GetModel().print_direction;
            set
            {
                GetModel().print_direction = value;
                Save2Local();
            }
        }

        public string PrintProductBarCode
        {
            get => GetModel().print_product_bar_code;
            set
            {
                GetModel().print_product_bar_code = value;
                Save2Local();
            }
        }

        public string PrintProductZZType
        {
            get => GetModel().print_product_ZZ_type;
            set
            {
                GetModel().print_product_ZZ_type = value;
                Save2Local();
            }
        }

        public string CustomPagePrintModel
        {
            get => GetModel().custom_page_print_model;
            set
            {
                GetModel().custom_page_print_model = value;
                Save2Local();
            }
        }
        /// <summary>
        /// Defaults to "打印".
        /// </summary>
        public string PrintHandOver
        {
            get => GetModel().print_hand_over;
            set
            {
                GetModel().print_hand_over = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Separate from UsbPrinterName. It starts as an empty string and is set on its own.
        /// </summary>
        public string UsbPriceTagPrinterName
        {
            get => GetModel().usb_price_tag_printer_name;
            set
            {
                GetModel().usb_price_tag_printer_name = value;
                Save2Local();
            }
        }
        /** END:自定义打印模板 */

        public override string LocalDataKey() {
            // Each settings class in this group overrides this with a different constant.
            return "SETTING_DEVICE";
        }
    }
}
