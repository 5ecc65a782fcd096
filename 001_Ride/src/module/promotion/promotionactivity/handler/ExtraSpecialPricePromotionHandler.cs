/*
 * Applies an extra special price to products whose total quantity in the order exceeds a required
 * number, recording the saving as ExtraSpecialDiffPrice on each line rather than changing Price.
 * setup groups order lines by ProId, matches them against the promotion's product rules,
 * optionally keeps the first required units at full price by splitting a line, and then recounts
 * the order's discount. cancelPromotion clears the tags and restores OriginalPrice before merging
 * lines again, and TrialDiscount leaves prices unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.order;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.promotion.promotionactivity.handler
{
    public class ExtraSpecialPricePromotionHandler : PromotionHandler
    {
        /// <summary>
        /// Product rules taken from the promotion's pro_result at construction.
        /// </summary>
        private List<PromotionPro> promotionProList { set; get; }
        public ExtraSpecialPricePromotionHandler(PromotionActivity promotion) : base(promotion)
        {
            if (promotionProList == null)
            {
                List<PromotionPro> promotionProList;
                this.promotionProList = promotionProList = mPromotion.pro_result;
            }
        }

        public override bool cancelPromotion()
        {
            bool isDiscounted = false;
            List<OrderPro> pros = OrderManager.Get().GetPros();
            foreach (OrderPro pro in pros.Where(pro =>
                !string.IsNullOrEmpty(pro.PromotionId) && pro.PromotionId.Equals(GetPromotionId())))
            {
                isDiscounted = true;
                pro.PromotionId = "";
                pro.ExtraSpecialDiffPrice = 0;
                pro.Price = pro.OriginalPrice;
                pro.RemoveAttachValue("tip");
            }
            // Lines split by setup are merged and re-sorted only when something was undone.
            if (isDiscounted)
            {
                OrderManager.Get().MergeAndResortPros(true, true);
            }
            return isDiscounted;
        }

        public override bool setup()
        {
            var mPromotion = this.mPromotion;
            if (mPromotion == null)
                return false;
            bool isDiscounted = false;
            List<OrderPro> pros = OrderManager.Get().GetPros();
            // Iterates a snapshot so copies appended to pros during splitting are not themselves
            // visited.
            List<OrderPro> orderProList = new List<OrderPro>(pros);
            List<string> proIds = new List<string>();

            // proIds makes each product id processed once, even when it appears on several lines.
            foreach (var orderPro in orderProList.Where(orderPro=> isOnSale(orderPro) && !proIds.Contains(orderPro.ProId)))
            {

                proIds.Add(orderPro.ProId);
                // A rule applies only when the summed Num of all lines of that product is strictly
                // greater than need_num: with need_num 2, a total of 2 gets nothing and 3
                // qualifies.
                foreach (var promotionPro in promotionProList
                    .Where(promotionPro => promotionPro.proid.Equals(orderPro.ProId))
                    .Select(promotionPro => new
                    {
                        promotionPro,
                        num = orderProList.Where(pro => pro.ProId.Equals(orderPro.ProId)).Sum(pro => pro.Num),
                    }).Where(a => a.num > a.promotionPro.need_num).Select(a => a.promotionPro))
                {
                    isDiscounted = true;
                    bool extraSpecialSaleType = mPromotion.ExtraSpecialPriceSaleType();
                    var proList = orderProList.Where(p => p.ProId.Equals(promotionPro.proid)).ToList();
                    // In this sale type the first need_num units stay at the normal price and only
                    // units beyond them get the special price.
                    if (extraSpecialSaleType)
                    {
                        float needNum = promotionPro.need_num;
                        List<OrderPro> tmpProList = new List<OrderPro>(proList);

                        if (needNum > 0)
                        {
                            foreach (OrderPro pro in tmpProList)
                            {
                                // Lines are consumed in order; when a line holds more than is
                                // still needed, it keeps the needed part and a copy with the
                                // excess joins pros and proList. Example: need_num 2 and one line
                                // of 5 give a full-price line of 2 and a copy of 3.
                                needNum -= pro.Num;
                                if (needNum < 0)//需求数量小于产品数量
                                {
                                    OrderPro proCopy = pro.Copy();
                                    pro.Num += needNum; //num = 总数 - 需求数量
                                    proCopy.Num = -needNum;
                                    proList.Remove(pro);
                                    proList.Add(proCopy);
                                    pros.Add(proCopy);
                                    break;
                                }

                                proList.Remove(pro);
                                if (needNum <= 0)//计算完需求后跳出
                                {
                                    break;
                                }
                            }
                        }


                        foreach (OrderPro pro in proList)
                        {
                            pro.PromotionId = mPromotion.id;
                            // The saving is price minus special price, floored at 0, so a special
                            // price of 12 on a price of 10 records 0.
                            pro.ExtraSpecialDiffPrice =
                                pro.Price - promotionPro.special_price < 0 ? 0 : pro.Price - promotionPro.special_price;
                        }
                    }
                    else
                    {
                        // Otherwise every line of the product gets the special price.
                        foreach (OrderPro pro in proList)
                        {
                            pro.PromotionId = mPromotion.id;
                            pro.ExtraSpecialDiffPrice =
                                pro.Price - promotionPro.special_price < 0 ? 0 : pro.Price - promotionPro.special_price;
                        }
                    }
                }

            }

            if (!isDiscounted)
                return false;

            // The order's discount is recounted and flagged only when at least one rule applied.
            OrderManager.Get().GetOrder().recountDiscountPrice();
            OrderManager.Get().GetOrder().SetIsDiscount(true);
            return true;
        }

        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        /// <summary>
        /// Besides the shared exclusions, a line must carry no promotion id, no existing discount
        /// and no not-discountable mark, and must not be a gift.
        /// </summary>
        private bool isOnSale(OrderPro pro)
        {
            if (pro.IsHandChangePrice)
                return false;

            if (IsExcept(pro))//是否使用排除商品
                return false;
            if (pro.ProId.IsEmpty())
                return false;

            if (!TextUtils.isEmpty(pro.PromotionId) || pro.HasDiscounts() || pro.IsUnDiscount())
                return false;

            return !pro.IsGift;
        }
    }
}
