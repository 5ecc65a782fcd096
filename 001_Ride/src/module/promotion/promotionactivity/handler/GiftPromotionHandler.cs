/*
 * Applies and removes a buy-and-gift promotion on the order held by OrderManager. setup first
 * regroups the promotion's condition and result products by group id through SectionalizationPro.
 * It then either hands category and supplier conditions to CalculateCateAndSupplier or walks each
 * group itself, counting eligible order lines through isOnSale. Eligible lines are split into
 * single units and the bought units are stamped with the promotion id. Gifts are made by
 * converting unclaimed order lines or by adding new gift lines built from a barcode lookup through
 * ProPool; cancelPromotion clears those stamps and gift lines again.
 */
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.product;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ride.module.promotion.promotionactivity.handler
{
    /// <summary>
    /// 买赠活动类
    /// </summary>
    public class GiftPromotionHandler : PromotionHandler
    {

        /// <summary>
        /// Cache of condition products keyed by proid plus getSkuNo(), filled lazily by getProMap
        /// and used by isOnSale for "product" conditions; once it holds entries it is returned as
        /// is and never rebuilt.
        /// </summary>
        private Map<String, PromotionPro> mProMap;  
      
        public GiftPromotionHandler(PromotionActivity promotion) : base(promotion)
        {
        }


        /// <summary>
        /// Returns true only when at least one regular order line carried this promotion's id;
        /// removing gift lines alone leaves the result false.
        /// </summary>
        public override bool cancelPromotion()
        {
            var ret = false;
            var orderProList = OrderManager.Get().GetPros();
            var list = new List<OrderPro>(orderProList);
            foreach (var pro in list.Where(pro => pro.PromotionId.NotEmpty() && pro.PromotionId.Equals(this.mPromotion.id)))
            {
                // With the id cleared, the line passes the PromotionId check in isOnSale again, so
                // other promotions can take it.
                pro.PromotionId = "";
                // Order lines that setup turned into gifts become regular lines again, and
                // GiftFrom is reset to the "未赠送" marker.
                if (pro.IsGift) {
                    pro.IsGift = false;
                    pro.GiftFrom = "未赠送";
                }
                ret = true;
            }

            var giftOrderProList = OrderManager.Get().GetGiftPros();
            // Iterating a copy lets matching entries be removed from the live gift list without
            // changing the sequence being enumerated.
            var giftList = new List<OrderPro>(giftOrderProList);
            foreach (var pro in giftList.Where(pro => pro.PromotionId.NotEmpty() && pro.PromotionId.Equals(this.mPromotion.id)))
            {
                giftOrderProList.Remove(pro);
            }

            return ret;
        }

        /// <summary>
        /// Condition (must-buy) products per group id, rebuilt by SectionalizationPro on every
        /// setup call.
        /// </summary>
        private Map<String, List<PromotionPro>> mNeedBuyProMap;
        /// <summary>
        /// Gift products per group id, rebuilt together with mNeedBuyProMap.
        /// </summary>
        private Map<String, List<PromotionPro>> mGiftProMap;

        /// <summary>
        /// Group ids in first-seen order, taken only from pro_result, so setup and
        /// CalculateCateAndSupplier visit only groups that have gift entries.
        /// </summary>
        List<String> GroupIdList;
        /// <summary>
        /// 设置买赠活动
        /// </summary>
        /// <returns></returns>
        public override bool setup()
        {
            if (mPromotion == null)
            {
                return false;
            }
            // Returned to the caller; set once a group has stamped lines or started a gift lookup.
            var changed = false;
            // The condition type picks the path: "category" and "supplier" go to
            // CalculateCateAndSupplier, and every other type uses the per-product group logic
            // below.
            var check_type = GetConditionType();
            var is_category = check_type.Equals("category");
            var is_supplier = check_type.Equals("supplier");
            // Must run before either path, because both read GroupIdList and the group maps it
            // rebuilds.
            SectionalizationPro();
            if (is_category || is_supplier)
            {
                return CalculateCateAndSupplier(is_category, is_supplier);
            }
            // The live order list: lines are removed from it and added to it below, so each later
            // Where query sees the split lines.
            var orderProList = OrderManager.Get().GetPros();
            foreach ( var group_id in GroupIdList)
            {
                var next = true;
                int giftCount = 0;
                // Special case in which the group buys and gives the same single product, so the
                // gift units come out of the bought quantity itself (for example, buy 2 get 1 of
                // one item).
                if ( mGiftProMap.Get(group_id).Count == 1 && mNeedBuyProMap.Get(group_id).Count == 1 && mNeedBuyProMap.Get(group_id)[0].proid == mGiftProMap.Get(group_id)[0].proid)
                {
                    // Keeps the general multi-product path below from running for this group,
                    // whichever branch is taken here.
                    next = false;
                    var promotionPro = mNeedBuyProMap.Get(group_id)[0];
                    var giftPro = mGiftProMap.Get(group_id)[0];
                    // A condition product of type "散称" makes the whole group be skipped.
                    if (promotionPro.type.Equals("散称"))
                    {
                        continue;
                    }
                    var proNum = orderProList.Where(orderPro => isOnSale(orderPro) && orderPro.ProId.Equals(promotionPro.proid)).Sum(orderPro => orderPro.Num);
                    // The cart holds at least one full bundle (bought plus gift units) of the
                    // product.
                    if (proNum >= promotionPro.num + mGiftProMap.Get(group_id)[0].num)
                    {
                        var t = proNum / (promotionPro.num + mGiftProMap.Get(group_id)[0].num);
                        var ys = proNum % (promotionPro.num + mGiftProMap.Get(group_id)[0].num);
                        var tt = (int)Math.Floor(t);
                        // A remainder that covers the bought quantity earns one more bundle. With
                        // buy 2 get 1 and proNum 8, t = 2.67, tt = 2 and ys = 2, so tt becomes 3
                        // and giftCount becomes 3. The gift unit that the cart cannot cover is
                        // added as a separate gift line further down.
                        if (ys >= promotionPro.num) tt++;
                        // Bundles times the gift quantity per bundle, cast to int.
                        giftCount = (int)(tt * DecimalUtils.Trim(mGiftProMap.Get(group_id)[0].num,2));
                        // A float copy that counts down as existing order lines are turned into
                        // gifts; what remains is then added as a new gift line.
                        float GiftCount = giftCount;
                        var list = orderProList.Where(orderPro => isOnSale(orderPro) && orderPro.ProId.Equals(promotionPro.proid)).ToList();
                        // Multi-unit lines are replaced by single-unit copies so that an exact
                        // unit count can be stamped; a line of 3 becomes three lines of 1. list is
                        // materialized by ToList, so removing from orderProList here does not
                        // disturb the loop.
                        foreach (var pro in list.Where(pro => pro.Num > 1))
                        {
                            orderProList.Remove(pro);

                            for (var i = 0; i < pro.Num; i++)
                            {
                                var p = pro.Copy();
                                p.Num = 1;
                                orderProList.Add(p);
                            }
                        }
                        // Units to stamp as bought: bundles times bought quantity per bundle, for
                        // example 3 × 2 = 6 in the example above.
                        var num2 = tt * promotionPro.num;
                        list = orderProList.Where(orderPro => isOnSale(orderPro) && orderPro.ProId.Equals(promotionPro.proid)).ToList();
                        foreach (var pro in list)
                        {
                            num2 -= pro.Num;
                            // A line is stamped while the running remainder is still zero or more;
                            // the first line that would overshoot ends the loop.
                            if (num2 < 0)
                            {
                                break;
                            }
                            pro.PromotionId = mPromotion.id;
                            // Stamped lines lose their VIP price.
                            if (pro.UseVipPrice()) pro.CancelVipPrice();
                        }

                        // Gift candidates are unstamped, non-gift lines of the same product whose
                        // quantity equals the gift quantity within 0.0001. If there are none, any
                        // unstamped line of that product is used.
                        var list2 = orderProList.Where(pro => pro.PromotionId.IsEmpty() && pro.Barcode.NotEmpty() && !pro.IsGift && pro.ProId.Equals(promotionPro.proid) && Math.Abs(pro.Num - giftPro.num) < 0.0001).ToList();
                        if (list2 == null || list2.Count <= 0)
                        {
                            list2 = orderProList.Where(pro => pro.PromotionId.IsEmpty() && pro.Barcode.NotEmpty() && !pro.IsGift && pro.ProId.Equals(promotionPro.proid)).ToList();
                        }
                        foreach (var pro in list2)
                        {
                            GiftCount -= pro.Num;
                            if (GiftCount < 0)
                            {
                                break;
                            }
                            pro.PromotionId = mPromotion.id;
                            pro.IsGift = true;
                            pro.GiftFrom = "促销搭赠";
                            changed = true;
                        }

                        // Gift units not covered by an order line are added as a new gift line.
                        // Nothing is added if the barcode lookup fails.
                        if (GiftCount > 0)
                        {
                            ProPool.Get().FindProByCode(promotionPro.bar_code, result =>
                            {
                                if (!result.IsSucceed) return;
                                var p = result.Data.ProList[0];
                                // The first product of the lookup result carries the remaining
                                // gift quantity, formatted by Format3.
                                p.num = DecimalUtils.Format3(GiftCount);
                                var op = new OrderPro(p)
                                {
                                    PromotionId = mPromotion.id,
                                    IsGift = true,
                                    GiftFrom = "促销搭赠"
                                };
                                OrderManager.Get().GetGiftPros().Add(op);
                            });
                        }
                    }else if ( proNum >= promotionPro.num )
                    {
                        // Enough bought units for one purchase but not a whole bundle, for example
                        // 2 in the cart with buy 2 get 1. All stamping here happens inside the
                        // lookup callback, so a failed lookup stamps nothing.
                        ProPool.Get().FindProByCode(giftPro.bar_code, result =>
                        {
                            if (!result.IsSucceed) return;
                            var list = orderProList.Where(orderPro => isOnSale(orderPro) && orderPro.ProId.Equals(promotionPro.proid)).ToList();
                            // Counts down from one bundle's bought quantity; these lines are not
                            // split first, so a line larger than the remainder is left unstamped.
                            var num1 = promotionPro.num;
                            foreach (var pro in list)
                            {
                                num1 -= pro.Num;
                                if (num1 < 0)
                                {
                                    break;
                                }
                                pro.PromotionId = mPromotion.id;
                                if (pro.UseVipPrice()) pro.CancelVipPrice();
                            }

                            // The same gift-candidate choice as in the full-bundle branch: an
                            // exact-quantity match first, then any unstamped line of the product.
                            var list2 = orderProList.Where(pro => pro.PromotionId.IsEmpty() && pro.Barcode.NotEmpty() && !pro.IsGift && pro.ProId.Equals(promotionPro.proid) && Math.Abs(pro.Num - giftPro.num) < 0.0001).ToList();
                            if (list2 == null || list2.Count <= 0)
                            {
                                list2 = orderProList.Where(pro => pro.PromotionId.IsEmpty() && pro.Barcode.NotEmpty() && !pro.IsGift && pro.ProId.Equals(promotionPro.proid)).ToList();
                            }
                            // Starts at one bundle's gift quantity; each converted line reduces
                            // it.
                            var num2 = giftPro.num;
                            foreach (var pro in list2)
                            {
                                num2 -= pro.Num;
                                if (num2 < 0)
                                {
                                    break;
                                }
                                pro.PromotionId = mPromotion.id;
                                pro.IsGift = true;
                                pro.GiftFrom = "促销搭赠";
                                changed = true;
                            }

                            // A leftover gift quantity becomes a new gift line built from the gift
                            // product's lookup result.
                            if (num2 <= 0) return;
                            var p = result.Data.ProList[0];
                            p.num = DecimalUtils.Format3(num2);
                            var op = new OrderPro(p)
                            {
                                PromotionId = mPromotion.id,
                                IsGift = true,
                                GiftFrom = "促销搭赠"
                            };
                            OrderManager.Get().GetGiftPros().Add(op);
                        });
                        // Set as soon as the lookup has been started, whatever the callback later
                        // does.
                        changed = true;

                    }
                    else
                    {
                        // Only reached inside the same-product branch; the group is skipped and
                        // the value from earlier groups is kept.
                        continue;
                    }
                }
                if (!next)
                {
                    continue;
                }
                // General path: every condition product must reach its quantity, and giftCount
                // becomes the smallest whole multiple among them. With conditions A×2 and B×3 and
                // a cart of A=5, B=10, A gives 2 and B gives 3, so giftCount is 2.
                foreach (var promotionPro in mNeedBuyProMap.Get(group_id))
                {
                    // A "散称" condition product anywhere in the group cancels the whole group.
                    if (promotionPro.type.Equals("散称"))
                    {
                        next = false;
                        break;
                    }
                    var num = orderProList.Where(orderPro => isOnSale(orderPro) && orderPro.ProId.Equals(promotionPro.proid)).Sum(orderPro => orderPro.Num);
                    if (num < promotionPro.num)
                    {
                        next = false;
                        break;
                    }
                    var t = (int)Math.Floor(num / promotionPro.num);
                    // Zero means that no condition product has set the count yet; the first one
                    // sets it, and later ones can only lower it.
                    if (giftCount == 0)
                    {
                        giftCount = t;
                    }
                    else
                    {
                        if (giftCount > t) giftCount = t;
                    }
                    
                }
                if (!next)
                {
                    continue;
                }
                // Each condition product has giftCount × its quantity of units split into single
                // lines and stamped, in the same way as in the same-product branch.
                foreach (var promotionPro in mNeedBuyProMap.Get(group_id))
                {
                    var num = giftCount * promotionPro.num;
                    var list = orderProList.Where(orderPro => isOnSale(orderPro) && orderPro.ProId.Equals(promotionPro.proid)).ToList();
                    foreach (var pro in list.Where(pro => pro.Num > 1))
                    {
                        orderProList.Remove(pro);

                        for (var i = 0; i < pro.Num; i++)
                        {
                            var p = pro.Copy();
                            p.Num = 1;
                            orderProList.Add(p);
                        }
                    }
                    list = orderProList.Where(orderPro => isOnSale(orderPro) && orderPro.ProId.Equals(promotionPro.proid)).ToList();
                    foreach (var pro in list)
                    {
                        num -= pro.Num;
                        if (num < 0)
                        {
                            break;
                        }
                        pro.PromotionId = mPromotion.id;
                        if (pro.UseVipPrice()) pro.CancelVipPrice();
                    }
                }
                // For each gift product, the lookup callback adds a gift line of promotionPro.num
                // × giftCount. It then turns unclaimed order lines of that product into gifts and
                // takes their quantity from the gift lines, so the same units are not given twice.
                foreach (var promotionPro in mGiftProMap.Get(group_id))
                {
                    ProPool.Get().FindProByCode(promotionPro.bar_code, result =>
                    {
                        if (!result.IsSucceed) return;
                        var p = result.Data.ProList[0];
                        p.num = DecimalUtils.Format3(promotionPro.num * giftCount);
                        var op = new OrderPro(p)
                        {
                            PromotionId = mPromotion.id,
                            IsGift = true,
                            GiftFrom = "促销搭赠"
                        };
                        OrderManager.Get().GetGiftPros().Add(op);

                        // Prefers lines whose quantity equals one bundle's gift quantity, then
                        // falls back to any unstamped line of that product.
                        var list = orderProList.Where(pro => pro.PromotionId.IsEmpty() && pro.Barcode.NotEmpty() && !pro.IsGift && pro.ProId.Equals(promotionPro.proid) && Math.Abs(pro.Num - promotionPro.num) < 0.0001).ToList();
                        var giftOderProList = OrderManager.Get().GetGiftPros();
                        // Returns early only when the gift list is missing or empty.
                        if (giftOderProList == null || giftOderProList.Count <= 0) return;
                        if (list == null || list.Count <= 0)
                        {
                            list = orderProList.Where(pro => pro.PromotionId.IsEmpty() && pro.Barcode.NotEmpty() && !pro.IsGift && pro.ProId.Equals(promotionPro.proid)).ToList();
                        }
                        // A candidate becomes a gift only while some gift line of the same product
                        // still has at least its quantity. For example, a gift line of 2 and three
                        // order lines of 1: the first takes it to 1, the second to 0 and removes
                        // it, and the third finds nothing and stops the loop.
                        foreach (var pro in list)
                        {
                            var isGift = false;
                            if (giftOderProList != null && giftOderProList.Count > 0)
                            {
                                // Only the first gift line with enough quantity is consumed per
                                // order line; if none qualifies, isGift stays false and the loop
                                // stops.
                                foreach (var giftOrderPro in giftOderProList.Where(pro1 => pro1.ProId.Equals(pro.ProId) && pro1.Num >= pro.Num))
                                {
                                    isGift = true;
                                    giftOrderPro.Num -= pro.Num;
                                    if (giftOrderPro.Num <= 0)
                                    {
                                        if (giftOrderPro.Num < 0) isGift = false;
                                        // The break right after this removal means the Where
                                        // enumeration over the same list never advances after the
                                        // list has changed.
                                        giftOderProList.Remove(giftOrderPro);
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                isGift = false;
                            }
                            if (!isGift)
                            {
                                break;
                            }
                            pro.PromotionId = mPromotion.id;
                            pro.IsGift = true;
                            pro.GiftFrom = "促销搭赠";
                        }
                    });
                }
                // Set once the group passes its checks, before any lookup callback has run.
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Category and supplier version of the general path. The required quantity of each
        /// GetConditionMap entry is per_order_limit: category entries match a line's CateId against
        /// subset_cat_ids, and supplier entries match SupplierId against the entry id. The
        /// condition map does not depend on group_id, so every group is checked against the same
        /// entries, and only the gifts differ per group.
        /// </summary>
        bool CalculateCateAndSupplier(bool isCate = false, bool isSupplier = false)
        {
            // Returns false when neither flag is set.
            if (!isCate && !isSupplier)
                return false;
            var change = false;
            var orderProList = OrderManager.Get().GetPros();
            foreach (var group_id in GroupIdList)
            {
                var next = true;
                int giftCount = 0;
                var conditionMap = GetConditionMap();
                foreach (var pMapValue in conditionMap.Values)
                {
                    // Sums the eligible quantity under this entry; for example, 7 units against a
                    // per_order_limit of 3 gives t = 2 below.
                    float num = 0;
                    if (isCate)
                        num = orderProList.Where(orderPro => isOnSale(orderPro) && pMapValue.subset_cat_ids.Contains(orderPro?.CateId)).Sum(orderPro => orderPro.Num);
                    else
                        num = orderProList.Where(orderPro => isOnSale(orderPro) && pMapValue.id.Equals(orderPro?.SupplierId)).Sum(orderPro => orderPro.Num);

                    // Any entry below its limit skips the whole group.
                    if (num < pMapValue.per_order_limit)
                    {
                        next = false;
                        break;
                    }
                    var t = (int)Math.Floor(num / pMapValue.per_order_limit);
                    if (giftCount == 0)
                    {
                        giftCount = t;
                    }
                    else
                    {
                        if (giftCount > t) giftCount = t;
                    }
                }
                if (!next)
                {
                    continue;
                }
                foreach (var pMapValue in conditionMap.Values)
                {
                    // Materialized before splitting, so removing lines from orderProList inside
                    // the loop does not disturb it.
                    var list = isSupplier ? orderProList.Where(orderPro => isOnSale(orderPro) && pMapValue.id.Equals(orderPro?.SupplierId)).ToList() : orderProList.Where(orderPro => isOnSale(orderPro) && pMapValue.subset_cat_ids.Contains(orderPro.CateId)).ToList();
                    var num = giftCount * pMapValue.per_order_limit;
                    foreach (var pro in list.Where(pro => pro.Num > 1))
                    {
                        orderProList.Remove(pro);

                        for (var i = 0; i < pro.Num; i++)
                        {
                            var p = pro.Copy();
                            p.Num = 1;
                            orderProList.Add(p);
                        }
                    }
                    list = isSupplier ? orderProList.Where(orderPro => isOnSale(orderPro) && pMapValue.id.Equals(orderPro?.SupplierId)).ToList() : orderProList.Where(orderPro => isOnSale(orderPro) && pMapValue.subset_cat_ids.Contains(orderPro.CateId)).ToList();
                    foreach (var pro in list)
                    {
                        num -= pro.Num;
                        if (num < 0)
                        {
                            break;
                        }
                        pro.PromotionId = mPromotion.id;
                        if (pro.UseVipPrice()) pro.CancelVipPrice();
                    }
                }
                // Gift handling is the same as in setup's general path: add a gift line of
                // quantity × giftCount, then convert matching unclaimed order lines against it.
                foreach (var promotionPro in mGiftProMap.Get(group_id))
                {
                    ProPool.Get().FindProByCode(promotionPro.bar_code, result =>
                    {
                        if (!result.IsSucceed) return;
                        // change is set only inside a successful lookup callback, not when lines
                        // are stamped.
                        change = true;
                        var p = result.Data.ProList[0];
                        p.num = DecimalUtils.Format3(promotionPro.num * giftCount);
                        var op = new OrderPro(p) { PromotionId = mPromotion.id, IsGift = true, GiftFrom = "促销搭赠" };
                        OrderManager.Get().GetGiftPros().Add(op);

                        var list = orderProList.Where(pro => pro.PromotionId.IsEmpty() && pro.Barcode.NotEmpty() && !pro.IsGift && pro.ProId.Equals(promotionPro.proid) && Math.Abs(pro.Num - promotionPro.num) < 0.0001).ToList();
                        var giftOderProList = OrderManager.Get().GetGiftPros();
                        if (giftOderProList == null || giftOderProList.Count <= 0) return;
                        if (list == null || list.Count <= 0)
                        {
                            list = orderProList.Where(pro => pro.PromotionId.IsEmpty() && pro.Barcode.NotEmpty() && !pro.IsGift && pro.ProId.Equals(promotionPro.proid)).ToList();
                        }
                        foreach (var pro in list)
                        {
                            var isGift = false;
                            if (giftOderProList != null && giftOderProList.Count > 0)
                            {
                                foreach (var giftOrderPro in giftOderProList.Where(pro1 => pro1.ProId.Equals(pro.ProId) && pro1.Num >= pro.Num))
                                {
                                    isGift = true;
                                    giftOrderPro.Num -= pro.Num;
                                    if (giftOrderPro.Num <= 0)
                                    {
                                        if (giftOrderPro.Num < 0) isGift = false;
                                        giftOderProList.Remove(giftOrderPro);
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                isGift = false;
                            }
                            if (!isGift)
                            {
                                break;
                            }
                            pro.PromotionId = mPromotion.id;
                            pro.IsGift = true;
                            pro.GiftFrom = "促销搭赠";
                        }
                    });
                }
            }
            return change;
        }

        /// <summary>
        /// A trial returns the price unchanged, so this promotion reports no reduction per line.
        /// </summary>
        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        /// <summary>
        /// Decides whether an order line may count toward this promotion. Hand-priced, excepted,
        /// barcode-less and id-less lines are rejected first. For "product" conditions only proMap
        /// membership matters, and that test comes before the other-promotion check, so a line
        /// already stamped or flagged as a gift still qualifies there.
        /// </summary>
        private bool isOnSale(OrderPro pro)
        {
            if (pro.IsHandChangePrice)
                return false;              
            if (IsExcept(pro))
            { 
                return false;
            }
            if (pro.Barcode.IsEmpty())
                return false;
            if (pro.ProId.IsEmpty())
            {
                return false;
            }
            var checkType = GetConditionType();
            // 单品
            var is_product = checkType.Equals("product");
            if (is_product) {
                // Must match the key built in getProMap from proid plus getSkuNo().
                var key = pro.ProId + pro.StyleId;
                return getProMap().ContainsKey(key);
            }
            // Among discounted lines, only those whose DiscountFrom is "会员折扣" stay eligible.
            if (!TextUtils.isEmpty(pro.PromotionId) || (pro.IsDiscounted() && !pro.DiscountFrom.Equals("会员折扣")) || (pro.HasReduceOfPromotion()) || (pro.IsGift)) { // 已被其他促销活动, 则不可进入本活动
                return false;
            }

            // 非单品类促销活动
            string subjectId;

            // The subject id comes from the line field that matches the condition type; unknown
            // types get an empty id.
            switch (checkType)
            {
                case "category":
                    subjectId = pro.CateId;
                    break;
                case "supplier":
                    subjectId = pro.SupplierId;
                    break;
                case "brand":
                    subjectId = pro.BrandId;
                    break;
                default:
                    subjectId = "";
                    break;
            }
            var conditionMap = GetConditionMap();
            if (checkType.Equals("category"))
            {
                // Category conditions match against the subset_cat_ids list of every entry, not
                // against the map keys.
                return conditionMap.Values.Select(condition => condition.subset_cat_ids).Any(subsetCatIds => subsetCatIds != null && subsetCatIds.Contains(subjectId));
            }

            // Supplier, brand and other types look up the subject id directly as a condition key.
            return conditionMap != null && conditionMap.ContainsKey(subjectId);
        }

        /// <summary>
        /// Builds the proid plus getSkuNo() map on first use; a duplicate key keeps the last entry.
        /// When pro_condition is null the map stays empty, and because the cache check needs Count
        /// != 0, each call tries to build it again.
        /// </summary>
        public Map<String, PromotionPro> getProMap()
        {
            if (mProMap != null && mProMap.Count != 0) return mProMap;
            if (mProMap == null) mProMap = new Map<string, PromotionPro>();
            var proList = mPromotion.pro_condition;
            if (proList == null) return mProMap;
            foreach (var pro in proList)
            {
                mProMap.Put(pro.proid + pro.getSkuNo(), pro, KeyAlreadyExistAction.REPLACE);
            }
            return mProMap;
        }

        /// <summary>
        /// Resets both group maps and GroupIdList on every call, then returns with them empty when
        /// neither pro_result nor pro_condition has entries.
        /// </summary>
        public void SectionalizationPro() {
            mNeedBuyProMap = new Map<String, List<PromotionPro>>(); 
            mGiftProMap = new Map<String, List<PromotionPro>>();
            GroupIdList = new List<string>();
            if ((mPromotion?.pro_result == null || mPromotion.pro_result.Count <= 0) && (mPromotion?.pro_condition == null || mPromotion.pro_condition.Count <= 0))
                return;
            var resultPros = mPromotion.pro_result;
            var conditionPros = mPromotion.pro_condition;
            if (resultPros != null && resultPros.Count > 0) {
                foreach (var resultPro in resultPros)
                {
                    if (!mGiftProMap.ContainsKey(resultPro.group_id))
                    {
                        // The first gift product of a group creates its list and records the group
                        // id once, so GroupIdList holds no duplicates.
                        mGiftProMap.Put(resultPro.group_id, new List<PromotionPro>(), KeyAlreadyExistAction.REPLACE);
                        mGiftProMap.Get(resultPro.group_id).Add(resultPro);
                        GroupIdList.Add(resultPro.group_id);
                    }
                    else
                    {
                        mGiftProMap.Get(resultPro.group_id).Add(resultPro);
                    }
                }
            }
            if (conditionPros == null || conditionPros.Count <= 0) return;
            foreach (var condition in conditionPros)
            {
                if (!mNeedBuyProMap.ContainsKey(condition.group_id))
                {
                    // Condition groups are not added to GroupIdList, so a group with conditions
                    // but no gifts is never visited.
                    mNeedBuyProMap.Put(condition.group_id, new List<PromotionPro>(), KeyAlreadyExistAction.REPLACE);
                    mNeedBuyProMap.Get(condition.group_id).Add(condition);
                }
                else
                {
                    mNeedBuyProMap.Get(condition.group_id).Add(condition);
                }
            }
        }
    }
}
