/*
 * Applies a special-price promotion to order lines by turning each item's special price into a
 * discount rate. calcDiscountRate takes the promotion-wide special price, or a per-product price
 * when one is set, and divides it by the line price. setDiscount then applies that rate, unless a
 * logged-in member has already used the activity within its repeat limit. Weighed items under a
 * scale special offer record a price difference instead of a rate.
 */
using System;
using System.Linq;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.promotion.model;
using Ride.util;

namespace Ride.module.promotion.promotionactivity.handler
{
    /// <summary>
    /// 特价促销
    /// </summary>
    public class SpecialPricePromotionHandler : DiscountBasePromotionHandler
    {
        public SpecialPricePromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        protected override void setDiscount(OrderPro product, float discount_rate)
        {
            if (OrderManager.Get().GetOrder().isLogined())
            {
                Member member = OrderManager.Get().GetOrder().member;
                if (!IsAllowJoinActivity(member, product))
                {
                    // A member over the join limit gets nothing from this promotion: rate 1 and an
                    // empty promotion id.
                    product.SetDiscountRate(1);
                    product.PromotionId = "";
                    return;
                }
            }
            // When the promotion can't be combined with member pricing, any member price already
            // on the line is cancelled before the special price is applied.
            var allow = mPromotion.SharedVipDiscount();
            if (!allow)
            {
                //检查是否已经用了会员价，如果用了，则需要清空
                if (product.UseVipPrice())
                {
                    product.CancelVipPrice();
                }
            }

            if(mPromotion.IsScaleSpecialOffers() && product.Type.Equals("散称"))
            {
                // Weighed items keep their rate and store the gap between the price and the
                // discounted price, each rounded to two places. For example, price 10 and rate 0.8
                // give 10 − 8 = 2.
                product.PromotionDiffPrice = DecimalUtils.Trim(DecimalUtils.Trim(product.Price,2) - DecimalUtils.Trim(product.Price * discount_rate,2),2);
                product.PromotionPlanNo = mPromotion.id;
            }
            else
            {
                product.SetDiscountRate(discount_rate, "特价促销");
                product.PromotionId = mPromotion.id;
            }
        }

        /// <summary>
        /// 促销折扣落在sku上
        /// </summary>
        /// <param name="map_result_pro"></param>
        /// <param name="discount"></param>
        /// <param name="pro"></param>
        protected override float calcDiscountRate(Map<string, PromotionPro> map_result_pro, float discount, OrderPro pro)
        {
            float special_price = mPromotion.all_pro_special_price;
            // Per-product special prices are keyed by product id joined with style id. A positive
            // price there overrides the promotion-wide one.
            string map_key = pro.ProId + pro.StyleId;
            if (map_result_pro.ContainsKey(map_key))
            {
                PromotionPro map_pro = map_result_pro.Get(map_key);
                float price = DecimalUtils.Trim(map_pro.price, 2);
                if (price > 0)
                    special_price = price;
            }
            // The rate is special price / line price to five places, for example 8 / 10 = 0.8.
            // Without a positive special price and a positive line price, the incoming discount is
            // returned unchanged.
            if (special_price > 0 && pro.Price > 0)
                discount = DecimalUtils.Trim(special_price / pro.Price, 5);

            return discount;
        }

        private bool IsAllowJoinActivity(Member member, OrderPro product)
        {
            // Scans the member's join records for this promotion and product. It returns false
            // when any recorded finish day, pushed forward by the repeat window, is today or
            // later.
            bool result = true;
            var list = member.join_activity_data;
            var join_activity_count_set = mPromotion.set_activity_join_count;
            // No limit set, a "zero" setting or an empty join history lets the member join.
            if (StringExtensions.IsEmpty(join_activity_count_set) || join_activity_count_set.Equals("zero") || list.Count <= 0)
                return true;

            var today = DateTime.Today;

            foreach (var join_data in list.Where(data => data.activity_id.NotEmpty() && data.activity_id.Equals(mPromotion.id)))
            {
                foreach (var finish_time in join_data.prolist.Where(pro => pro.proid.Equals(product.ProId)).Select(pro => pro.finish_time.Substring(0, 10)))
                {
                    // Only the first ten characters of finish_time are parsed as yyyy-MM-dd, and
                    // records that don't parse are skipped.
                    if (!DateTime.TryParseExact(finish_time, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out DateTime finish_day))
                        continue;

                    // "one" pushes the day 10000 days ahead, "day" blocks until the end of the
                    // finish day, "week" adds 7 days and "month" adds 30. Any other value behaves
                    // like "day". For example, a purchase finished on the 1st under "week" blocks
                    // through the 8th.
                    switch (join_activity_count_set)
                    {
                        case "one":
                            finish_day = finish_day.AddDays(10000);
                            break;
                        case "day":
                            //初始化 不做操作
                            break;
                        case "week":
                            finish_day = finish_day.AddDays(7);
                            break;
                        case "month":
                            finish_day = finish_day.AddDays(30);
                            break;
                    }
                    if (finish_day >= today)
                        result = false;
                }
            }
            return result;
        }

    }
}
