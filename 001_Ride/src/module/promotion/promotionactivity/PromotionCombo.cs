/*
 * Describes one combination within a combo promotion: its name, count, price and product list.
 * getProMap builds a lookup keyed by product id plus SKU number once, and getFixedProId returns
 * the key of the item marked fixed.
 */
using Ride.util;
using System.Collections.Generic;
using System.Linq;

namespace Ride.module.promotion.promotionactivity
{
    public class PromotionCombo
    {
        /// <summary>
        /// Built on the first getProMap call and then reused, so later changes to product_list are
        /// not reflected; duplicate keys keep the last product.
        /// </summary>
        private Map<string, PromotionPro> mProMap;
        public string combination_id { get; set; }
        public string combination_name { get; set; }
        public string combination_count { get; set; }
        public string combination_price { get; set; }
        public List<PromotionPro> product_list { get; set; }
        public string getComboName()
        {
            return combination_name ?? "";
        }
        public float getComboPrice()
        {
            return DecimalUtils.Trim(combination_price);
        }
        public Map<string, PromotionPro> getProMap()
        {
            if (mProMap == null)
            {
                mProMap = new Map<string, PromotionPro>();
                if (product_list != null)
                    foreach (PromotionPro pro in product_list)
                        mProMap.Put(pro.proid + pro.getSkuNo(), pro, KeyAlreadyExistAction.REPLACE);
            }
            return mProMap;
        }
        /// <summary>
        /// 是否有1条组合是固定
        /// </summary>
        public string getFixedProId()
        {
            if (product_list == null) return "";
            // Returns the first product with is_fixed equal to 1, in the same id-plus-SKU form as
            // the map keys, or "" when none is fixed.
            foreach (var pro in product_list.Where(pro => pro.is_fixed == 1))
                return pro.proid + pro.getSkuNo();
            return "";
        }
    }
}
