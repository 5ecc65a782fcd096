/*
 * Supplies the per-product rate for a percentage-discount promotion and writes it onto lines,
 * tagging them with "打折促销" and the promotion id so the base class's setup and cancelPromotion can
 * recognise them. For a logged-in member it first checks the promotion's participation frequency
 * through IsAllowJoinActivity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ride.util;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.shop;

namespace Ride.module.promotion.promotionactivity.handler
{
    public class DiscountPromotionHandler : DiscountBasePromotionHandler
    {

        public DiscountPromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        protected override void setDiscount(OrderPro product, float discount_rate)
        {
            if (product.ProId.IsEmpty())
                return;
            // A member over the participation limit gets no discount: the rate is reset to 1 and
            // the promotion id cleared.
            if (OrderManager.Get().GetOrder().isLogined())
            {
                Member member = OrderManager.Get().GetOrder().member;
                if (!IsAllowJoinActivity(member))
                {
                    product.SetDiscountRate(1);
                    product.PromotionId = "";
                    return;
                }
            }

            if (product.IsUnDiscount())
                return;
            var sharedVipDiscount = mPromotion.SharedVipDiscount();
            // Unless the promotion is shared with VIP pricing, the line's VIP price is cancelled
            // before this rate is applied.
            if (!sharedVipDiscount)
            {
                if (product.UseVipPrice()) product.CancelVipPrice();
            }

            product.SetDiscountRate(discount_rate, "打折促销");
            product.PromotionId = mPromotion.id;
        }


        protected override float calcDiscountRate(Map<string, PromotionPro> map_result_pro, float discount, OrderPro pro)
        {
            var all_pro_special_price = mPromotion.all_pro_special_price;
            string key = pro.ProId + pro.StyleId;
            // A listed product's own discount string takes precedence; otherwise a positive
            // all_pro_special_price becomes a rate, e.g. 8 on a price of 10 gives 0.8.
            if (map_result_pro.ContainsKey(key))
            {
                var promotionPro = map_result_pro.Get(key);
                if (!string.IsNullOrEmpty(promotionPro.discount))
                {
                    discount = DecimalUtils.Trim(DecimalUtils.Trim(promotionPro.discount, 4));
                }
            }
            else if (all_pro_special_price > 0 && pro.Price > 0)
            {
                discount = DecimalUtils.Trim(all_pro_special_price / pro.Price);
            }
            return discount;
        }


        


        /// <summary>
        /// Denies participation when this activity's finish date plus a window reaches today: "day"
        /// adds 0 days, "week" 7, "month" 30 and "one" 10000, so "week" with a finish three days
        /// ago still blocks. An empty type, "zero" or no records allow; unparseable dates are
        /// ignored and other types act like "day".
        /// </summary>
        public bool IsAllowJoinActivity(Member member)
        {
            var result = true;
            List<JoinActivityData> datas = member.join_activity_data;
            string act_type = mPromotion.set_activity_join_count;
            if (act_type.IsEmpty() || act_type.Equals("zero") || datas.Count <= 0)
                return result;
            DateTime today = DateTime.Today;
            foreach (var data in datas.Where(data => data.activity_id.NotEmpty() && data.activity_id.Equals(mPromotion.id)))
            {
                var finish_time = data.finish_time.Substring(0, 10);
                if (!DateTime.TryParseExact(finish_time, "yyyy-MM-dd", CultureInfo.InvariantCulture,DateTimeStyles.None, out var dataTime))
                    continue;
                switch (act_type)
                {
                    case "one":
                        dataTime = dataTime.AddDays(10000);
                        break;
                    case "day":
                        break;
                    case "week":
                        dataTime = dataTime.AddDays(7);
                        break;
                    case "month":
                        dataTime = dataTime.AddDays(30);
                        break;
                }

                if (dataTime >= today)
                    result = false;
            }
            return result;
        }
    }
}
