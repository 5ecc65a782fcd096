/*
 * Wraps CommonSettingModel, the general options, in properties. Getters read from GetModel(). On
 * assignment, a setter writes the field and calls Save2Local() before returning. Several values
 * are text rather than numbers or bools, namely the time-sync interval and the loose-code formats,
 * so they hold labels such as "5分". LocalDataKey returns this group's own key.
 */
using Ride.module.setting.model;
using Ride.util;

namespace Ride.module.setting {
    public class CommonSetting : BaseSetting<CommonSettingModel> {

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool SaveStaffNo {
            get => GetModel().save_staff_no;
            set {
                GetModel().save_staff_no = value;
                Save2Local();
            }
        }

        /// <summary>
        /// InStoreAutoAccept, DeliveryAutoAccept and StoreAutoAccept are three separate flags.
        /// Setting one does not change the others.
        /// </summary>
        public bool InStoreAutoAccept {
            get => GetModel().in_store_auto_accept;
            set {
                GetModel().in_store_auto_accept = value;
                Save2Local();
            }
        }

        public bool DeliveryAutoAccept {
            get => GetModel().delivery_auto_accept;
            set {
                GetModel().delivery_auto_accept = value;
                Save2Local();
            }
        }

        public bool StoreAutoAccept {
            get => GetModel().store_auto_accept;
            set {
                GetModel().store_auto_accept = value;
                Save2Local();
            }
        }
        /// <summary>
        /// The model field has no initializer, so a fresh model reads false.
        /// </summary>
        public bool PracticeMode {
            get => GetModel().practice_mode;
            set {
                GetModel().practice_mode = value;
                Save2Local();
            }
        }

       
        /// <summary>
        /// Backed by full_keyBoard, which has a capital B.
        /// </summary>
        public bool FullKeyBoard {
            get => GetModel().full_keyBoard;
            set {
                GetModel().full_keyBoard = value;
                Save2Local();
            }
        }

        public bool FuzzyQuery {
            get => GetModel().fuzzy_query;
            set {
                GetModel().fuzzy_query = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Separate from FuzzyQuery, so either one can be on while the other is off.
        /// </summary>
        public bool IsFuzzyQueryMember {
            get => GetModel().is_fuzzy_query_member;
            set {
                GetModel().is_fuzzy_query_member = value;
                Save2Local();
            }
        }
        

       

        public bool IsCreatMember {
            get => GetModel().is_creat_member;
            set {
                GetModel().is_creat_member = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Backed by open_weight_mode, which defaults to false. AutoTakeWeight defaults to true,
        /// and nothing here links the two flags.
        /// </summary>
        public bool OpenWeighingMode {
            get => GetModel().open_weight_mode;
            set {
                GetModel().open_weight_mode = value;
                Save2Local();
            }
        }

        public bool AutoTakeWeight {
            get => GetModel().auto_take_weight;
            set {
                GetModel().auto_take_weight = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Independent of AutoTakeWeight. Both are stored exactly as assigned.
        /// </summary>
        public bool ContinuousTakeWeight {
            get => GetModel().continuous_take_weight;
            set {
                GetModel().continuous_take_weight = value;
                Save2Local();
            }
        }
        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool NoAutoTakeWeightIfCodeIsThirteen {
            get => GetModel().no_auto_take_weight_if_code_is_thirteen;
            set {
                GetModel().no_auto_take_weight_if_code_is_thirteen = value;
                Save2Local();
            }
        }

        public bool AllowLooseProChangeNum {
            get => GetModel().allow_loosepro_change_num;
            set {
                GetModel().allow_loosepro_change_num = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Backed by is_jude_date.
        /// </summary>
        public bool IsJudgeDate {
            get => GetModel().is_jude_date;
            set {
                GetModel().is_jude_date = value;
                Save2Local();
            }
        }

        /// <summary>
        /// The starting value comes from Debug.show_full_screen when the model is built, not from a
        /// constant.
        /// </summary>
        public bool FullScreen
        {
            get => GetModel().full_screen;
            set
            {
                GetModel().full_screen = value;
                Save2Local();
            }
        }
        public bool IsShowVipCoupon {
            get => GetModel().is_show_vip_coupon;
            set {
                GetModel().is_show_vip_coupon = value;
                Save2Local();
            }
        }

        public bool IsAllowNoNumAdd {
            get => GetModel().is_allow_no_num_add;
            set {
                GetModel().is_allow_no_num_add = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Backed by is_secondary_confirtion.
        /// </summary>
        public bool IsSecondaryConfirmation {
            get => GetModel().is_secondary_confirtion;
            set {
                GetModel().is_secondary_confirtion = value;
                Save2Local();
            }
        }

        public bool IsAutoSyncTime {
            get => GetModel().is_auto_sync_time;
            set {
                GetModel().is_auto_sync_time = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Despite the Is prefix, this is a string whose default is "5分", so callers get text with
        /// a unit suffix rather than a number.
        /// </summary>
        public string IsAutoSyncTimeInterval {
            get => GetModel().is_auto_sync_time_interval;
            set {
                GetModel().is_auto_sync_time_interval = value;
                Save2Local();
            }
        }
        /// <summary>
        /// IsLooseCode13 and IsLooseCode18 are strings that hold format labels, not bools. The
        /// defaults are "13位金额码" and "18位重量码(金额 + 重量)".
        /// </summary>
        public string IsLooseCode13 {
            get => GetModel().is_loose_code_13;
            set {
                GetModel().is_loose_code_13 = value;
                Save2Local();
            }
        }
        public string IsLooseCode18 {
            get => GetModel().is_loose_code_18;
            set {
                GetModel().is_loose_code_18 = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Backed by the model field oose_code_18_num_unit, which defaults to "kg".
        /// </summary>
        public string LooseCode18NumUnit {
            get => GetModel().oose_code_18_num_unit;
            set {
                GetModel().oose_code_18_num_unit = value;
                Save2Local();
            }
        }

        public bool IsShowMenu {
            get => GetModel().is_showmenu;
            set {
                GetModel().is_showmenu = value;
                Save2Local();
            }
        }

        /// <summary>
        /// Each settings class in this group overrides this with a different constant.
        /// </summary>
        public override string LocalDataKey() {
            return "SETTING_COMMON";
        }
    }
}
