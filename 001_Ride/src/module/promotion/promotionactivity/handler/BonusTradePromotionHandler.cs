/*
 * Applies a points-for-discount deal to the order: each eligible line gets a lower locked price,
 * and the member pays the difference in bonus points. setup walks the order's lines and keys each
 * one by product-style, category condition, supplier or brand, depending on the condition type. It
 * keeps a quantity allowance per key in orderCountTemp, so one per-order limit covers every line
 * that shares the key. Each eligible line is priced from the whole-order rate, a condition rate or
 * a per-product price, then optionally rounded, and is committed through setBonus only if the
 * member's points cover it. A line larger than the remaining allowance is split, and
 * cancelPromotion clears what setBonus wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.promotion.model;
using Ride.util;

namespace Ride.module.promotion.promotionactivity.handler
{
    /// <summary>
    /// 奖励链接
    /// </summary>
    public class BonusTradePromotionHandler : PromotionHandler
    {
        public BonusTradePromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }

        /// <summary>
        /// Finds lines whose PromotionId equals mPromotion.id and resets the bonus flag, the trade
        /// fields, the promotion id and the tip; returns true only if at least one line was reset.
        /// </summary>
        public override bool cancelPromotion()
        {
            bool isSuccess = false;
            var pros = OrderManager.Get().GetPros();
            foreach (var pro in from pro in pros where pro.PromotionId.NotEmpty() && pro.PromotionId.Equals(mPromotion.id) select pro)
            {
                pro.trade_bonus = 0;
                pro.trade_price = 0;
                pro.SetUseBonus(false);
                pro.PromotionId = "";
                pro.RemoveAttachValue("tip");
                isSuccess = true;
            }

            return isSuccess;
        }
        /// <summary>
        /// 根据不同的促销类型获取不同的适用产品
        /// </summary>
        /// <returns></returns>
        public override bool setup()
        {
            if (mPromotion == null) return false;
            bool isSuccess = false;
            List<OrderPro> pros = OrderManager.Get().GetPros();
            // Member is null when there is no order or no member; every candidate line is then
            // skipped further down, because the points check needs a member.
            Member member = OrderManager.Get().GetOrder()?.member;
            var promoPros = GetResultProMap();
            String cType = GetConditionType();
            bool cAll = cType.Equals("all"); // 整单
            bool cCat = cType.Equals("category"); // 分类
            bool cSupplier = cType.Equals("supplier"); // 厂家
            bool cProduct = cType.Equals("product"); // 单品
            bool cBrand = cType.Equals("brand");//品牌

            var conditionMap = GetConditionMap();//条件结果映射表
            // Remaining promotional quantity per check_id, filled on first use and lowered after
            // each committed line.
            var orderCountTemp = new Map<string, decimal>();// 以供循环使用
            string priceSetPoint = mPromotion.active_price_set;// 设置价格小数
            float perYuanNeedBonus = mPromotion.per_yuan_need_bonus;// 消耗奖励值
            // The whole-order rate is the fraction taken off, trimmed to 4 decimals; the price
            // factor used below is 1 minus it.
            float discountRate = DecimalUtils.Trim(mPromotion.discount_rate, 4);
            for (int i = 0; i < pros.Count; i++)
            {
                var pro = pros[i];
                if (!isOnSale(pro)) continue;
                // Lines already in a promotion, gifts, discounted lines, lines reduced by another
                // promotion and undiscountable lines are left alone, so promotions don't stack.
                if (TextUtils.isEmpty(pro.PromotionId) && !pro.IsGift && !pro.IsDiscounted() && !pro.HasReduceOfPromotion() && !pro.IsUnDiscount())
                {
                    // For the whole-order and product types the key stays product plus style, so
                    // an all-order per_order_limit applies to each product-style key separately.
                    var proKey = pro.ProId + pro.StyleId;
                    var check_id = proKey;
                    if (cCat)
                    {
                        check_id = pro.CateId;
                        // There is no break, so if several conditions list the category as a
                        // subset, the last one's id wins.
                        foreach (var condition in from condition in conditionMap.Values
                                                  let subsetCatIds = condition.subset_cat_ids
                                                  where subsetCatIds != null && subsetCatIds.Contains(check_id)
                                                  select condition)
                        {
                            check_id = condition.id;
                        }
                    }
                    else if (cSupplier)
                        check_id = pro.SupplierId;
                    else if (cBrand)
                        check_id = pro?.BrandId;

                    //以上分类是为了按什么分类
                    //如果check_id不在限量表中，则初始化判断条件所有id结果计数表
                    if (!orderCountTemp.ContainsKey(check_id))
                    {
                        float orderMaxValue = 0f;
                        if (cAll)
                        {
                            if (mPromotion.per_order_limit != 0)
                            {
                                orderMaxValue = mPromotion.per_order_limit;
                            }
                        }
                        else if (cCat || cSupplier || cBrand)
                        {
                            if (conditionMap.ContainsKey(check_id))
                            {
                                PromotionCondition condition = conditionMap.Get(check_id);
                                if (condition.per_order_limit != 0)
                                {
                                    orderMaxValue = condition.per_order_limit;
                                }
                            }
                        }
                        else if (cProduct)
                        {
                            if (promoPros.ContainsKey(proKey))
                            {
                                PromotionPro promoPro = promoPros.Get(proKey);
                                if (promoPro.per_order_limit != 0)
                                {
                                    orderMaxValue = promoPro.per_order_limit;
                                }
                            }
                        }

                        // Zero means no limit and is replaced by 1000000 units.
                        if (orderMaxValue == 0)
                            orderMaxValue = 1000000;
                        orderCountTemp.Put(check_id, DecimalUtils.Trim2decimal(orderMaxValue, 5), KeyAlreadyExistAction.REPLACE);
                    }
                    // 当orderValue 大于0时，说明该产品有活动，做活动判断
                    decimal orderValue = orderCountTemp.Get(check_id);
                    // Earlier lines with the same key have used up the allowance.
                    if (orderValue <= 0) continue;
                    float proPrice = pro.Price;
                    float finalPrice = 0;
                    BonusTrade bonusTrade = new BonusTrade();
                    // 按整单打折
                    if (cAll)
                    {
                        // 转换为肯定比例
                        float discount_rate = DecimalUtils.Trim(1f - discountRate, 4);
                        // Example: price 20 and discount_rate 0.15 give factor 0.85, so finalPrice
                        // is 17.00 and reduce_price is 3.00; at 10 points per yuan, trade_bonus is
                        // 30.
                        finalPrice = DecimalExtensions.ToFloat(DecimalUtils.mul(proPrice, discount_rate, 2), 2);
                        bonusTrade.reduce_price = DecimalUtils.Trim(proPrice - finalPrice, 2);
                        bonusTrade.trade_bonus = DecimalUtils.Trim(perYuanNeedBonus * bonusTrade.reduce_price, 2);
                    }
                    else
                    {
                        if (conditionMap.Count != 0)
                        {

                            bool isSpecialCategory = false;// 设为false，为了跳过上一个if判断

                            // A second subset lookup, this time stopping at the first match, maps
                            // the key to a parent condition before the condition's own rate is
                            // read.
                            if (!check_id.IsEmpty())
                            {
                                //开启有子分类条件
                                //小类查大类
                                foreach (var condition in from c in conditionMap.Values
                                                          let subset_cat_ids = c.subset_cat_ids
                                                          where subset_cat_ids != null && subset_cat_ids.Contains(check_id)
                                                          select c
                                                          )
                                {
                                    isSpecialCategory = true;                  // 设为true，为了跳过上一个if判断
                                    check_id = condition.id;               // 拿到对应父类分类id,用来判断当前产品是否在活动指定分类里
                                    break;
                                }


                                if (isSpecialCategory || conditionMap.ContainsKey(check_id))
                                {
                                    PromotionCondition condition = conditionMap.Get(check_id);
                                    float discount_rate = DecimalUtils.Trim(condition.discount_rate, 4);
                                    float discount_rate_re = DecimalUtils.Trim(1f - discount_rate, 4);
                                    finalPrice = DecimalExtensions.ToFloat(DecimalUtils.mul(proPrice, discount_rate_re, 2), 2);
                                    bonusTrade.reduce_price = DecimalUtils.Trim(proPrice - finalPrice, 2);
                                    bonusTrade.trade_bonus = DecimalUtils.Trim(perYuanNeedBonus * bonusTrade.reduce_price, 2);
                                }
                            }
                        }
                        else
                        {
                            // Per-product mode takes the locked price straight from the promotion
                            // product, and its bonus is a fixed per-unit amount that is not
                            // derived from the reduction.
                            if (promoPros.ContainsKey(proKey))
                            {
                                PromotionPro promoPro = promoPros.Get(proKey);
                                finalPrice = DecimalUtils.Trim(promoPro.price, 2);
                                bonusTrade.reduce_price = DecimalUtils.Trim(proPrice - finalPrice, 2);
                                bonusTrade.trade_bonus = DecimalUtils.Trim(promoPro.bonus, 2);
                            }
                        }
                    }

                    // Rounding only moves the price up, to a whole unit or a tenth, which shrinks
                    // the reduction; reduce_price and trade_bonus are therefore recomputed below.
                    float promoPrice = finalPrice;
                    //这几行代码不允许变动原来的2位小数，只是保留到哪一位小数为精确计算而已。
                    if (!TextUtils.isEmpty(priceSetPoint))
                    {
                        switch (priceSetPoint)
                        {
                            case "去掉角和分":
                                if (DecimalExtensions.ToDecimal(finalPrice, 2) % DecimalExtensions.ToDecimal(1f, 2) > 0)
                                {
                                    // Example: 16.30 has a fractional part, so promoPrice becomes
                                    // 17.
                                    promoPrice = (float)Math.Ceiling(finalPrice);
                                }
                                break;
                            case "去掉分":
                                if (DecimalExtensions.ToDecimal(finalPrice, 2) % DecimalExtensions.ToDecimal(0.1f, 2) > 0)
                                    promoPrice = DecimalUtils.Down(finalPrice, 1) + 0.1f;
                                break;
                        }
                    }

                    // 设置商品锁定价格
                    bonusTrade.reduce_price = DecimalUtils.Trim(proPrice - promoPrice, 2);
                    // The per-product bonus from promoPro.bonus is kept; the other modes recompute
                    // points from the rounded reduction.
                    if (cAll || conditionMap.Count != 0)
                        bonusTrade.trade_bonus = DecimalUtils.Trim(perYuanNeedBonus * bonusTrade.reduce_price, 2);

                    // 价格区间为空时，不去做遍历处理
                    if (promoPrice >= proPrice || promoPrice < 0)
                        continue;

                    decimal proNum = DecimalExtensions.ToDecimal(pro.Num, 5);
                    // The allowance covers the whole line, so the points check uses the full
                    // quantity times the per-unit trade_bonus.
                    if (orderValue >= proNum)
                    {
                        // Without a member there are no points to spend, so the line is skipped.
                        if (member == null || IsMoreThanMemberBouns(DecimalExtensions.ToDecimal(member.bonus, 5), proNum * DecimalExtensions.ToDecimal(DecimalUtils.Trim(bonusTrade.trade_bonus, 2), 5)))
                            continue;
                        setBonus(pro, bonusTrade);
                    }
                    else
                    {
                        // Only part of the line fits, so points are checked for the allowed
                        // quantity and the line is then split. Example: allowance 2 and Num 5
                        // leave 2 units on the promoted line and 3 on a copy.
                        if (member == null || IsMoreThanMemberBouns(DecimalExtensions.ToDecimal(member.bonus, 5), orderValue * DecimalExtensions.ToDecimal(DecimalUtils.Trim(bonusTrade.trade_bonus, 2), 5)))
                            continue;
                        var pro_data1 = DecimalUtils.Trim(orderValue, 5); // 参与活动数量
                        var pro_data2 = DecimalUtils.Trim(proNum - orderValue, 5);// 剩余数量
                        // The copy is taken before setBonus runs, so it carries none of the bonus
                        // fields.
                        OrderPro opro = pro.Copy();// 原来产品也要加到订单里面
                        pro.Num = pro_data1; // 参与活动数量
                        opro.Num = pro_data2; // 计算后剩余数量
                        opro.PromotionId = "";
                        // As in the branch above, the member's points balance was checked for
                        // the allowed quantity.
                        setBonus(pro, bonusTrade);
                        // The copy goes right after the original, and the pre-increment makes the
                        // loop step over it, so the remainder is not promoted in this pass.
                        pros.Insert(++i, opro);
                    }

                    // Subtracts the line's original quantity. After a split the result is negative
                    // (2 - 5 = -3), which closes the key for later lines; after a full fit such as
                    // 10 - 4, 6 units remain.
                    orderCountTemp.Put(check_id, orderValue - proNum, KeyAlreadyExistAction.REPLACE);
                    isSuccess = true;
                }
            }
            return isSuccess;
        }

        //锁价是否超过了会员奖励点数
        private bool IsMoreThanMemberBouns(decimal date, decimal bouns)
        {
            var pros = OrderManager.Get().GetPros();
            decimal useBouns = (decimal)pros.Sum(pro => pro.Trade_bonus) + bouns;
            return useBouns > date;
        }

        public override double TrialDiscount(OrderPro pro)
        {
            // No trial reduction: the unit price is returned unchanged.
            return pro.Price;
        }

        /// <summary>
        /// Stores the per-unit points, puts the reduction amount (not the final price) in
        /// trade_price, and tags the line with the promotion id and the activity name as tip;
        /// cancelPromotion undoes these fields.
        /// </summary>
        private void setBonus(OrderPro pro, BonusTrade bonusTrade)
        {
            // VIP pricing is dropped only for lines that take the promotion.
            if (pro.UseVipPrice())
                pro.CancelVipPrice();
            pro.SetUseBonus(true);
            pro.trade_bonus = bonusTrade.trade_bonus;
            pro.trade_price = bonusTrade.reduce_price;
            pro.PromotionId = GetPromotionId();
            pro.PutAttachValue("tip", mPromotion.activity_name);

        }

        //是否在活动列表中存在
        private bool isOnSale(OrderPro pro)
        {
            // A line with a hand-set price, an excluded line or a line without a product id never
            // qualifies.
            if (pro.IsHandChangePrice)
                return false;
            if (IsExcept(pro))
            {
                return false;
            }
            if (StringExtensions.IsEmpty(pro.ProId))
            {
                return false;
            }
            // The remaining checks depend on the condition type; an unknown type maps to an empty
            // id, which qualifies only if the condition map holds that key.
            string cType = GetConditionType();
            if (cType.Equals("all"))
            {
                return true;
            }
            else if (cType.Equals("product"))
            {
                string key = pro.ProId + pro.StyleId;
                var promoPros = GetResultProMap();
                return promoPros.ContainsKey(key);
            }
            else
            {
                string id;
                switch (cType)
                {
                    case "category":
                        id = pro.CateId;
                        break;
                    case "supplier":
                        id = pro.SupplierId;
                        break;
                    case "brand":
                        id = pro?.BrandId;
                        break;
                    default:
                        id = "";
                        break;
                }


                var conditionMap = GetConditionMap();//条件结果映射表
                if (cType.Equals("category"))
                {
                    // Category mode also accepts a line whose category is listed as a subset of
                    // any condition.
                    return conditionMap.Values.Select(condition => condition.subset_cat_ids).Any(subsetCatIds => subsetCatIds != null && subsetCatIds.Contains(id)) || conditionMap.ContainsKey(id);
                }
                return conditionMap != null && conditionMap.ContainsKey(id);
            }
        }
    }
}
