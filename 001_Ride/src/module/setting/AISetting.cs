/*
 * Exposes the AI switches and the recognition type as properties over one persisted model. Every
 * getter reads through the base class's lazily loaded model. Every setter writes its field and
 * then persists the whole model at once, so one assignment is enough for a change to survive a
 * restart.
 */
using Ride.module.setting.model;
using Ride.util;

namespace Ride.module.setting
{
    public class AISetting : BaseSetting<AISettingModel>
    {
        public bool SetOpenAI
        {
            get => GetModel().qt_open_ai_scale;
            set
            {
                GetModel().qt_open_ai_scale = value;
                Save2Local();
            }
        }

        public bool IsReportAIProName

        {
            get => GetModel().is_report_ai_pro_name;
            set
            {
                GetModel().is_report_ai_pro_name = value;
                Save2Local();
            }
        }

        /// <summary>
        /// 只有一个商品自动提交订单
        /// </summary>
        public bool OnlyOneAutoJoin

        {
            get => GetModel().only_one_auto_join;
            set
            {
                GetModel().only_one_auto_join = value;
                Save2Local();
            }
        }

        /// <summary>
        /// 结果是否弹窗展示
        /// </summary>
        public bool ResultIsShowDialog

        {
            get => GetModel().result_is_show_dialog;
            set
            {
                GetModel().result_is_show_dialog = value;
                Save2Local();
            }
        }

        /// <summary>
        /// AI 识别方式
        /// </summary>
        public string AIScaleType

        {
            get => GetModel().ai_scale_type;
            set
            {
                GetModel().ai_scale_type = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Storage key for this model. If the key changes, previously saved AI settings can no
        /// longer be found, and loading falls back to a fresh default model.
        /// </summary>
        public override string LocalDataKey()
        {
            return "SETTING_AI";
        }
    }
}
