/*
 * Applies a tiered fixed-price promotion to order lines and removes it again. GetProMap groups the
 * promotion's condition rows by product id plus SKU number, and isOnSale uses that map to admit
 * only lines that are not price-edited, gifts, already promoted or otherwise discounted. setup
 * compares the total eligible quantity with each key's tiers. It tags matching lines with the
 * promotion id and stores how far their price exceeds the tier price; cancelPromotion clears that
 * id and that gap.
 */
using System.Collections.Generic;
using System.Linq;
using Ride.module.order;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.promotion.promotionactivity.handler
{
    public class MassRetailPromotionHandler : PromotionHandler
    {
        public MassRetailPromotionHandler(PromotionActivity promotion) : base(promotion) { }
        
        private Map<string, List<PromotionPro>> mProMap;

        /// <summary>
        /// Returns true only if at least one line carried this promotion's id.
        /// </summary>
        public override bool cancelPromotion()
        {
            var isMassRetail = false;
            var pros = OrderManager.Get().GetPros();
            var promo = pros.Where(pro => !string.IsNullOrEmpty(pro.PromotionId) && pro.PromotionId.Equals(GetPromotionId()));
            foreach (var pro in promo)
            {
                pro.MassRetailDiffPrice = 0;
                pro.PromotionId = "";
                isMassRetail = true;
            }
            return isMassRetail;

        }

        public override bool setup()
        {

            if (mPromotion == null) return false;
            var isMassRetail = false;
            //条件key货号+款号  value pro
            GetProMap();
            //proMap中货号+款号
            if (mProMap == null || mProMap.Count <= 0) return false;

            var pros = OrderManager.Get().GetPros();


            // One total over all eligible lines, whatever their key, is compared with every tier.
            var totalNum = pros.Where(isOnSale).Sum(o => o.Num);
            foreach (var pro in pros)
            {
                //过滤已改价和已参加促销活动的商品
                if (!isOnSale(pro)) continue;

                var key = pro.ProId + pro.StyleId;

                //该商品所在促销活动的设置
                var promotionPros = mProMap.Get(key);

                //将该促销活动中设置的匹配商品按数量从大到小排序
                promotionPros.Sort((o1, o2) => o2.num.CompareTo(o1.num));

                //当前可参加活动的商品总数量
                var finalNum = totalNum;

                //将总件数与规定的件数进行对比
                //如等于或大于，则参加活动
                foreach (var aPro in pros.Select(o => new {pro = o, keys = o.ProId + o.StyleId}).Where(a => a.keys.Equals(key)).
                           Select(a => a.pro))
                {
                    if (!isOnSale(aPro)) continue;
                    // The tiers were sorted by num descending, so this picks the largest threshold
                    // the total reaches: thresholds 10 and 5 with a total of 7 pick the 5 row.
                    var proResult = promotionPros.FirstOrDefault(pro1 => finalNum >= pro1.num);
                    if (proResult == null)
                    {
                        continue;
                    }

                    // Tagging makes isOnSale reject the line, so each line is priced once. The gap
                    // stored next is Price minus the tier price trimmed to two decimals, floored
                    // at 0: price 100 and tier 90 give 10.
                    aPro.PromotionId = mPromotion.id;

                    //参加商品列表数据改变后，记录促销活动列表的差价
                    aPro.MassRetailDiffPrice = (float) TrialDiscount(aPro) - DecimalUtils.Trim(proResult.price, 2) > 0 ? (float) TrialDiscount(aPro) - DecimalUtils.Trim(proResult.price, 2) : 0;
                    isMassRetail = true;
                }
            }
            return isMassRetail;
        }

        private bool isOnSale(OrderPro pro)
        {
            if (pro.IsHandChangePrice) return false;
            if (pro.Barcode.IsEmpty()) return false;
            if (pro.ProId.IsEmpty()) return false;
            var key = pro.ProId + pro.StyleId;
            // The only discount a line may already carry is one whose DiscountFrom is the
            // member-discount label.
            return GetProMap().ContainsKey(key) && TextUtils.isEmpty(pro.PromotionId) && (!pro.IsDiscounted() || pro.DiscountFrom.Equals("会员折扣")) && !pro.HasReduceOfPromotion() && !pro.IsGift;
        }

        public Map<string, List<PromotionPro>> GetProMap()
        {
            mProMap = new Map<string, List<PromotionPro>>();
            var promotionPros = mPromotion.pro_condition;
            if (promotionPros == null || promotionPros.Count <= 0) return mProMap;
            foreach (var pro in promotionPros)
            {
                var key = pro.proid;
                // An empty sku_no becomes "0". Cart lines are looked up by ProId plus StyleId, so
                // they match only when StyleId equals this suffix.
                key += pro.sku_no.IsEmpty() ? "0" : pro.sku_no;
                if (!mProMap.ContainsKey(key))
                {
                    mProMap.Put(key, new List<PromotionPro>(), KeyAlreadyExistAction.REPLACE);
                    mProMap.Get(key).Add(pro);
                }
                else
                {
                    mProMap.Get(key).Add(pro);
                }
            }
            return mProMap;
        }
        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }
    }
}
