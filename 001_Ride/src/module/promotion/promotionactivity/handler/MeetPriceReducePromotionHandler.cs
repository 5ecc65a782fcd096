/*
 * Applies and removes a spend-threshold reduction for one promotion activity on the current order
 * from OrderManager. setup adds up the original price of all cart lines, and separately of the
 * lines eligible for this activity. It then picks the largest reduction whose threshold the
 * eligible total reaches, adds it to the order as a pay entry carrying the promotion id, and tags
 * the eligible lines with that id. cancelPromotion undoes both steps: it drops the matching pay
 * entries and clears the id from tagged lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.order;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.promotion.promotionactivity.handler
{
    public class MeetPriceReducePromotionHandler : PromotionHandler
    {
        public MeetPriceReducePromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        /// <summary>
        /// Returns true when at least one pay entry was removed or at least one line lost its tag;
        /// false means the order held nothing from this activity.
        /// </summary>
        public override bool cancelPromotion()
        {
            var changed = false;
            var order = OrderManager.Get().GetOrder();
            var orderPay = order.pay_list;
            var promotionId = GetPromotionId();
            // A pay entry is removed only if it carries exactly this promotion id and is also a
            // meet-price-reduce pay, so entries of other kinds that share the id stay.
            orderPay.RemoveAll(payMethod =>
            {
                var id = payMethod.promotion_id;
                if (TextUtils.isEmpty(id) || !promotionId.Equals(id))
                {
                    return false;
                }

                if (!payMethod.isMeetPriceReducePromotionPay())
                {
                    return false;
                }

                changed = true;
                return true;
            });
            var products = order.pro_list;
            // Clears the tag on every product line carrying this promotion id, whether or not
            // setup was the one that set it.
            foreach (var orderPro in products
                         .Select(pro => new
                         {
                             pro,
                             proPromotionId = pro.PromotionId
                         })
                         .Where(a => !TextUtils.isEmpty(a.proPromotionId) && a.proPromotionId.Equals(promotionId))
                         .Select(a => a.pro))
            {
                orderPro.PromotionId = "";
                changed = true;
            }

            return changed;
        }

        public override bool setup()
        {
            if (mPromotion == null)
            {
                return false;
            }

            // second becomes true only when a reduction is applied and at least one eligible line
            // gets tagged.
            var second = false;
            var cartPro = OrderManager.Get().GetPros();
            var priceTotalAvailable = 0f;
            var priceTotal = 0f;
            var alreadyDiscountProduct = new List<OrderPro>();
            foreach (var pro in cartPro)
            {
                // Every line adds to priceTotal, including lines that fail the checks below. Only
                // lines that are on sale, untagged and free of other discounts add to
                // priceTotalAvailable.
                priceTotal += pro.GetTotalOriginalPrice();
                if (!isOnSale(pro))
                {
                    continue;
                }

                if (!TextUtils.isEmpty(pro.PromotionId)) continue;
                if (pro.HasDiscounts() || pro.IsUnDiscount()) continue;
                priceTotalAvailable += pro.GetTotalOriginalPrice();
                alreadyDiscountProduct.Add(pro);
            }

            var foldList = GetFullFold();
            // Sorts in place by reduction value, largest first, so the loop below meets bigger
            // reductions before smaller ones. Example: folds (count 100, value 10) and (count 200,
            // value 30) with an eligible total of 250 yield 30; with 150 the 30 fold misses its
            // threshold and 10 is used.
            foldList.Sort((o1, o2) => o2.getValue().CompareTo(o1.getValue()));
            var promotionId = GetPromotionId();
            foreach (var reducePrice in foldList.Select(fold => new
                         {
                             fold,
                             limit = fold.getCount()
                         })
                         .Where(a => priceTotalAvailable >= a.limit)
                         .Select(a => a.fold.getValue())
                         .Where(reducePrice => priceTotal > reducePrice && reducePrice > 0))
            {
                // The loop returns on its first pass, so each setup call adds at most one
                // reduction.
                OrderManager.Get().AddPay(PayMethod.newMeetPriceReducePayMethod(reducePrice, promotionId));
                foreach (var orderPro in alreadyDiscountProduct)
                {
                    orderPro.PromotionId = promotionId;
                    second = true;
                }

                return second;
            }

            // Reached when no fold passes the threshold check together with the positive,
            // below-total value check.
            return false;
        }


        /// <summary>
        /// Returns the line price unchanged; this activity reduces the order through a pay entry,
        /// not per line.
        /// </summary>
        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        /// <summary>
        /// Lines with a hand-changed price, lines excluded by the activity and lines without a
        /// product id never qualify.
        /// </summary>
        private bool isOnSale(OrderPro pro)
        {
            if (pro.IsHandChangePrice)
                return false;
            if (IsExcept(pro))
            {
                return false;
            }

            if (pro.ProId.IsEmpty())
            {
                return false;
            }

            var conditionType = GetConditionType();
            switch (conditionType)
            {
                case "all":
                    return true;
                case "product":
                    // Product scope looks up ProId followed by StyleId in the result product map.
                    var pId = pro.ProId + pro.StyleId;
                    return GetResultProMap().ContainsKey(pId);
                default:
                    var id = conditionType switch
                    {
                        "category" => pro.CateId,
                        "supplier" => pro.SupplierId,
                        "brand" => pro.BrandId,
                        _ => ""
                    };

                    var conditionMap = GetConditionMap();
                    // Supplier and brand scopes, and any unknown type (which looks up an empty
                    // id), need the id as a key of a non-null condition map. Category scope
                    // instead searches each condition's subset_cat_ids list.
                    if (!conditionType.Equals("category")) return conditionMap != null && conditionMap.ContainsKey(id);
                    return conditionMap.Values.Select(condition => condition.subset_cat_ids)
                        .Any(subsetCatIds => subsetCatIds != null && subsetCatIds.Contains(id));
            }
        }
    }
}
