/*
 * Applies a second-item discount. For each product key (ProId plus StyleId) among eligible lines,
 * half of the total quantity, rounded down, is discounted, and an equal number of full-price units
 * is tagged as their pair. setup counts quantities and computes the quotas, then makes two passes
 * over the order's product list, splitting a line with Copy when a quota covers only part of it.
 * Both passes edit that shared list in place, and the result is handed to OrderManager to merge
 * and resort. cancelPromotion removes the discount and tag from every line carrying this
 * activity's id.
 */
using System;
using System.Linq;
using Ride.module.order;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.promotion.promotionactivity.handler
{
    public class SecondDiscountPromotionHandler : PromotionHandler
    {
        public SecondDiscountPromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        /// <summary>
        /// Lines tagged by either setup pass, whether discounted or only paired, are reset the same
        /// way.
        /// </summary>
        public override bool cancelPromotion()
        {
            var changed = false;
            var pros = OrderManager.Get().GetPros();
            foreach (var pro in pros)
            {
                if (string.IsNullOrEmpty(pro.PromotionId) || !pro.PromotionId.Equals(GetPromotionId())) continue;
                pro.CancelDiscount();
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
            // The stored rate is scaled by 10. A per-product discount replaces it for that line
            // only, because the variable is reset for each line.
            var discount = mPromotion.discount_rate * 10;
            // Holds the eligible quantity per key, summed over all lines, so two lines of 2 and 3
            // units of one key count as 5.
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

                // The quantity is truncated to int before summing.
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
                // Keys with fewer than 2 units get no discount and drop out of both maps. Example:
                // 5 units give 5 / 2 = 2 discounted units and 2 paired units, and the fifth unit
                // stays untouched.
                if (num < 2)
                {
                    alreadyDiscountNumMaps.Remove(productId);
                    continue;
                }

                var secondNum = num / 2;
                alreadyDiscountNumMaps.Put(productId, secondNum);
                secondDiscountNum.Put(productId, secondNum);
            }

            // The first pass spends each key's quota on discounted units, walking the lines in
            // list order.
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
                discount = mPromotion.discount_rate * 10;
                if (productMap.ContainsKey(pId))
                {
                    var promotionPro = productMap.Get(pId);
                    if (!string.IsNullOrEmpty(promotionPro.discount))
                    {
                        discount = DecimalUtils.Trim(promotionPro.discount, 4) * 10;
                    }
                }

                // Example: a stored rate of 0.8 becomes 8 above, falls in this range, and is
                // turned back into 0.8 before SetDiscount.
                if (discount.Between(1, 10))
                {
                    //第二件打折优惠，折扣是10折制
                    discount = DecimalUtils.Trim(discount / 10, 5);
                }

                // A line no larger than the remaining quota is discounted whole.
                if (num >= proNum)
                {
                    SetDiscount(pro, discount, "第二件打折");
                    newItem = true;
                    changed = true;
                }
                else if (num > 0)
                {
                    // Otherwise the line keeps proNum - num untagged units, and a copy holding num
                    // units is discounted and inserted right after it. i is advanced so the loop
                    // does not visit the copy. Example: a quota of 2 on a line of 5 leaves 3 units
                    // and inserts a discounted line of 2.
                    pro.Num = proNum - num;
                    pro.PromotionId = "";
                    var clone = pro.Copy();
                    clone.Num = num;
                    SetDiscount(clone, discount, "第二件打折");
                    i++;
                    pros.Insert(i, clone);
                    changed = true;
                    newItem = true;
                }

                // Subtracts the line size from the quota; a key whose quota is spent is removed,
                // so its later lines are skipped.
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

            // The second pass tags the paired full-price units with the activity id without
            // changing their price. Lines discounted in the first pass are skipped here because
            // they already carry the id.
            for (var i = 0; i < pros.Count; i++)
            {
                var pro = pros[i];
                var pId = pro.ProId + pro.StyleId;
                if (!secondDiscountNum.ContainsKey(pId)) continue; //第二件没有打折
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
                    // The num-unit copy is inserted at i, pushing the untagged remainder to i + 1.
                    // The quota is spent at that point, so the remainder is skipped when the loop
                    // reaches it.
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

            // Merging runs only when a line was split or newly discounted. The order's discount
            // flag is set whenever anything changed.
            if (newItem)
            {
                OrderManager.Get().MergeAndResortPros(true, true);
            }

            if (changed) OrderManager.Get().GetOrder().SetIsDiscount(true);
            return changed;
        }

        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        /// <summary>
        /// Product scope uses the condition product map. Category scope accepts the id either
        /// inside any condition's subset_cat_ids or as a key of the condition map.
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
                    if (!conditionType.Equals("category")) return conditionMap != null && conditionMap.ContainsKey(id);
                    return conditionMap.Values.Select(condition => condition.subset_cat_ids)
                               .Any(subsetCatIds => subsetCatIds != null && subsetCatIds.Contains(id))
                           || conditionMap.ContainsKey(id);
            }
        }
    }
}
