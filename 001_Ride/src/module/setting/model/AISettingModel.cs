/*
 * Data model for the AI scale recognition options. Every flag starts false, and the display type
 * starts as the text "食方". DeviceSettingModel declares its own qt_open_ai_scale and
 * ai_match_when_keep, which are separate values.
 */
namespace Ride.module.setting.model {
    public class AISettingModel {
        /**
         * 开启 AI 电子秤识别
         */
        public bool qt_open_ai_scale { get; set; } = false;

        /**
         * 报告商品名称
         */
        public bool is_report_ai_pro_name { get; set; } = false;

        /**
         * 完全匹配则直接称重匹配
         */
        public bool only_one_auto_join { get; set; } = false;

        /**
         * 结果展示方式
         */
        public string ai_scale_type { get; set; } = "食方";

        /**
         * 匹配前弹窗确认
         */
        public bool result_is_show_dialog { get; set; } = false;

        /**
         * 称重时只保留重量
         */
        public bool ai_match_when_keep { get; set; } = false;
    }
}
