/*
 * Keeps one shared set of promotion plans in memory, backed by a single JSON row in the promotion
 * plan table. replace(List<PromotionPlan>) overwrites both the cache and the row. getPromotionList
 * lazy-loads the row on first use and collapses any extra rows into one. The lookup methods scan
 * the plans for one whose window contains the current second and whose product key matches the
 * product. They return that plan's price, or -1 when no promotion applies. The activity overload
 * of replace only converts activities and leaves the cache and table untouched.
 */
using System.Collections.Generic;
using System.Linq;
using Ride.module.database.dbhelper;
using Ride.module.database.tablemodel;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.promotion.promotionactivity;
using Ride.module.shop;
using Ride.util;

namespace Ride.module.promotion.promotionplan
{
    public class PromotionUtils
    {
        /// <summary>
        /// Eager singleton; get() always returns this same instance, so every caller shares
        /// mListPromotion.
        /// </summary>
        private static PromotionUtils sInstance = new PromotionUtils();

        /// <summary>
        /// Null means the table has not been read yet. After the first getPromotionList or replace
        /// it is never null again.
        /// </summary>
        private  List<PromotionPlan>     mListPromotion;
        public static PromotionUtils get()
        {
            return sInstance;
        }
        private PromotionUtils() {}

        /// <summary>
        /// A null or empty list is stored as an empty list, so an empty plan set is still written
        /// to the table rather than skipped.
        /// </summary>
        public void replace(List<PromotionPlan> list)
        {
            if (list == null || list.Count <= 0)
                list = new List<PromotionPlan>();
            mListPromotion = list;
            Dao().Update(new PromotionPlanTableModel(JsonUtils.ToJson(list)));
        }

        /// <summary>
        /// Converts activities into plans with the activity id as both number and parsed int. It
        /// returns them without caching or saving; the caller must pass the result to the other
        /// replace overload to make it effective.
        /// </summary>
        public List<PromotionPlan> replace(List<PromotionActivity> list)
        {
            List<PromotionPlan> newList = list.Select(promotion => new PromotionPlan
            {
                id = DecimalUtils.ParseInt(promotion.id),
                no = promotion.id,
                start_time = promotion.timelimit.start_time,
                end_time = promotion.timelimit.end_time,
                product_list = getPlanPros(promotion.pro_result),
                type = "特价活动"
            }).ToList();
            return newList;
        }

        private List<PromotionPlanPro> getPlanPros(List<PromotionPro> pro_result)
        {
            List<PromotionPlanPro> list = new List<PromotionPlanPro>();
            if (pro_result == null || pro_result.Count <= 0)
                return list;
            foreach (PromotionPro res in pro_result)
            {
                // Only items of the loose-weight type become plan products; every other item type
                // is dropped from the plan.
                if (!res.type.Equals("散称"))
                    continue;
                // Builds the shared product key. For example, proid "123" with sku_no "A1" gives
                // "123|A1", while sku_no "0" gives "123|".
                string product_id = res.proid + "|";
                if (!string.IsNullOrEmpty(res.sku_no) && !res.sku_no.Equals("0"))
                    product_id += res.sku_no;

                PromotionPlanPro planPro = new PromotionPlanPro
                {
                    product_id = product_id,
                    price = DecimalUtils.Trim(res.price, 2)
                };
                list.Add(planPro);
            }
            return list;
        }

        /// <summary>
        /// Returns the cached list directly once loaded, so later table changes are seen only
        /// through replace.
        /// </summary>
        public List<PromotionPlan> getPromotionList()
        {
            if (mListPromotion != null)
                return mListPromotion;
            mListPromotion = new List<PromotionPlan>();
            var list = Dao().Query();
            // A null query result still leaves an empty cached list, so the table is not read
            // again.
            if (list == null)
                return mListPromotion;
            if (list.Count > 0)
            {
                var lp = JsonUtils.FromJson<List<PromotionPlan>>(list[0].content);
                if (lp != null)
                    mListPromotion.AddRange(lp);
            }
            // With zero or one row nothing more is done. With several rows only the first row's
            // plans are kept: all rows are deleted and one merged row is rewritten, leaving a
            // single row for the next load.
            if (list.Count <= 1)
                return mListPromotion;
            Dao().DeleteAll();
            Dao().Update(new PromotionPlanTableModel(JsonUtils.ToJson(mListPromotion)));
            return mListPromotion;
        }

        /// <summary>
        /// Returns the price of the first matching product in the first active plan, checked in
        /// list order, whether or not it is below the product's own price. It returns -1 when
        /// nothing matches.
        /// </summary>
        public float ZeroPriceCasualGood(Product pro)
        {
            //散称促销活动
            long currentTime = DateUtils.getTimeStampSeconds();
            var  list        = getPromotionList();
            if (list == null || list.Count == 0)//没有促销活动
                return -1;
            //处理促销
            foreach (var res in list)
            {
                var resProList = res.product_list;
                // Both bounds are strict, so at exactly start_time or end_time the plan counts as
                // inactive. The two else branches below only skip plans outside the window.
                if (res.start_time < currentTime && currentTime < res.end_time)
                {
                    //监测该商品是不是在促销特价的范围内
                    foreach (var proList in resProList)
                    {
                        string product_id = pro.proid + "|";
                        if (!string.IsNullOrEmpty(pro.sku_no) && !pro.sku_no.Equals("0"))
                            product_id += pro.sku_no;
                        if (product_id.Equals(proList.product_id))
                        {
                            return (float)proList.price;
                        }
                    }
                }
                else if (currentTime > res.end_time)
                {
                    continue;
                }
                else if (currentTime < res.start_time)
                {
                    continue;
                }
            }
            return -1;
        }

        /// <summary>
        /// Unlike ZeroPriceCasualGood, it accepts a match only when the promotional price undercuts
        /// the product price.
        /// </summary>
        public float onSale(Product pro)
        {
            long currentTime = DateUtils.getTimeStampSeconds();
            var list = getPromotionList();
            if (list == null || list.Count == 0)
                return -1;
            //处理促销
            foreach (var res in list)
            {
                var resProList = res.product_list;
                if (res.start_time < currentTime && currentTime < res.end_time)
                {
                    //监测该商品是不是在促销特价的范围内
                    foreach (var proList in resProList)
                    {
                        string product_id = pro.proid + "|";
                        if (!string.IsNullOrEmpty(pro.sku_no) && !pro.sku_no.Equals("0"))
                            product_id += pro.sku_no;
                        if (!product_id.Equals(proList.product_id))
                            continue;

                        // The comparison uses the product price trimmed to two places. A plan
                        // price that is equal or higher does not end the search; later products
                        // and plans are still checked.
                        if (proList.price.CompareTo(DecimalUtils.Trim(pro.price, 2)) < 0)
                        {
                            // When the special promotion scale setting is on and PromotionManager
                            // reports this product as already in a special-price activity, the
                            // method returns -1 at once. It does not try the remaining plans.
                            if (ShopConfigUtils.Get().GetSpecialPromotionscale() &&
                                PromotionManager.Get().IsParticipationmSpecialPriceAndPromotionSpecialPrice(proList.product_id, res.type))
                            {
                                return -1;
                            }
                            else
                            {
                                return (float)proList.price;
                            }

                        }
                    }
                }
                else if (currentTime > res.end_time)
                {
                    continue;
                }
                else if (currentTime < res.start_time)
                {
                    continue;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search as the Product overload, but on a match it also writes the discount and plan
        /// number onto the order line.
        /// </summary>
        public float onSale(OrderPro pro)
        {
            long currentTime = DateUtils.getTimeStampSeconds();
            var  list        = getPromotionList();
            if (list == null || list.Count == 0)
                return -1;
            //处理促销
            foreach (var res in list)
            {
                var resProList = res.product_list;
                if (res.start_time < currentTime && currentTime < res.end_time)
                {
                    //监测该商品是不是在促销特价的范围内
                    foreach (var proList in resProList)
                    {
                        string product_id = pro.ProId + "|";
                        if (!string.IsNullOrEmpty(pro.StyleId) && !pro.StyleId.Equals("0"))
                            product_id += pro.StyleId;
                        if (!product_id.Equals(proList.product_id))
                            continue;
                        float price = DecimalUtils.Trim(proList.price, 2);
                        // The plan price is trimmed before comparing, and the line's Price is
                        // compared as stored, untrimmed.
                        if (price.CompareTo(pro.Price) < 0)
                        {

                            // This overload checks the plan's own type against the special
                            // activity label instead of asking PromotionManager.
                            if (ShopConfigUtils.Get().GetSpecialPromotionscale() && res.type.Equals("特价活动"))
                            {
                                return -1;
                            }
                            else
                            {
                                // Records the saving per unit. For example, Price 10 and plan
                                // price 8.5 store 1.5 and this plan's number.
                                pro.PromotionDiffPrice = pro.Price - price;
                                pro.PromotionPlanNo = res.no;
                                return price;
                            }
                        }
                    }
                }
                else if (currentTime > res.end_time)
                {
                    continue;
                }
                else if (currentTime < res.start_time)
                {
                    continue;
                }
            }
            return -1;
        }


        private PromotionPlanDao Dao()
        {
          return  DaoManager.Get().PromotionPlanDao();
        }
       
    }
}
