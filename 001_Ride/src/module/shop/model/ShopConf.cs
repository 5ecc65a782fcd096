/*
 * Holds the shop's server-side settings and turns their string fields into booleans and rates.
 * Flags compare a field against a fixed literal, and rates turn a percentage into a multiplier
 * between 0 and 1.
 */
using System.Collections.Generic;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.shop.model
{
    public class ShopConf
    {
        public List<string> pay_method_list { get; set; }
        public List<string> discount_rate_list { get; set; }
        /// <summary>
        /// With this default, VipPayIsNeedPsw returns false unless the value is set to "是".
        /// </summary>
        public string walletpay_code_need { get; set; }="否";
        public List<DiyPayChannel> diy_pay_channel { get; set; }
        public string call_customer_num { get; set; }
        public string check_vip_smscode { get; set; }
        public string debt_code_need { get; set; }
        /// <summary>
        /// This default makes isMemberFirstDeductWallet true when the property is not set.
        /// </summary>
        public string vip_first_deduction_type { get; set; }="wallet";
        public string wanyou_shop_enable { get; set; }
        public string boting_shop_enable { get; set; }
        public string member_gift_balance_consumption_proportion { get; set; }
        
        public float memberHandselReduceRate()
        {
            // Reads the percentage trimmed to two decimals. A value strictly between 0 and 100 is
            // divided by 100, so 35 gives 0.35, while 0, a negative value or 100 and above give 1.
            float member_gift_balance_con = DecimalUtils.Trim(member_gift_balance_consumption_proportion, 2);
            return member_gift_balance_con > 0 && member_gift_balance_con < 100 ? DecimalUtils.Trim(member_gift_balance_con / 100, 2) : 1;
        }

        public bool isMemberFirstDeductWallet()
        {
            return vip_first_deduction_type.NotEmpty() && vip_first_deduction_type.Equals("wallet");
        }

        public TicketConfig print_config { get; set; }

        public float deductible_limit { get; set; }

        public float memberBounsPayReduceRate()
        {
            // Applies the same rule to deductible_limit: 80 gives 0.8, and 0 or 120 give 1.
            float deductible_limit = DecimalUtils.Trim(this.deductible_limit, 2);
            return deductible_limit > 0 && deductible_limit < 100 ? DecimalUtils.Trim(deductible_limit / 100, 2) : 1;
        }

        public string direct_qrcode_pay { get; set; }

        public string is_union_channel { get; set; }

        public List<string> vip_discount { get; set; }

        public bool directQrCodePay()
        {
            return !string.IsNullOrEmpty(direct_qrcode_pay) && direct_qrcode_pay.Equals("是");
        }

        public bool isUnionPayChannel()
        {
            return !string.IsNullOrEmpty(is_union_channel) && is_union_channel.Equals("是");
        }

        public bool VipPayIsNeedPsw() {
            return !string.IsNullOrEmpty(walletpay_code_need) && walletpay_code_need.Equals("是");
        }

        public bool getCheckVipSmacode()
        {
            return !string.IsNullOrEmpty(check_vip_smscode) && check_vip_smscode.Equals("Y");
        }

        /// <summary>
        /// vip_discount holds tokens, and "discount" and "vip_price" switch their features on
        /// independently; a null list enables neither.
        /// </summary>
        public bool IsEnableDiscount()
        {
            return vip_discount != null && vip_discount.Contains("discount");
        }
        public bool IsEnableVipPrice()
        {
            return vip_discount != null && vip_discount.Contains("vip_price");
        }
    }
}
