/*
 * Holds the shop's configuration as string fields and turns them into booleans, or into strings
 * that are never null, for the rest of the program. Most flags count as on only when the value is
 * non-empty and exactly "是", checked through Is, notEm or NotEmpty. A few helpers treat an empty
 * value as on. Several getters write a default into an empty field, which changes what the object
 * holds and serializes afterwards. Most string getters replace null with "" so callers can compare
 * without null checks.
 */
using System;
using Ride.util;

namespace Ride.module.shop.model
{
    public class ShopConfigList
    {
        public string allow_input_shopping_card_manually { get; set; }
        public string pay_remnant_add_to_vip_wallet { get; set; }
        public string over_login_times_password { get; set; }
        public string special_price_on_vip_level { get; set; }
        public string max_member_login_times { get; set; }
        public string pos_edit_shopping_cart_password { get; set; }
        public string bargaining_password { get; set; }
        public string bargaining_password_card { get; set; }
        public string discount_requires_password { get; set; }
        public string discount_requires_password_card { get; set; }
        public string pos_edit_shopping_cart_password_is_swiping_card { get; set; }
        public string pos_shopping_cart_recharge_password { get; set; }
        public string pos_open_cash_box_password { get; set; }
        public string expired_goods_message_day { get; set; }
        public string expired_goods_message_id { get; set; }
        public string sales_expired_goods { get; set; }
        public string sales_expired_goods_card { get; set; }
        public string pos_return_order_password { get; set; }
        public string pos_allow_change_total_price { get; set; }
        public string hide_pos_goods_detail { get; set; }
        public string open_single_product_discount { get; set; }
        public string pay_service_v2 { get; set; }
        public string able_operate_log { get; set; }
        public string pos_delete_goods_print_receipts { get; set; }
        public string negative_inventory_sales { get; set; }
        public string joint_venture_sales { get; set; }
        public string allow_goods_without_bar_code { get; set; }
        public string allow_limit_max_reset_order_times { get; set; }
        public string shopping_card_pay_need_auth { get; set; }
        public string allow_delivery_company { get; set; }
        public string register_when_face_pay { get; set; }
        public string cash_pos_receive_payment_customize { get; set; }
        public string hide_productcategory_list { get; set; }
        public string shop_video_ticket { get; set; }
        public string cash_register_camera_brand { get; set; }
        public string cashier_sale_no_barcode { get; set; }
        public string scatter_barcode_rule { get; set; }
        public string scatter_barcode_rule_customize_prefix { get; set; }
        public string pos_dynamic_op_password { get; set; }
        public string vip_balance_payment_advanced { get; set; }

        /// <summary>
        /// True only when the coupon platform is exactly "收钱吧"; any other platform or an empty
        /// value gives false.
        /// </summary>
        public bool isShouQianBaShop()
        {
            return group_buying_coupon_platform.NotEmpty() && group_buying_coupon_platform.Equals("收钱吧");
        }

        /// <summary>
        /// A null or empty field gives false, but the initializer below sets "是", so this is true
        /// unless a loaded value says otherwise.
        /// </summary>
        public bool getTicketIsDisplaytotalPrice()
        {
            return notEm(whether_display_total_price) && whether_display_total_price.Equals("是");
        }

        /// <summary>
        /// Returns "" in place of an empty field, so callers always get a string; the title and
        /// image getters below follow the same pattern.
        /// </summary>
        public string getTicketIsShowCateProTotailPrice()
        {
            return total_receipts_category.IsEmpty() ? "" : total_receipts_category;
        }

        public string getTicketTitleText()
        {
            return ticket_title_text.IsEmpty() ? "" : ticket_title_text;
        }

        public bool getTicketIsShowProUnit()
        {
            return display_units.Equals("是");
        }

        public string getTicketBottom_Img()
        {
            return ticket_bottom_img.IsEmpty() ? "" : ticket_bottom_img;
        }

        public string getTicketTop_Img()
        {
            return ticket_top_logo.IsEmpty() ? "" : ticket_top_logo;
        }

        public bool getCommonGoodsAccumulatedPrinted()
        {
            return notEm(common_goods_accumulated_printed) && common_goods_accumulated_printed.Equals("是");
        }

        public bool getSpecialPriceNotDiscountPrice()
        {
            return notEm(special_price_not_discount_price) && special_price_not_discount_price.Equals("是");
        }

        public bool getSpecialPromotionscale()
        {
            return notEm(special_promotion_scale) && special_promotion_scale.Equals("是");
        }

        public bool getAllowExitWhenHasHangup()
        {
            return notEm(allow_exit_when_has_hangup) && allow_exit_when_has_hangup.Equals("是");
        }

        /// <summary>
        /// The initializer below sets this field to "否", so the total count is hidden unless the
        /// configuration turns it on.
        /// </summary>
        public bool getTicketIsDisplaytotalnum()
        {
            return notEm(whether_display_total_num) && whether_display_total_num.Equals("是");
        }

        /// <summary>
        /// Any value other than exactly "是" in shopping_card_pay_need_auth means no verification.
        /// </summary>
        public bool shoppingCardPayNeedVerify()
        {
            return notEm(shopping_card_pay_need_auth) && shopping_card_pay_need_auth.Equals("是");
        }

        public bool ticketWithOrderQrcode()
        {
            return notEm(order_ticket_with_order_qrcode) && order_ticket_with_order_qrcode.Equals("是");
        }

        public bool AllowInputShoppingCardManually()
        {
            return notEm(allow_input_shopping_card_manually) && allow_input_shopping_card_manually.Equals("是");
        }

        /// <summary>
        /// The zeroing and fixed-fee settings are exposed only as raw strings; no helper here
        /// interprets them.
        /// </summary>
        public string automatic_fixed_fees { get; set; }
        public string automatic_zeroing_unit { get; set; }
        public string automatic_zeroing_checked { get; set; }
        public string automatic_zeroing { get; set; }

        /// <summary>
        /// Driven by vip_balance_payment_advanced through the shared Is rule.
        /// </summary>
        public bool AllowInputVipNoQueryVip()
        {
            return Is(vip_balance_payment_advanced);
        }

        /// <summary>
        /// Password getters return "" instead of null, so a plain empty check can detect an unset
        /// password.
        /// </summary>
        public string editShoppingCartPsw()
        {
            return pos_edit_shopping_cart_password ?? "";
        }


        public string getBargainingPassword()
        {
            return bargaining_password ?? "";
        }

        public string getMaxMemberLoginTimes()
        {
            return max_member_login_times ?? "";
        }

        public string getOverMemberLoginTimesPsw()
        {
            return over_login_times_password ?? "";
        }

        /// <summary>
        /// Returns only discount_requires_password; bargaining_password has its own getter above.
        /// </summary>
        public string getDiscountRequiresAndBargainingPassword()
        {
            return discount_requires_password ?? "";
        }

        public string shoppingCartRechargePsw()
        {
            return pos_shopping_cart_recharge_password ?? "";
        }

        public string openCashBoxPsw()
        {
            return pos_open_cash_box_password ?? "";
        }

        public string productExpiredWarning()
        {
            return expired_goods_message_day ?? "";
        }

        public string getExpiredProListClassId()
        {
            return expired_goods_message_id ?? "";
        }

        /// <summary>
        /// Returns the raw flag text, not a boolean; the card-swiping variant is
        /// swipingCardSalesExpiredPro.
        /// </summary>
        public string isAllowSalesExpiredPro()
        {
            return sales_expired_goods ?? "";
        }

        public bool isSpecialPriceOnVipLevel()
        {
            return special_price_on_vip_level.NotEmpty() && special_price_on_vip_level.Equals("是");
        }

        /// <summary>
        /// Raw text of the strategy for payment remnants; "" when unset.
        /// </summary>
        public string memberRemnantStrategy()
        {
            return pay_remnant_add_to_vip_wallet ?? "";
        }

        public string AlterProPricePsw()
        {
            return pos_allow_change_total_price;
        }
        /// <summary>
        /// Controlled by open_single_product_discount.
        /// </summary>
        public bool AllowChangePrice()
        {
            return Is(open_single_product_discount);
        }

        /// <summary>
        /// Shared flag rule: false for empty input, otherwise an exact, case-sensitive match
        /// against comp, which defaults to "是".
        /// </summary>
        private bool Is(string value, string comp = "是")
        {
            return !Ride.util.TextUtils.isEmpty(value) && value.Equals(comp);
        }

        /// <summary>
        /// Inverted: hand input is assumed unless the swiping-card flag is exactly "是", so an empty
        /// flag means hand input.
        /// </summary>
        public bool getIsHandInputPsw()
        {
            return !Is(pos_edit_shopping_cart_password_is_swiping_card);
        }

        public bool getIsBargainingPswCard()
        {
            return Is(bargaining_password_card);
        }

        public string RefundOrderPsw()
        {
            return pos_return_order_password ?? "";
        }

        public bool hideViceProList()
        {
            return Is(hide_pos_goods_detail);
        }

        /// <summary>
        /// Unlike Is, this counts an empty value as allowed; only a non-empty value other than "是"
        /// forbids items without bar codes.
        /// </summary>
        public bool allowBarcodeLessPro()
        {
            return Ride.util.TextUtils.isEmpty(allow_goods_without_bar_code)
                || allow_goods_without_bar_code.Equals("是");
        }

        /// <summary>
        /// Uses Contains rather than Equals, so the flag is on whenever "收银日志" appears anywhere in
        /// the value, even among other text.
        /// </summary>
        public bool reportOpLog()
        {
            return !Ride.util.TextUtils.isEmpty(able_operate_log) && able_operate_log.Contains("收银日志");
        }

        public bool negativeInventorySales()
        {
            return !Ride.util.TextUtils.isEmpty(negative_inventory_sales) && negative_inventory_sales.Equals("是");
        }

        public bool jointVentureSales()
        {
            return !Ride.util.TextUtils.isEmpty(joint_venture_sales) && joint_venture_sales.Equals("是");
        }

        /// <summary>
        /// These initializers give "否" whenever the object is created without these values being
        /// set.
        /// </summary>
        public string use_direct_connection { get; set; } = "否";
        public string hanging_order_printing_receipt { get; set; } = "否";
        public string del_hanging_order_printing_receipt { get; set; } = "否";

        public bool printAUDTicket()
        {
            return Is(del_hanging_order_printing_receipt);
        }

        /// <summary>
        /// Whether to print when a hung order is deleted, following the Is rule.
        /// </summary>
        public bool printDelHangingIsPrint()
        {
            return Is(del_hanging_order_printing_receipt);
        }

        public bool printHangingIsPrint()
        {
            return Is(hanging_order_printing_receipt);
        }

        /// <summary>
        /// Raw text of the limit for hung orders; "" when unset, and never parsed here.
        /// </summary>
        public string getMaxHangupCount()
        {
            return allow_limit_max_reset_order_times ?? "";
        }

        /// <summary>
        /// Defaults to "是", so the real price is printed by default and isHideTicketRealPrice
        /// returns false.
        /// </summary>
        public string bulk_product_print_num_and_price { get; set; } = "是";

        /// <summary>
        /// Hides the price when the value is empty or exactly "否"; any other text, not only "是",
        /// keeps the price shown.
        /// </summary>
        public bool isHideTicketRealPrice()
        {
            return Ride.util.TextUtils.isEmpty(bulk_product_print_num_and_price) ||
                   bulk_product_print_num_and_price.Equals("否");
        }

        /// <summary>
        /// True for an empty value or exactly "是"; with the "否" default from the initializer it
        /// returns false.
        /// </summary>
        public bool isUseTQPay()
        {
            return Ride.util.TextUtils.isEmpty(use_direct_connection) ||
                   use_direct_connection.Equals("是");
        }

        public bool registerWhenFacePay()
        {
            return Is(register_when_face_pay);
        }

        /// <summary>
        /// Reads the same register_when_face_pay flag, so both methods always return the same
        /// value.
        /// </summary>
        public bool loginWhenFacePay()
        {
            return registerWhenFacePay();
        }

        public bool enableSunmiOsd()
        {
            return Is(shop_video_ticket);
        }

        public bool allowDeliveryOrder()
        {
            return Is(allow_delivery_company);
        }

        /// <summary>
        /// Defaults to "否", so getBlindHandOver is false unless the configuration sets "是".
        /// </summary>
        public string blind_handover { get; set; } = "否";

        public bool getEnableQuickCreatePro()
        {
            return Is(cashier_sale_no_barcode);
        }

        /// <summary>
        /// Returned as stored and possibly null, unlike the getters above that use ?? "".
        /// </summary>
        public string cameraBrand()
        {
            return cash_register_camera_brand;
        }

        public string getHiddenCateList()
        {
            return hide_productcategory_list;
        }

        public string getFixedPayment()
        {
            return cash_pos_receive_payment_customize;
        }

        /// <summary>
        /// Needs the rule flag to be exactly "是" and the prefix to be non-empty. customLoosePrefix
        /// returns the prefix itself without these checks.
        /// </summary>
        public bool enableCustomLoosePrefix()
        {
            return Is(scatter_barcode_rule)
                   && !Ride.util.TextUtils.isEmpty(scatter_barcode_rule_customize_prefix);
        }

        public string customLoosePrefix()
        {
            return scatter_barcode_rule_customize_prefix;
        }

        /// <summary>
        /// Uses string.IsNullOrEmpty, so a whitespace-only value counts as non-empty and then fails
        /// the exact "是" comparison.
        /// </summary>
        private bool em(string text)
        {
            return string.IsNullOrEmpty(text);
        }

        private bool notEm(string text)
        {
            return !em(text);
        }

        /// <summary>
        /// On by default: true when the field is null or empty, otherwise only when it is exactly
        /// "是".
        /// </summary>
        public bool dynamicOpPassword()
        {
            return em(pos_dynamic_op_password) || Is(pos_dynamic_op_password);
        }

        /// <summary>
        /// Defaults for the ticket and pricing flags used by the getters above; they apply whenever
        /// the object is built without these values.
        /// </summary>
        public string whether_display_total_price { get; set; } = "是";
        public string common_goods_accumulated_printed { get; set; } = "否";
        public string whether_display_total_num { get; set; } = "否";
        public string display_units { get; set; } = "是";
        public string allow_exit_when_has_hangup { get; set; } = "是";
        public string special_price_not_discount_price { get; set; } = "否";
        public string special_promotion_scale { get; set; } = "否";

        /// <summary>
        /// Returns the shoppe code only while the switch is exactly "是"; otherwise it returns null,
        /// even if a code is stored.
        /// </summary>
        public string getShoppeCode()
        {
            return Is(shoppe_code_switch) ? shoppe_code_value : null;
        }

        /// <summary>
        /// Writes "是" into the field when it is empty, so shift printing is on by default and the
        /// field stays filled after the first call.
        /// </summary>
        public bool getIsPrintHandTrick()
        {
            if (shift_printing_receipt.IsEmpty()) shift_printing_receipt = "是";
            return Is(shift_printing_receipt);
        }

        public string shift_printing_receipt { get; set; }
        public string single_product_discount_type { get; set; }
        public string is_only_balance_payment_vip_price { get; set; }

        public bool getBlindHandOver()
        {
            return Is(blind_handover);
        }

        /// <summary>
        /// Uses the same written-back default as getIsPrintHandTrick: "是" is stored when the field
        /// is empty.
        /// </summary>
        public bool swipingCardSalesExpiredPro()
        {
            if (sales_expired_goods_card.IsEmpty()) sales_expired_goods_card = "是";
            return Is(sales_expired_goods_card);
        }

        /// <summary>
        /// Here the written-back default is "否", so the result stays false until the configuration
        /// sets "是".
        /// </summary>
        public bool getDiscountRequiresPasswordCard()
        {
            if (discount_requires_password_card.IsEmpty()) discount_requires_password_card = "否";
            return Is(discount_requires_password_card);
        }

        /// <summary>
        /// Writes "否" when the field is empty; true only for exactly "是".
        /// </summary>
        public bool getIsOnlyMemberPayApplyVipPirce()
        {
            if (is_only_balance_payment_vip_price.IsEmpty()) is_only_balance_payment_vip_price = "否";
            return Is(is_only_balance_payment_vip_price);
        }

        /// <summary>
        /// getShoppeCode reads these two together: the value is exposed only while the switch is
        /// on.
        /// </summary>
        public string shoppe_code_switch { get; set; }
        public string shoppe_code_value { get; set; }

        public string order_ticket_with_order_qrcode { get; set; }
        public string ticket_title_text { get; set; }
        public string total_receipts_category { get; set; }
        public string ticket_bottom_img { get; set; }
        public string ticket_top_logo { get; set; }

        /// <summary>
        /// promotion_priority is kept as raw text; group_buying_coupon_platform feeds
        /// isShouQianBaShop.
        /// </summary>
        public string promotion_priority { get; set; }
        public string group_buying_coupon_platform { get; set; }
    }
}
