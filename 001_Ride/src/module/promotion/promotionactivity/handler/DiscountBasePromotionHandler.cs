/*
 * Applies a percentage-discount promotion to the current order's lines and estimates one line's
 * discounted price, leaving the actual rate writing and the per-product rate lookup to subclasses
 * through setDiscount and calcDiscountRate. setup walks OrderManager's line list in order and
 * filters lines through isOnSale. For each line it works out a per-product quantity allowance and
 * picks a rate from the promotion, then its matching condition, then calcDiscountRate. It then
 * decides whether an existing discount may be replaced, and splits a line when its quantity
 * exceeds the remaining allowance. cancelPromotion undoes every line tagged with this promotion's
 * id, and TrialDiscount repeats the rate selection without allowances and applies the promotion's
 * price rounding setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.util;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.shop;

namespace Ride.module.promotion.promotionactivity.handler
{
    public abstract class DiscountBasePromotionHandler : PromotionHandler
    {

        /// <summary>
        /// Writes the chosen rate onto one line; setup calls it once per qualifying line after any
        /// split, so the line's Num is already within the allowance.
        /// </summary>
        protected abstract void setDiscount(OrderPro product, float discount_rate);

        /// <summary>
        /// Returns the final rate for a line, given the rate already taken from the promotion or
        /// its condition; both setup and TrialDiscount discard a result of 1 or more, or below 0.
        /// </summary>
        protected abstract float calcDiscountRate(Map<string, PromotionPro> map_result_pro, float discount, OrderPro pro);

        protected DiscountBasePromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        /// <summary>
        /// Clears the discount and promotion id from each line whose PromotionId matches this
        /// promotion and reports whether any line was touched; lines with an empty PromotionId are
        /// never matched.
        /// </summary>
        public override bool cancelPromotion()
        {
            bool isDiscounted = false;
            List<OrderPro> pros = OrderManager.Get().GetPros();
            foreach (OrderPro pro in pros.Where(pro => !string.IsNullOrEmpty(pro.PromotionId) && pro.PromotionId.Equals(mPromotion.id)))
            {
                pro.CancelDiscount();
                isDiscounted = true;
                pro.PromotionId = "";
            }
            return isDiscounted;
        }

        public override bool setup()
        {
            if (mPromotion == null) return false;
            bool isDiscounted = false;
            Map<string, PromotionPro> map_result_pro = GetResultProMap();
            List<OrderPro> pros = OrderManager.Get().GetPros();
            // Remaining per-activity quantities come from the order's member; when there is no
            // order or member the list is null, so in the days mode every limit stays 0.
            var limitSurplusList = OrderManager.Get().GetOrder()?.member?.activity_product_left_num;
            bool isLimitedQuantitySystemIsDays = mPromotion.LimitedQuantitySystemIsDays();
            string type = GetConditionType();
            var is_all_condition_type = type.Equals("all");
            var is_category_condition_type = type.Equals("category");
            var is_supplier_condition_type = type.Equals("supplier");
            var is_product_condition_type = type.Equals("product");
            var isBrandConditionType = type.Equals("brand");
            Map<string, PromotionCondition> map_condition = GetConditionMap();
            bool promotionPriceScale = ShopConfigUtils.Get().PromotionPricePriority();
            bool sharedVipDiscount = mPromotion.SharedVipDiscount();
            // Remaining quantity per product key (ProId + StyleId), shared by every line of the
            // same product so that split or repeated lines draw from one allowance.
            Map<string, decimal> productLimitNumMap = new Map<string, decimal>();
            int promotionPriority = mPromotion.priority;
            // Index-based loop because a split inserts a new line into pros while iterating.
            for (int i = 0; i < pros.Count; i++)
            {
                OrderPro pro = pros[i];
                if (!isOnSale(pro))
                {
                    //过滤
                    continue;
                }
                if (pro.IsGift || pro.HasReduceOfPromotion())
                {
                    continue;
                }

                // With the special scale setting on and template "21", a "散称" line's earlier plan
                // number and price difference are cleared before it is evaluated.
                if (ShopConfigUtils.Get().GetSpecialPromotionscale() &&　mPromotion.template_id.Equals("21") && pro.Type.Equals("散称") && pro.PromotionPlanNo.NotEmpty() && pro.PromotionDiffPrice > 0)
                {
                    pro.PromotionPlanNo = "";
                    pro.PromotionDiffPrice = 0;
                }

                string pro_key = pro.ProId + pro.StyleId;
                string condition_key = "";
                if (is_category_condition_type)
                {
                    condition_key = pro.CateId;
                }
                else if (is_supplier_condition_type)
                {
                    condition_key = pro.SupplierId;
                }
                else if (isBrandConditionType)
                {
                    condition_key = pro?.BrandId;
                }
                if (isLimitedQuantitySystemIsDays)
                {
                    // The limit is looked up only on a product's first line; later lines reuse
                    // whatever is left in productLimitNumMap.
                    if (!productLimitNumMap.ContainsKey(pro_key))
                    {
                        float limit = 0;
                        var barcode = pro.Barcode;
                        // For "散称" lines the barcode is cut to five characters after the first
                        // two: a 7-character code loses its first two, and a longer one keeps
                        // Substring(2, 5), so a 13-character code yields characters 3 to 7.
                        if (pro.Type.Equals("散称"))
                        {
                            if (barcode.Length.Equals(7))
                                barcode = barcode.Substring(2, barcode.Length - 2);
                            if (barcode.Length > 7)
                                barcode = barcode.Substring(2, 5);
                        }
                        // When several entries match the activity and barcode the last one wins;
                        // with none the limit stays 0 and the product is skipped below.
                        foreach (var limitSurplus in (limitSurplusList ?? new List<LimitSurplus>()).Where(limitSurplus=> limitSurplus.activity_id.Equals(mPromotion.id) && limitSurplus.bar_code.Equals(barcode)))
                        {
                            limit = limitSurplus.left_num;
                        }
                        productLimitNumMap.Put(pro_key,DecimalUtils.Trim2decimal(limit));
                    }
                }
                else
                {
                    if (!productLimitNumMap.ContainsKey(pro_key))
                    {
                        float limit = 0;
                        if (is_all_condition_type)
                        {
                            limit = mPromotion.per_order_limit;
                        }
                        else if (is_category_condition_type | is_supplier_condition_type|isBrandConditionType)
                        {
                            if (map_condition.ContainsKey(condition_key))
                            {
                                var condition = map_condition.Get(condition_key);
                                limit = condition.per_order_limit;
                            }
                        }
                        else if (is_product_condition_type)
                        {
                            if (map_result_pro.ContainsKey(pro_key))
                            {
                                var promotionPro = map_result_pro.Get(pro_key);
                                limit = promotionPro.per_order_limit;
                            }
                        }
                        // A zero limit means no per-order cap and becomes 1000000, which also
                        // exceeds the 10000 threshold that selects the wider white list.
                        if (limit == 0)
                            limit = 1000000;
                        productLimitNumMap.Put(pro_key,DecimalUtils.Trim2decimal(limit));
                    }
                }
                decimal supportTrialNum = productLimitNumMap.Get(pro_key);
                // A product whose allowance is used up, or was never granted, gets no discount on
                // this or later lines.
                if (supportTrialNum <= 0)
                    continue;
                // Rate precedence: the promotion-wide rate, then the matching condition's rate,
                // then calcDiscountRate.
                float discount_rate = DecimalUtils.Trim(mPromotion.discount_rate);
                if (map_condition.Count != 0)
                {
                    if (!string.IsNullOrEmpty(condition_key))
                    {
                        if (map_condition.ContainsKey(condition_key))
                        {
                            var condition = map_condition.Get(condition_key);
                            var rate = DecimalUtils.Trim(condition.discount_rate);
                            discount_rate = DecimalUtils.Trim(rate);
                        }
                    }
                }
                
                discount_rate = calcDiscountRate(map_result_pro, discount_rate, pro);
                // A rate of 1 leaves the price unchanged and a negative rate is invalid, so both
                // skip the line; a rate of 0 is still applied.
                if (discount_rate >= 1 || discount_rate < 0)
                    continue;

                bool discounted = pro.IsDiscounted();
                string discountFrom = pro.DiscountFrom;
                // The following checks decide whether this promotion may replace a discount the
                // line already carries.
                if (discounted)
                {
                    switch (discountFrom)
                    {
                        // A line already discounted by "特价促销" is left alone by template "21", and
                        // one from "打折促销" by template "1".
                        case "特价促销":
                            if (mPromotion.template_id.Equals("21"))
                            {
                                continue;
                            }

                            break;
                        case "打折促销":
                            if (mPromotion.template_id.Equals("1"))
                            {
                                continue;
                            }

                            break;
                    }
                    // With the special-price-not-discounted setting on, only a "会员折扣" discount can
                    // be replaced.
                    if (ShopConfigUtils.Get().GetSpecialPriceNotDiscountPrice()
                        && !discountFrom.Equals("会员折扣"))
                        continue;

                    // At priority 0 a member rate lower than this promotion's rate is kept, e.g.
                    // member 0.8 against promotion 0.9 skips the line.
                    if (promotionPriority == 0 && discountFrom.Equals("会员折扣") && pro.GetDiscountRate() < discount_rate)
                        continue;
                    //特价促销 或者 打折促销商品 不能打折
                    if (discountFrom.Equals("会员折扣"))
                        pro.SetDiscountRate(1);
                    // Otherwise the line keeps an existing rate that compares lower than this one,
                    // or one from "单品打折" or "散称编码折扣", except a "特价促销" discount carrying a
                    // PromotionPlanNo, which may still be replaced.
                    if ((pro.GetDiscountRate().Lt(discount_rate) || discountFrom.Equals("单品打折") || discountFrom.Equals("散称编码折扣") )
                        && (!discountFrom.Equals("特价促销") || !pro.PromotionPlanNo.NotEmpty()))
                        continue;
                    // With the price-priority setting on, only listed sources may be replaced; an
                    // allowance above 10000, such as the 1000000 default, selects
                    // WHITE_LIST_NO_LIMIT, which also admits "第二件打折" and "满件折扣".
                    bool specialDiscountProtection = supportTrialNum > 10000;
                    if(promotionPriceScale){
                        string[] whiteList = specialDiscountProtection ? WHITE_LIST_NO_LIMIT : WHITE_LIST;
                        if(!discountFrom.EqualsAnyOne(whiteList))
                            continue;
                    }
                }
                // Without price priority, a line already holding any promotion id is not taken
                // over.
                if (!promotionPriceScale && pro.PromotionId.NotEmpty())
                    continue;

                if (promotionPriority == 0 && (pro.IsDiscounted() && discountFrom.Equals("会员折扣") && pro.GetDiscountRate() < discount_rate))
                    continue;

                float num = pro.Num;
                // When the allowance covers the whole quantity the line is discounted as it is.
                if (supportTrialNum >= num.ToDecimal())
                {
                    setDiscount(pro, discount_rate);
                }
                else 
                {
                    // Otherwise the line is cut to the allowance and a copy holding the rest, with
                    // no promotion id, is inserted right after it; i is advanced so the copy is
                    // not visited. Example: allowance 2 and Num 5 give a discounted line of 2 and
                    // an undiscounted copy of 3.
                    float tmpNum = DecimalUtils.Trim(supportTrialNum);
                    float tmpOriginalNum = DecimalUtils.Trim(num.ToDecimal() - supportTrialNum);
                    var proCopy = pro.Copy();
                    pro.Num = tmpNum;
                    proCopy.Num = tmpOriginalNum;
                    proCopy.PromotionId = "";
                    setDiscount(pro, discount_rate);
                    int index = ++i;
                    pros.Insert(index, proCopy);
                }
                // Stores allowance minus the original quantity to four decimals: in the example
                // above 2 - 5 = -3, so later lines of the product are skipped, while allowance 10
                // and Num 4 leave 6.
                productLimitNumMap.Put(pro_key, DecimalUtils.Trim2decimal(supportTrialNum.ToFloat() - num, 4));

                isDiscounted = true;
            }
            return isDiscounted;
        }

        /// <summary>
        /// A line qualifies when its price was not changed by hand, it is not excluded, it has a
        /// ProId, and it matches the condition type: every line for "all", a listed product key for
        /// "product", or a condition entry keyed by category, supplier or brand id.
        /// </summary>
        private bool isOnSale(OrderPro pro)
        {
            if (pro.IsHandChangePrice)
                return false;

            if (IsExcept(pro))//是否使用排除商品
                return false;
            if (pro.ProId.IsEmpty())
                return false;

            string type = GetConditionType();
            switch (type)
            { //促销条件类型 category 分类促销 product 商品促销
                case "all":
                    return true;
                case "product":
                    string productKey = pro.ProId + pro.StyleId;
                    return GetResultProMap().ContainsKey(productKey);
            }
            string conditionKey = type == "category" ? pro.CateId : (type == "supplier" ? pro.SupplierId : (type== "brand" ? pro?.BrandId : ""));
            var map = GetConditionMap();
            return map != null && map.ContainsKey(conditionKey);
        }


        /// <summary>
        /// Estimates one line's unit price under this promotion without changing the order, and
        /// without the allowances or existing-discount checks that setup applies.
        /// </summary>
        public override double TrialDiscount(OrderPro pro)
        {
            // Gifts, lines reduced by a promotion and lines marked as not discountable keep their
            // price.
            if (!(!pro.IsGift && !pro.HasReduceOfPromotion()) || pro.IsUnDiscount())
                return pro.Price;
            string type = GetConditionType();
            bool is_all_condition_type = type.Equals("all");
            bool is_category_condition_type = type.Equals("category");
            bool is_supplier_condition_type = type.Equals("supplier");
            bool is_product_condition_type = type.Equals("product");
            Map<string, PromotionCondition> map_condition = GetConditionMap();
            Map<string, PromotionPro> map_result_pro = GetResultProMap();

            bool sharedVipDiscount = mPromotion.SharedVipDiscount();
            Map<string, decimal> productLimitNumMap = new Map<string, decimal>();
            int promotionPriority = mPromotion.priority;
            string condition_key = "";
            if (is_category_condition_type)
            {
                condition_key = pro.CateId;
            }
            else if (is_supplier_condition_type)
            {
                condition_key = pro.SupplierId;
            }
            else if (type.Equals("brand"))
            {
                condition_key = pro?.BrandId;
            }

            float discount_rate = DecimalUtils.Trim(mPromotion.discount_rate);
            if (map_condition.Count != 0)
            {
                if (!string.IsNullOrEmpty(condition_key))
                {
                    if (map_condition.ContainsKey(condition_key))
                    {
                        var condition = map_condition.Get(condition_key);
                        var rate = DecimalUtils.Trim(condition.discount_rate);
                        discount_rate = DecimalUtils.Trim(rate);
                    }
                }
            }
            
            discount_rate = calcDiscountRate(map_result_pro, discount_rate, pro);
            // When active_price_set is set, the discounted amount is rounded up and the rate
            // re-derived from it.
            string active_price_set = mPromotion.active_price_set;
            if (!string.IsNullOrEmpty(active_price_set))
            {
                //金额
                float newBeforeRound = DecimalUtils.Trim(pro.Price * discount_rate, 2);
                float afterRound = newBeforeRound;
                switch (active_price_set)
                {
                    // Any fraction is rounded up to a whole amount: price 10 at 0.85 gives 8.5,
                    // which becomes 9.
                    case "去掉角和分":
                        if (newBeforeRound.ToDecimal(2) % 1f.ToDecimal(2) > 0)
                        {
                            afterRound = (float)Math.Ceiling(newBeforeRound);
                        }
                        break;

                    // A value that is not a multiple of 0.1 is replaced by Down(1) of it plus 0.1.
                    case "去掉分":
                        if (newBeforeRound.ToDecimal(2) % 0.1f.ToDecimal(2) > 0)
                        {
                            afterRound = newBeforeRound.Down(1) + 0.1f;
                        }
                        break;
                }
                //算出折扣率 两位效验
                if (afterRound.Diff(newBeforeRound, 2) > 0)//是否相等
                {
                    discount_rate = DecimalUtils.Trim(afterRound / pro.Price, 4);
                }
            }
            if (discount_rate >= 1 || discount_rate < 0)
                return pro.Price;
            return pro.Price * discount_rate;
        }

        /// <summary>
        /// Discount sources setup may replace when price priority is on and the allowance is at
        /// most 10000.
        /// </summary>
        private static string[] WHITE_LIST = new[] {"特价促销", "打折促销", "整单打折", "会员折扣"};
        private static string[] WHITE_LIST_NO_LIMIT = new[] {"特价促销", "打折促销", "整单打折", "第二件打折", "满件折扣", "会员折扣"};
    }
}
