/*
 * Applies bundle pricing: when the order holds a set number of units from a combo's product list,
 * those units are sold together for the combo price. setup searches the order repeatedly for each
 * combo, gathering unit ids until a bundle is complete, and passes each bundle to applyCombo.
 * applyCombo splits lines into one-unit lines, spreads the combo price over them in proportion to
 * their original prices, and gathers them into one block of the order. isOnSale decides which
 * lines may join, using a product map that getProMap builds from all combos. cancelPromotion
 * restores prices and has the order manager merge and resort the lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.promotion.model;
using Ride.module.shop;
using Ride.util;

namespace Ride.module.promotion.promotionactivity.handler
{
    /// <summary>
    /// 组合促销
    /// </summary>
    public class ComboPromotionHandler : PromotionHandler
    {
        /// <summary>
        /// Holds every combo product, keyed by proid plus SKU number; getProMap fills it and
        /// rebuilds it while it is empty.
        /// </summary>
        private Map<string, PromotionPro> mProMap;

        public ComboPromotionHandler(PromotionActivity promotion) : base(promotion)
		{
        }

        /// <summary>
        /// Matches lines by GetPromotionId(), the id applyCombo writes, puts their price back to
        /// OriginalPrice and clears the diff amount.
        /// </summary>
        public override bool cancelPromotion()
		{
			var isSuccess = false;
			var pros = OrderManager.Get().GetPros();
			foreach (var pro in from pro in pros where !string.IsNullOrEmpty(pro.PromotionId) && pro.PromotionId.Equals(GetPromotionId()) select pro)
            {
				isSuccess = true;
				pro.PromotionComboDiffPrice = 0;
				pro.PromotionId = "";
				pro.Price = pro.OriginalPrice;
				pro.RemoveAttachValue("tip");
			}

			if (isSuccess)
            {
				// Only called when at least one line was released.
				OrderManager.Get().MergeAndResortPros(true, true);
			}

			return isSuccess;
		}

        public override bool setup()
        {
            PromotionActivity promotion = mPromotion;
            if (promotion == null) return false;
            var flag = false;
            // Caps the bundles this promotion applies, counted across all combos; zero or less
            // means no cap.
            var comboLimit = promotion.GetComboLimit();
            var sum_combo = 0;
            var comboList = promotion.GetComboList();
            if (comboList == null || comboList.Count == 0) return false;
            var allPros = OrderManager.Get().GetPros();
            foreach (var combo in comboList)
            {
                var comboProMap = combo.getProMap();//字典表k: 产品编号+款式编号
                if (comboProMap == null || comboProMap.Count == 0)
                {
                    continue;
                }
                var comboId = combo.combination_id;
                if (TextUtils.isEmpty(comboId))
                {
                    continue;
                }

                // Number of units that completes one bundle of this combo.
                var limit = DecimalUtils.ParseInt(combo.combination_count);

                // A new list that holds the same line objects, so reordering it leaves the order
                // untouched while Num and PromotionId changes made by applyCombo show on later
                // passes; the one-unit lines applyCombo inserts into the order are not in this
                // list.
                var findPros = new List<OrderPro>(allPros);
                var fixedProId = combo.getFixedProId(); // 固定产品编号
                bool hasFixedPro = !TextUtils.isEmpty(fixedProId);
                //参与组合优惠的产品是指定的固定产品
                if (hasFixedPro)
                {
                    bool hasFixed = false;
                    for (var i = 0; i < findPros.Count; i++)
                    {
                        var pro = findPros[i];
                        var proId = pro.ProId + pro.StyleId;
                        if (!fixedProId.Equals(proId))
                        {
                            continue;
                        }
                        if (!isOnSale(pro))
                        {
                            continue;
                        }
                        var num = pro.Num;
                        if (num < 1)
                        {
                            continue;
                        }

                        // Moves each usable fixed-product line to the end, so the search below
                        // reaches it last.
                        findPros.Remove(pro);
                        findPros.Add(pro);

                        hasFixed = true;
                    }

                    // 没有找到固定产品
                    if (!hasFixed)
                    {
                        continue;
                    }
                }

                var loopCount = 0;
                var isLoop = false;
                while (!isLoop)
                {
                    loopCount++;
                    // Stops after 39 passes and logs an error.
                    if (loopCount == 40)
                    {
                        LogHelper.Error(new Exception("组合活动遍历次数超出40次，活动id:" + promotion.id), "异常信息");
                        break;
                    }
                    // With a fixed product, isNext stays false until a fixed-product line is
                    // reached.
                    var isNext = !hasFixedPro;
                    var isFinish = false;
                    var sum_ids = "";
                    var sum_proid = 0;
                    foreach (var pro in findPros)
                    {
                        if (!isOnSale(pro))
                            continue;
                        var num = pro.Num;
                        if (num < 1)
                        {
                            continue;
                        }
                        var proId = pro.ProId + pro.StyleId;
                        if (!isNext)
                        {
                            if (proId.Equals(fixedProId))
                            {
                                isNext = true;
                            }
                        }

                        if (!comboProMap.ContainsKey(proId))
                        {
                            continue;
                        }
                        for (var x = 0; x < num; x++)
                        {
                            // Until the fixed product is reached, at most limit - 1 units are
                            // gathered, so the fixed product supplies the last unit. Example: with
                            // limit 3, two units come from other lines and the third from the
                            // fixed line.
                            if (!isNext && sum_proid == limit - 1)
                            {
                                break;
                            }

                            sum_proid++;
                            sum_ids += proId + ",";

                            if (sum_proid >= limit)
                            {
                                isFinish = true;
                                break;
                            }
                        }
                        if (isFinish)
                        {
                            break;
                        }
                    }
                    if (isFinish)
                    {
                        var ids = sum_ids.Trim(',').Split(',');
                        // applyCombo runs only if exactly limit unit ids were collected. Each
                        // applied combo cuts units off the lines, so the next pass searches what
                        // is left; a bundle it skips ends the search.
                        if (ids.Length == limit && applyCombo(new List<string>(ids), allPros, combo))
                        {
                            sum_combo++;

                            flag = true;

                            // The search on this combo continues unless the cap has just been
                            // reached; in that case totals are recounted and setup ends.
                            if (comboLimit <= 0 || sum_combo < comboLimit)
                                continue;

                            OrderManager.Get().GetOrder().recountDiscountPrice();
                            return true;
                        }
                        isLoop = true;
                    }
                    else
                    {
                        isLoop = true;
                    }

                }
            }
            // Totals are recounted once if any bundle was applied.
            if (flag) OrderManager.Get().GetOrder().recountDiscountPrice();
            return flag;
        }

        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        private bool applyCombo(List<string> ids, List<OrderPro> pros, PromotionCombo combo)
        {
            // Rejects a bundle made only of units of the fixed product when the combo does not
            // list exactly one product; an exception in this check just skips it.
            try
            {
                List<PromotionPro> comboProductList = combo.product_list;
                if (comboProductList == null || comboProductList.Count != 1)
                {
                    var isSameProduct = ids.All(x => x == ids.First());
                    var comboFixedProId = combo.getFixedProId();
                    if (isSameProduct && comboFixedProId.Contains(ids[0]))
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Price of the whole bundle, spread over its units below.
            var point = combo.getComboPrice();
            float sum = 0;
            var temp = new List<OrderPro>();
            int firstIndex = -1;
            var fixedProId = combo.getFixedProId(); // 固定产品编号
            for (int i = 0; i < pros.Count; i++)
            {
                var pro = pros[i];
                var proId = pro.ProId + pro.StyleId;
                if (!ids.Contains(proId)) continue;
                {
                    if (!isOnSale(pro)) continue;
                    float num = pro.Num;
                    if (num < 1)
                    {
                        continue;
                    }
                    if (firstIndex == -1)
                        firstIndex = pros.IndexOf(pro);

                    float price = pro.OriginalPrice;

                    // List.Remove drops one occurrence, so an id listed twice takes two units.
                    ids.Remove(proId);//减掉1件后,该id从ids中移除

                    OrderPro tm;
                    // A line of exactly one unit joins the bundle itself; a larger line gives up
                    // one unit as a copy, and i-- revisits the same line so another unit can be
                    // taken while its id is still in ids. Example: ids A,A,B and a line of A with
                    // Num 3 yield two one-unit copies and leave Num 1.
                    if (Math.Abs(num - 1) < 0.000002)
                    {
                        tm = pro;
                    }
                    else
                    {
                        tm = pro.Copy();
                        tm.Num = 1;
                        pro.Num = num - 1;
                        if (pro.Num >= 1)
                        {
                            i--;
                        }
                    }
                    tm.PromotionId = GetPromotionId();
                    tm.PutAttachValue("tip", combo.getComboName());
                    sum += price;
                    // The fixed-product unit goes first, so it takes the remainder below only when
                    // it is the only unit.
                    if (!TextUtils.isEmpty(fixedProId) && proId.Equals(fixedProId))
                    {
                        temp.Insert(0, tm);
                    }
                    else
                    {
                        temp.Add(tm);
                    }
                }
            }

            //逻辑运算的是此临时组合中的产品进行处理
            float sum_price = 0;
            var size = temp.Count;
            var fpisiton = firstIndex;


            // Each unit except the last gets point times its share of the original sum, and the
            // last takes what is left, so the parts add up to point. Example: point 50 and prices
            // 40 and 20 give 33.33 for the first unit and 16.67 for the last.
            for (int i = 0; i < size; ++i)
            {
                // 此处用临时组合计算分摊
                var pro = temp[i];
                float price = pro.OriginalPrice;
                float promoPrice = 0;
                if (i == size - 1)
                {
                    promoPrice = DecimalUtils.Trim(point - sum_price, 2);
                }
                else
                {
                    float rate = DecimalUtils.Trim(price / sum, 5);
                    promoPrice = DecimalUtils.Trim(point * rate, 2);
                    sum_price += promoPrice;
                }

                // A share at or above the original price replaces Price; a lower share is stored
                // as PromotionComboDiffPrice, and Price is left as it was.
                if (promoPrice >= price)
                {
                    pro.Price = promoPrice;
                }
                else
                {
                    pro.PromotionComboDiffPrice = pro.Price - promoPrice;
                }
                pro.CancelDiscount();
                // Units are packed into a block that starts at the first matched line's index: a
                // whole line is swapped into place, and a split-off copy is inserted there.
                if (pros.Contains(pro))
                {
                    int index = pros.IndexOf(pro);
                    ListUtils.Swap(pros, index, fpisiton++);
                }
                else
                {
                    pros.Insert(fpisiton, pro);
                }
            }
            return true;
        }

        private bool isOnSale(OrderPro pro)
        {
            // For a logged-in member, a line with a positive VIP price is excluded when VIP
            // pricing is enabled; otherwise any member discount rate more than 0.01 away from 1
            // excludes every line.
            if (IsExcept(pro)) return false;
            if (pro.ProId.IsEmpty()) return false;
            if (pro.IsHandChangePrice) return false;
            //排除秤码产品
            if (pro.IsScaleCodePro && mPromotion.getOnlyVip().Equals("N")) return false;
            if (OrderManager.Get().GetOrder().isLogined())//会员
            {
                bool enableVipPrice = ShopConfigUtils.Get().IsEnableVipPrice();
                if (enableVipPrice)
                {
                    if (pro.HasVipPrice() && pro.GetSingleVipPrice() > 0) return false;
                }
                else
                {
                    var unzero = Math.Abs(OrderManager.Get().GetOrder().member.getDiscountRate() - 1) > 0.01; // 折扣大于0.01；
                    if (unzero) return false;
                }
            }

            string key = pro.ProId + pro.StyleId;
            if (!getProMap().ContainsKey(key))
                return false;
            // The line must be free of other promotions and must not be a gift, and it must be
            // undiscounted unless its discount came from 会员折扣.
            return TextUtils.isEmpty(pro.PromotionId) && (!pro.IsDiscounted() || pro.DiscountFrom.Equals("会员折扣")) && !pro.HasReduceOfPromotion() && !pro.IsGift;
        }


        /// <summary>
        /// Builds the map from every combo's product list; when several combos share a key, the
        /// last one is kept, and an empty map is rebuilt on each call.
        /// </summary>
        public Map<string, PromotionPro> getProMap()
        {
            if (mProMap != null && mProMap.Count != 0) return mProMap;
            if (mProMap == null)
                mProMap = new Map<string, PromotionPro>();
            var comboList = mPromotion.GetComboList();
            if (comboList == null) return mProMap;
            foreach (var p in from combo in comboList where combo != null select combo.product_list into productList where productList != null from p in productList select p)
            {
                mProMap.Put(p.proid + p.getSkuNo(), p, KeyAlreadyExistAction.REPLACE);
            }
            return mProMap;
        }
    }
}
