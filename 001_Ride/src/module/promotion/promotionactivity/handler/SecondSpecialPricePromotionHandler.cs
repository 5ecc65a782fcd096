/*
 * Applies a second-item special price. Each eligible key's total quantity is halved, as in the
 * second-discount handler, but the chosen units record the gap between their price and a special
 * price in SecondSpecialPriceDiffPrice instead of receiving a rate. Lines that take the price, and
 * the full-price units paired with them, are tagged with the activity id. Partial lines are split
 * with Copy and inserted into the order's product list, which is then merged and resorted.
 * cancelPromotion zeroes the gap and clears the tag on every line with this id.
 */
using System;
using System.Linq;
using Ride.module.order;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.promotion.promotionactivity.handler
{
    public class SecondSpecialPricePromotionHandler : PromotionHandler
    {
        public SecondSpecialPricePromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }


        /// <summary>
        /// Only the gap and the tag are reset; the line price itself is left as it is.
        /// </summary>
        public override bool cancelPromotion()
        {
            var changed = false;
            var pros = OrderManager.Get().GetPros();
            foreach (var pro in pros
                         .Where(pro => !string.IsNullOrEmpty(pro.PromotionId) && pro.PromotionId.Equals(GetPromotionId())))
            {
                pro.SecondSpecialPriceDiffPrice = 0;
                pro.PromotionId = "";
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

            var changed = false;
            var pros = OrderManager.Get().GetPros();
            var productMap = GetConditionProMap();
            // Eligible quantity per ProId plus StyleId key, summed across lines after truncating
            // each to int.
            var alreadyDiscountNumMaps = new Map<string, int>();
            foreach (var pro in pros)
            {
                var pId = pro.ProId + pro.StyleId;
                if (!isOnSale(pro)) continue;
                if (!string.IsNullOrEmpty(pro.PromotionId)
                    || pro.IsGift
                    || pro.IsDiscounted()
                    || pro.HasReduceOfPromotion()
                    || pro.IsUnDiscount())
                {
                    continue;
                }

                var num = (int)pro.Num;
                if (alreadyDiscountNumMaps.ContainsKey(pId))
                {
                    num += alreadyDiscountNumMaps.Get(pId);
                }

                alreadyDiscountNumMaps.Put(pId, num);
            }

            var secondDiscountNum = new Map<string, int>();
            foreach (var productId in alreadyDiscountNumMaps.Keys.ToArray())
            {
                var num = alreadyDiscountNumMaps.Get(productId);
                // Example: 3 units of one key give 3 / 2 = 1 special-price unit and 1 paired unit,
                // with the third unit left alone.
                if (num < 2)
                {
                    alreadyDiscountNumMaps.Remove(productId);
                    continue;
                }

                var secondNum = num / 2;
                alreadyDiscountNumMaps.Put(productId, secondNum);
                secondDiscountNum.Put(productId, secondNum);
            }

            var newItem = false;
            for (var i = 0; i < pros.Count; i++)
            {
                var pro = pros[i];
                var pId = pro.ProId + pro.StyleId;
                if (!alreadyDiscountNumMaps.ContainsKey(pId)) continue;
                if (!string.IsNullOrEmpty(pro.PromotionId)
                    || pro.IsGift
                    || pro.IsDiscounted()
                    || pro.HasReduceOfPromotion()
                    || pro.IsUnDiscount()) continue;
                var num = alreadyDiscountNumMaps.Get(pId);
                var proNum = pro.Num;
                // The special price defaults to the line's own price, which gives a zero gap,
                // unless the condition product entry supplies a price, trimmed to 2 decimals.
                var myPrice = pro.Price;
                if (productMap.ContainsKey(pId))
                {
                    var promotionPro = productMap.Get(pId);
                    if (!string.IsNullOrEmpty(promotionPro.price)) myPrice = DecimalUtils.Trim(promotionPro.price, 2);
                }

                if (num >= proNum)
                {
                    // The gap is clamped at zero: price 30 with special price 20 gives 10, while a
                    // special price of 35 gives 0.
                    pro.SecondSpecialPriceDiffPrice = (pro.Price - myPrice > 0 ? pro.Price - myPrice : 0);
                    pro.PromotionId = GetPromotionId();
                    newItem = true;
                    changed = true;
                }
                else if (num > 0)
                {
                    // On a partial quota the line keeps proNum - num untagged units, and a
                    // num-unit copy carrying the gap and the id goes right after it. i is advanced
                    // to step over the copy.
                    pro.Num = proNum - num;
                    pro.PromotionId = "";
                    var clone = pro.Copy();
                    clone.Num = num;
                    clone.SecondSpecialPriceDiffPrice = (pro.Price - myPrice > 0 ? pro.Price - myPrice : 0);
                    clone.PromotionId = GetPromotionId();
                    i++;
                    pros.Insert(i, clone);
                    changed = true;
                    newItem = true;
                }

                // Spends the quota by the line size and removes a key once nothing is left, so its
                // later lines are skipped.
                num = (int)(num - proNum);
                if (num > 0)
                {
                    alreadyDiscountNumMaps.Put(pId, num);
                }
                else
                {
                    alreadyDiscountNumMaps.Remove(pId);
                }
            }

            // The second pass tags the paired full-price units with the activity id and sets no
            // gap on them. Lines given the special price in the first pass already carry the id
            // and are skipped.
            for (var i = 0; i < pros.Count; i++)
            {
                var pro = pros[i];
                var pId = pro.ProId + pro.StyleId;
                if (!secondDiscountNum.ContainsKey(pId))
                {
                    continue; //第二件没有打折
                }

                if (!string.IsNullOrEmpty(pro.PromotionId)
                    || pro.IsGift
                    || pro.IsDiscounted()
                    || pro.IsUnDiscount())
                {
                    //已经参与其他优惠
                    continue;
                }

                var num = secondDiscountNum.Get(pId);
                if (num <= 0) continue;
                var proNum = (int)pro.Num;
                pro.PromotionId = mPromotion.id;
                if (num >= proNum)
                {
                    changed = true;
                }
                else if (proNum > num)
                {
                    newItem = true;
                    var clone = pro.Copy();
                    clone.Num = num;
                    pro.Num = proNum - num;
                    pro.PromotionId = "";
                    // The copy is inserted at i, so the untagged remainder moves to i + 1. The
                    // key's quota is already spent, so that remainder is skipped next.
                    pros.Insert(i, clone);
                }

                num -= proNum;
                if (num > 0)
                {
                    secondDiscountNum.Put(pId, num);
                }
                else
                {
                    secondDiscountNum.Remove(pId);
                }
            }

            // Merging runs only when a line was split or newly priced; the discount flag follows
            // changed.
            if (newItem)
            {
                OrderManager.Get().MergeAndResortPros(true, true);
            }

            if (changed)
                OrderManager.Get().GetOrder().SetIsDiscount(true);
            return changed;
        }

        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        /// <summary>
        /// Supplier, brand and category scopes all require the line's id as a key of a non-null
        /// condition map. Subset category lists are not consulted here, and an unknown type looks
        /// up an empty id.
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
                    var pId = pro.ProId + pro.StyleId;
                    return GetConditionProMap().ContainsKey(pId);
                default:
                    var id = conditionType switch
                    {
                        "category" => pro.CateId,
                        "supplier" => pro.SupplierId,
                        "brand" => pro.BrandId,
                        _ => ""
                    };

                    var conditionMap = GetConditionMap();
                    return conditionMap != null && conditionMap.ContainsKey(id);
            }
        }
    }
}
