/*
 * Data model for checkout options, with defaults set by the property initializers. The constructor
 * then reads the shop configuration. When automatic zeroing is switched on there, it enables
 * auto_erase_enable, maps the configured unit text to erase_unit and erase_round, and scans
 * automatic_zeroing_checked for option phrases. Property initializers run before the constructor
 * body, so config-derived values replace the declared defaults.
 */
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.util;

namespace Ride.module.setting.model {
    public class CashierSettingModel {

        /** ------------------ 通用结算 begin ------------------ */
        public string def_pay { get; set; } = "现金支付";

        public string order_creat { get; set; } = "随机生成";
        public bool quick_is_allow_selected_pro { get; set; } = false;
        public bool is_voice_boradcast { get; set; } = false;
        public bool direct_pay_after_caught_code { get; set; } = true;
        public bool hint_client_pay_by_face { get; set; } = false;
        public bool bank_and_custom_is_direct_pay { get; set; } = true;
        public bool is_close_final_dialog { get; set; } = false;
        public bool is_show_discount_coupon { get; set; } = false;
        public bool is_used_discount_coupon_on_discount_pricce { get; set; } = false;
        public bool is_hint_go_to_to_up { get; set; } = true;
        public bool is_allow_bank_pay { get; set; } = true;
        public string sell_pro_mode { get; set; } = "允许不提示";

        public bool allow_custom_price { get; set; } = false;
        public bool custom_price_allow_decimals { get; set; } = false;

        /**
         * 现金支付才自动抹零才能抹
         */
        public bool erase_only_cash { get; set; } = true;

        public bool erase_only_mobile { get; set; } = false;


        /** 结完单需要弹窗 */
        public bool simple_pay_window { get; set; } = true;

        /** 新版结完单弹窗 */
        public bool new_simple_pay_window { get; set; } = false;

        /** 购物篮直接付款 */
        public bool is_shoppingcart_autopay { get; set; } = false;
        
        /** 自动补全 */
        public bool is_autofill_sum { get; set; } = false;


        /** 登陆后才能用钱包付款 */
        public bool wallet_pay_after_login { get; set; } = false;

        /** 微信支付宝付款打开钱箱 */
        public bool micro_pay_open_cash_box { get; set; } = false;

        /** ------------------ 通用结算 end ------------------ */

        /** ----------- 自动抹零设置 start ---------------*/
        public bool auto_erase_enable { get; set; } = false;

        public bool erase_round { get; set; } = false;

        /** 0：分 1：角 2：元 */
        public int erase_unit { get; set; } = 0;

        public bool erase_after_discount { get; set; } = false;

        /** ----------- 自动抹零设置 end ---------------*/

        public CashierSettingModel() {
            // A null config leaves every default in place, including auto_erase_enable as false.
            ShopConfigList config = ShopConfigUtils.Get().GetShopConfigList();
            if(config == null) {
                return;
            }
            // 自动抹零
            if (!TextUtils.Equals(config.automatic_zeroing, "是")) {
                // Any value other than exactly "是", including null, ends here and leaves erasing
                // off.
                return;
            }

            auto_erase_enable = true;

            int etUnit = 0;
            // A missing unit text is treated as "抹掉角以下的金额", which yields unit 0 without rounding.
            var automaticZeroingUnit = config.automatic_zeroing_unit ?? "抹掉角以下的金额";
            // For example, "元以下的金额四舍五入" gives etUnit 1 with erase_round true. The "分", "角" and "元"
            // cases leave erase_round at false. The "元" case and any unlisted text keep etUnit at
            // 0, so this switch only ever yields 0 or 1.
            switch (automaticZeroingUnit) {
                case "抹掉角以下的金额":
                    etUnit = 0;
                    erase_round = false;
                    break;
                case "抹掉元以下的金额":
                    etUnit = 1;
                    erase_round = false;
                    break;
                case "角以下的金额四舍五入":
                    etUnit = 0;
                    erase_round = true;
                    break;
                case "元以下的金额四舍五入":
                    etUnit = 1;
                    erase_round = true;
                    break;
                case "分":
                    etUnit = 0;
                    break;
                case "角":
                    etUnit = 1;
                    break;
                case "元":
                    break;
            }
            erase_unit = etUnit;

            // A null option list becomes empty text, so none of the phrase checks below can match.
            var autoErasePayMode = config.automatic_zeroing_checked ?? "";
            // erase_only_cash already defaults to true, so it stays true whether or not the phrase
            // appears.
            if (autoErasePayMode.Contains("现金支付才自动抹零")) {
                erase_only_cash = true;
            }

            // Stays false unless the phrase appears in the option text.
            if (autoErasePayMode.Contains("打折后才抹零")) {
                erase_after_discount = true;
            }

            if (autoErasePayMode.Contains("四舍五入后抹零")) {
                // 这个状态不是 gson tostring 出来的 本来就是 “四舍五入后抹零”
            }
        }
    }
}
