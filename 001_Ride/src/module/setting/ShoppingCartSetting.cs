/*
 * Wraps ShoppingCartSettingModel so each cart option is read through GetModel(). On assignment,
 * the option is written back and followed by a Save2Local() call.
 */
using Ride.module.setting.model;

namespace Ride.module.setting {
    public class ShoppingCartSetting : BaseSetting<ShoppingCartSettingModel> {
        /**
         * 累积结算
         */
        public bool Overlay {
            // order_pro_overlay has no initializer, so it starts false.
            get => GetModel().order_pro_overlay;
            set {
                GetModel().order_pro_overlay = value;
                Save2Local();
            }
        }

        /**
         * 重复自动匹配
         */
        public bool OrderProMatcha {
            get => GetModel().order_pro_matcha;
            set {
                GetModel().order_pro_matcha = value;
                Save2Local();
            }
        }

        public bool LooseProRemoveThree {
            get => GetModel().loose_pro_remove_three;
            set {
                GetModel().loose_pro_remove_three = value;
                Save2Local();
            }
        }
        /// <summary>
        /// Free text that defaults to "直接抹掉". It is independent of LooseProRemoveThree.
        /// </summary>
        public string DefMatch {
            get => GetModel().def_match;
            set {
                GetModel().def_match = value;
                Save2Local();
            }
        }

        public override string LocalDataKey() {
            return "SETTING_SHOPPING_CART";
        }
    }
}
