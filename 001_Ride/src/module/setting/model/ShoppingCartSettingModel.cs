/*
 * Cart option defaults: order_pro_overlay has no initializer and starts false, and def_match
 * starts as "直接抹掉".
 */
namespace Ride.module.setting.model {
    public class ShoppingCartSettingModel {

        /**
         * 累积结算
         */
        public bool order_pro_overlay { get; set; }

        /**
         * 重复自动匹配
         */
        public bool order_pro_matcha { get; set; } = false;

        public bool loose_pro_remove_three { get; set; } = false;

        public string def_match { get; set; } = "直接抹掉";
    }
}
