/*
 * Applies a percentage discount to order lines once a piece-count or money threshold is met, and
 * removes it again. isOnSale decides eligibility from the promotion's condition type: all, product
 * key, category with subset ids, supplier or brand. For ordinary promotions, setup totals the
 * eligible quantity per product id plus style id and carves it into tier-sized chunks. It then
 * walks the cart, giving lines each chunk's rate and splitting any line that holds more units than
 * the chunk. Combination promotions instead apply the single highest tier reached to all listed
 * lines, and cancelPromotion undoes the discount on lines tagged with this promotion's id.
 */
using Ride.module.order;
using System.Collections.Generic;
using Ride.util;
using Ride.module.order.model;
using System.Linq;
using System;

namespace Ride.module.promotion.promotionactivity.handler
{
    //会员满件折优惠，促销方式折扣
    //订单内可组合商品满件折优惠，促销方式折扣
    //满n件10折，满n件8折，满n件x折
    public class MeetCountDiscountPromotionHandler : PromotionHandler
    {
        public MeetCountDiscountPromotionHandler(PromotionActivity promotion) : base(promotion) { }

        public override bool cancelPromotion()
        {
            var isMeet = false;
            var pros = OrderManager.Get().GetPros();
            var promo = pros.Where(pro => !string.IsNullOrEmpty(pro.PromotionId) && pro.PromotionId.Equals(GetPromotionId()));
            foreach (var orderPro in promo)
            {
                orderPro.CancelDiscount();
                orderPro.PromotionId = "";
                isMeet = true;
            }
            return isMeet;
        }


        public override bool setup()
        {
            if (mPromotion == null) return false;

            var isMeet = false;


            //满折 满减列表
            var list = GetFullFold();
            // The tiers are used in the order GetFullFold returns them, because this path does not
            // sort them the way the combination path does.
            if (list == null || list.Count == 0) return false;
            // Combination promotions are handled entirely by SetCombinationMeetDiscount and never
            // reach the per-key chunking below.
            if (mPromotion.isCombination) return SetCombinationMeetDiscount(list);

            var pros = OrderManager.Get().GetPros();

            // A rule_type of "full_amount" selects money thresholds; any other or empty value
            // selects piece-count thresholds.
            var isMoney = !TextUtils.isEmpty(mPromotion.rule_type) && mPromotion.rule_type.Equals("full_amount");
            // proCountMap holds the still-unassigned quantity per key and shrinks as tiers consume
            // it. proMap keeps the last eligible line seen per key and is read only for its unit
            // price.
            var proCountMap = new Map<string, float>();
            var proMap = new Map<string, OrderPro>();
            //可用商品总数
            foreach (var pro in pros)
            {
                var key = pro.ProId + pro.StyleId;
                //过滤已改价的商品
                if (!isOnSale(pro)) continue;
                // 过滤当前立即折扣形式
                if ((!string.IsNullOrEmpty(pro.PromotionId) || pro.IsGift || pro.IsDiscounted() || pro.IsMarkdownOfPromotion()) || pro.IsUnDiscount()) continue;
                // 参加当前立即折扣形式活动的数量
                var num = pro.Num;
                //获取总量
                if (proCountMap.ContainsKey(key))
                {
                    num += proCountMap.Get(key);
                }
                //相同款号+商品id默认取最近一个参加活动，后续参加依次累加。
                proCountMap.Put(key, num, KeyAlreadyExistAction.REPLACE);
                //参加活动的商品。
                proMap.Put(key, pro, KeyAlreadyExistAction.REPLACE);
            }

            //超过按单拆分优惠总量
            var productsOfMatched = new Map<string, List<FullFold>>();

            //遍历满折 满减列表
            foreach (var fullFold in list)
            {
                //遍历该优惠活动参加的所有商品渠道
                foreach (var key in proCountMap.Keys.ToArray())
                {
                    //满金额优惠
                    if (isMoney)
                    {
                        // The keys are copied with ToArray because these loops remove and replace
                        // entries. Each pass takes the smallest quantity whose value reaches the
                        // tier amount and repeats while the remainder is still worth that much:
                        // price 30, amount 100 and 8 units record 4 units twice, then drop the
                        // key.
                        while (proCountMap.Get(key) > 0)
                        {
                            //当前优惠方式所需总价
                            var amount = fullFold.getAmount();
                            //当前商品
                            var proPrice = proMap.Get(key);
                            //当前商品单价
                            var price = proPrice.Price;
                            //单款总价未满足所需金额，不参加此优惠
                            if (proCountMap.Get(key) * price < amount) break;
                            //当前优惠方式的折扣[0,1).
                            var rDiscountRate = (float)DecimalUtils.Trim(fullFold.getValue(), 4);
                            // A rate outside the open interval (0,1) ends this tier for the key
                            // without consuming any quantity.
                            if (rDiscountRate <= 0 || rDiscountRate >= 1) break;
                            //计算当前优惠方式所需件数单款件数
                            var qty = 1;
                            // Stops at the first qty whose price, trimmed to two decimals, reaches
                            // the amount. The total check above ensures such a qty lies within the
                            // remaining count.
                            while (qty <= proCountMap.Get(key))
                            {
                                var curPrice = DecimalUtils.Trim(qty * price, 2);
                                if (curPrice >= amount) break;
                                qty++;
                            }

                            if (!productsOfMatched.ContainsKey(key))
                            {
                                productsOfMatched.Put(key, new List<FullFold>(), KeyAlreadyExistAction.REPLACE);
                            }
                            var values = productsOfMatched.Get(key);
                            var ff = new FullFold();
                            ff.setCount(qty);
                            ff.setDiscountRate(rDiscountRate);
                            values.Add(ff);
                            //满件优惠已满足 总件减去参加当前优惠方式所需件数 剩余件数将继续参加后续活动
                            var curCount = proCountMap.Get(key) - qty;
                            // A remainder that trims to zero or below removes the key, so later
                            // tiers no longer see it.
                            if (DecimalUtils.Trim2decimal(curCount, 4) <= 0)
                            {
                                proCountMap.Remove(key);
                            }
                            else
                            {
                                proCountMap.Put(key, curCount, KeyAlreadyExistAction.REPLACE);
                            }
                        }
                    }
                    //满件数优惠
                    else
                    {
                        //总量小于此优惠方式所需数量，不满足此方式继续后续优惠。
                        while (proCountMap.Get(key) > 0)
                        {
                            var num = proCountMap.Get(key);
                            var count = fullFold.getCount();
                            // Piece-count tiers take whole chunks while enough units remain: count
                            // 3 against 7 units records two chunks of 3 and leaves 1 for the
                            // following tiers.
                            if (num <= 0 || count <= 0 || num < count) break;

                            //当前优惠方式的折扣[0,1).
                            var rRate = (float)DecimalUtils.Trim(fullFold.getValue(), 4);
                            if (rRate <= 0 || rRate >= 1) break;

                            if (!productsOfMatched.ContainsKey(key)) productsOfMatched.Put(key, new List<FullFold>(), KeyAlreadyExistAction.REPLACE);
                            var values = productsOfMatched.Get(key);

                            var ff = new FullFold();
                            ff.setCount(count);
                            ff.setDiscountRate(rRate);
                            values.Add(ff);

                            var curCount = num - count;
                            if (DecimalUtils.Trim2decimal(curCount, 4) <= 0)
                            {
                                proCountMap.Remove(key);
                            }
                            else
                            {
                                proCountMap.Put(key, curCount, KeyAlreadyExistAction.REPLACE);
                            }
                        }
                    }
                }
            }

            // No chunk was recorded for any key, so the cart is left untouched.
            if (productsOfMatched.Count == 0) return false;
            //遍历购物车商品，满足优惠条件则参加该优惠活动
            for (var i = 0; i < pros.Count; i++)
            {
                var pro = pros[i];

                //过滤已改价和已参加促销活动的商品
                if (!isOnSale(pro)) continue;
                if ((!string.IsNullOrEmpty(pro.PromotionId) || pro.IsGift || pro.IsDiscounted() || pro.IsMarkdownOfPromotion()) || pro.IsUnDiscount()) continue;
                //将购物车商品货号款号合并
                var key = pro.ProId + pro.StyleId;
                //检查是否参加该优惠活动
                if (!productsOfMatched.ContainsKey(key)) continue;

                var values = productsOfMatched.Get(key);
                foreach (var value in values)
                {
                    //该优惠方式可优惠量
                    var oCount = value.getCount();
                    // The first chunk of the key that still has units left is used. Spent chunks
                    // are skipped, and the break below limits each line to one chunk.
                    if (oCount <= 0) continue;
                    //该商品当前参与该优惠方式数量
                    var num = pro.Num;
                    var rate = value.getValue();

                    // In money mode the whole line gets the rate without splitting. In count mode
                    // it does so only when the chunk covers all its units, with both values
                    // compared at four decimals.
                    if (isMoney || oCount.ToDecimal(4) >= num.ToDecimal(4))
                    {
                        SetDiscount(pro, rate, "满件折扣");
                        oCount -= num;
                    }
                    else
                    {
                        // Otherwise the line keeps exactly the chunk's units and a copy takes the
                        // rest. A chunk of 3 on a line of 5 leaves 3 discounted units and an
                        // untagged copy of 2 inserted right after, which the loop visits next and
                        // may match to another chunk.
                        var num1 = DecimalUtils.Trim(oCount, 4);
                        var num2 = DecimalUtils.Trim(num - num1, 4);
                        oCount -= num1;
                        //分单

                        var proDiscount = pro.Copy();
                        pro.Num = num1;
                        proDiscount.Num = num2;
                        proDiscount.PromotionId = "";
                        SetDiscount(pro, rate, "满件折扣");
                        //插入新增的拆解完成的订单项
                        var cPos = i + 1;
                        pros.Insert(cPos, proDiscount);
                    }

                    //更新此优惠件数
                    value.setCount(oCount);

                    //此优惠方式优惠完成
                    break;
                }
                isMeet = true;
            }

            // Marks the whole order as discounted once any line has been processed here.
            if (isMeet) OrderManager.Get().GetOrder().SetIsDiscount(true);

            return isMeet;
        }

        // 满n件(一定范围的商品)10折，满n件8折，满n件x折
        // 满X元8折，满X元9折
        public bool SetCombinationMeetDiscount(List<FullFold> list)
        {
            // The tiers are sorted largest threshold first, so the first one reached is the best:
            // count tiers 5 and 3 with 4 eligible units apply the 3 tier.
            var pros = OrderManager.Get().GetPros();
            //参与活动的商品
            List<PromotionPro> promotionPros = mPromotion.pro_result;
            // When the promotion does not share the member discount, VIP pricing is cancelled on
            // each line before the rate is set.
            var sharedDiscount = mPromotion.SharedVipDiscount();
            var isMoney = !TextUtils.isEmpty(mPromotion.rule_type) && mPromotion.rule_type.Equals("full_amount");
            //满金额(满X元8折，满X元9折)
            if (isMoney) list.Sort((o1, o2) => o2.getAmount().CompareTo(o1.getAmount()));
            else list.Sort((o1, o2) => o2.getCount().CompareTo(o1.getCount()));

            //可用商品总数
            float count = 0;
            float allPrice = 0;
            var availablePros = new List<OrderPro>();
            // Pairs every pro_result row with every cart line. It keeps eligible lines that are
            // untagged, not gifts, not discounted or marked down, and whose ProId equals the row's
            // proid.
            foreach (var orderPro in from promotionPro in promotionPros from pro in pros select new { promotionPro, pro } into aO where isOnSale(aO.pro) where string.IsNullOrEmpty(aO.pro.PromotionId) && !aO.pro.IsGift && !aO.pro.IsDiscounted() && !aO.pro.IsMarkdownOfPromotion() && !aO.pro.IsUnDiscount() select new { aO, key = aO.pro.ProId + aO.pro.StyleId } into a1 where a1.aO.promotionPro.proid.Equals(a1.aO.pro.ProId) select a1.aO.pro)
            {
                availablePros.Add(orderPro);
                allPrice += DecimalUtils.Trim(orderPro.GetTotalOriginalPrice(), 2);
                count += orderPro.Num;
            }
            float discountRate;
            // 满金额
            if (isMoney)
            {
                //遍历满折列表
                foreach (var fullFold in list.Where(fullFold => allPrice >= fullFold.amount))
                {
                    // Only the first qualifying tier is used, because the return after the inner
                    // loop ends the method once every available line has that rate.
                    foreach (var pro in availablePros)
                    {
                        //商品分享会员折扣
                        if (!sharedDiscount)
                        {
                            //取消会员价
                            if (pro.UseVipPrice())
                            {
                                pro.CancelVipPrice();
                            }
                        }
                        //计算折扣
                        discountRate = DecimalUtils.Trim(fullFold.rate, 4);
                        // Money tiers pass the rate trimmed to four decimals, while the count
                        // branch below passes fullFold.rate unchanged.
                        SetDiscount(pro, discountRate, "满件折扣");
                    }
                    //满折优惠完成
                    return true;

                }
            }
            else
            {
                //遍历满折列表
                foreach (var fullFold in list.Where(fullFold => count >= fullFold.count))
                {
                    foreach (var pro in availablePros)
                    {
                        //商品分享会员折扣
                        if (!sharedDiscount)
                        {
                            //取消会员价
                            if (pro.UseVipPrice())
                            {
                                pro.CancelVipPrice();
                            }
                        }
                        //计算折扣
                        SetDiscount(pro, fullFold.rate, "满件折扣");
                    }
                    //满折优惠完成
                    return true;

                }
            }

            return false;

        }

        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        /// <summary>
        /// Lines with a hand-changed price, lines excluded by IsExcept and lines with no ProId
        /// never qualify. The remaining lines are matched by the promotion's condition type, and
        /// unknown types look up an empty id.
        /// </summary>
        private bool isOnSale(OrderPro pro)
        {
            if (pro.IsHandChangePrice) return false;
            if (IsExcept(pro)) return false;
            if (pro.ProId.IsEmpty()) return false;
            var type = GetConditionType();
            string id;
            switch (type)
            {
                case "all":
                    return true;

                case "product":
                    var key = pro.ProId + pro.StyleId;
                    return GetConditionProMap().ContainsKey(key);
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
            //区分是子级是父级 子级是否有父级
            var map = GetConditionMap();
            
            // A category matches either as a key of the condition map or as an entry in any
            // condition's subset_cat_ids.
            if(type.Equals("category")) return map.Values.Select(condition => condition.subset_cat_ids).Any(subsetCatIds => subsetCatIds != null && subsetCatIds.Contains(id)) || map.ContainsKey(id);

            return map != null && map.ContainsKey(id);
        }
    }
}
