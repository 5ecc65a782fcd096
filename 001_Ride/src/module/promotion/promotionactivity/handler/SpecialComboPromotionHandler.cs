/*
 * Applies a special combo price: a line from the activity's product list gets the combo price only
 * when every team of listed products is satisfied by the order's quantities. Two maps are built
 * lazily from mPromotion.product_list and cached on the handler, one grouping entries by team and
 * one keyed by product id plus SKU number; once either has entries it is not rebuilt. setup
 * records Price minus special_price in PromotionSpecialComboDiffPrice, flags the line, then asks
 * the order to recount discounts. cancelPromotion restores the original price and clears the flag,
 * the tag and the tip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.order;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.promotion.promotionactivity.handler
{
    public class SpecialComboPromotionHandler : PromotionHandler
    {
        /// <summary>
        /// Maps each team to its promotion products; filled by SetSpecialComboPro.
        /// </summary>
        private Map<string, List<PromotionPro>> mListProMap;
        /// <summary>
        /// Maps ProId plus SKU number to a promotion product; filled by getProMap, where a later
        /// duplicate key replaces an earlier one.
        /// </summary>
        private Map<string, PromotionPro> mProMap;

        public SpecialComboPromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        public override bool cancelPromotion()
        {
            var changed = false;
            var pros = OrderManager.Get().GetPros();
            foreach (var pro in pros
                         .Where(pro => !string.IsNullOrEmpty(pro.PromotionId) && pro.PromotionId.Equals(GetPromotionId())))
            {
                changed = true;
                pro.PromotionSpecialComboDiffPrice = 0f;
                pro.PromotionId = "";
                pro.Price = pro.OriginalPrice;
                pro.UseSpecialCombo(false);
                pro.RemoveAttachValue("tip");
            }

            // Merging runs only when at least one line was reset.
            if (changed) OrderManager.Get().MergeAndResortPros(true, true);
            return changed;
        }

        public override bool setup()
        {
            var maActivity = mPromotion;
            if (maActivity == null)
            {
                return false;
            }

            var changed = false;
            //价格计算
            SetSpecialComboPro();
            // An activity without a product list leaves the team map empty, so setup returns
            // false.
            if (mListProMap == null || mListProMap.Count == 0)
            {
                return false;
            }

            var orderPros = OrderManager.Get().GetPros();
            foreach (var pro in orderPros)
            {
                if (!isOnSale(pro))
                {
                    continue;
                }

                // True when every team has at least one product whose quantity, summed over all
                // order lines with that ProId regardless of style, reaches need_num. Example: team
                // A needs 2 of x, and team B needs 1 of y or 1 of z; an order with 2 x and 1 z
                // meets it, an order with 1 x does not. The result does not depend on the current
                // line.
                var meetNumber = mListProMap.Keys.Select(team => mListProMap.Get(team)).Select(promotionPros =>
                        promotionPros.Select(promotionPro => new
                            {
                                promotionPro,
                                num = orderPros.Select(pro => new
                                        {
                                            pro,
                                            proId = pro.ProId,
                                        })
                                        .Where(a => a.proId.Equals(promotionPro.proid))
                                        .Sum(a => a.pro.Num)
                            })
                            .Where(a => a.num >= a.promotionPro.need_num)
                            .Select(a => a.promotionPro).Any())
                    .All(isMeetNum => isMeetNum);
                if (!meetNumber)
                {
                    // A line that qualifies on its own but whose combo is incomplete is put back
                    // to its original price and untagged.
                    pro.PromotionSpecialComboDiffPrice = 0f;
                    pro.PromotionId = "";
                    pro.Price = pro.OriginalPrice;
                    pro.UseSpecialCombo(false);
                    pro.RemoveAttachValue("tip");
                    continue;
                }

                var pId = pro.ProId + pro.StyleId;
                // isOnSale already required this key in the product map, so the lookup finds an
                // entry.
                var promotionPro_ = mProMap.Get(pId);
                // Lines already using the combo are skipped and are not counted as changed.
                if (pro.UseSpecialCombo())
                {
                    continue;
                }

                // The gap is not clamped, so a special price above the line price gives a negative
                // value.
                pro.PromotionSpecialComboDiffPrice = pro.Price - promotionPro_.special_price;
                pro.PromotionId = GetPromotionId();
                pro.UseSpecialCombo(true);
                changed = true;
            }

            // The recount runs even when nothing changed.
            OrderManager.Get().GetOrder().recountDiscountPrice();
            if (changed) OrderManager.Get().GetOrder().SetIsDiscount(true);
            return changed;
        }

        /// <summary>
        /// A line must appear in the product map under ProId plus StyleId; getProMap builds that
        /// map on first use.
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

            var productId = pro.ProId + pro.StyleId;
            if (!getProMap().ContainsKey(productId))
            {
                return false;
            }

            //优惠活动 | 已经参加的结算优惠活动的 | 已经参与会员折扣的 | 已经参与单品优惠的 | 赠品
            return TextUtils.isEmpty(pro.PromotionId) &&
                   (!pro.IsDiscounted() || pro.DiscountFrom.Equals("会员折扣")) &&
                   !pro.HasReduceOfPromotion() &&
                   !pro.IsGift;
        }

        public Map<string, PromotionPro> getProMap()
        {
            // Returns the cached map when it has entries; an empty map is rebuilt on the next
            // call.
            if (mProMap is { Count: > 0 }) return mProMap;
            mProMap ??= new Map<string, PromotionPro>();
            var products = mPromotion.product_list;
            if (products == null) return mProMap;
            foreach (var promotionPro in products)
            {
                mProMap.Put(promotionPro.proid + promotionPro.getSkuNo(), promotionPro, KeyAlreadyExistAction.REPLACE);
            }

            return mProMap;
        }


        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        /// <summary>
        /// Returns early once the map has entries. Each product is appended to its team's list in
        /// product-list order, and a team's list is created on its first product.
        /// </summary>
        public void SetSpecialComboPro()
        {
            if (mListProMap is {Count: > 0})
                return;
            mListProMap ??= new Map<string, List<PromotionPro>>();
            var products = mPromotion.product_list;
            if (products == null || products.Count == 0)
                return;
            foreach (var promotionPro in products)
            {
                if (!mListProMap.ContainsKey(promotionPro.team))
                {
                    mListProMap.Put(promotionPro.team, new List<PromotionPro>(), KeyAlreadyExistAction.REPLACE);
                    mListProMap.Get(promotionPro.team).Add(promotionPro);
                }
                else
                {
                    mListProMap.Get(promotionPro.team).Add(promotionPro);
                }
            }
        }
    }
}
