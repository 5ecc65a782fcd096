/*
 * One entry of an activity's condition list; isOnSale looks it up by id and, for categories, also
 * searches subset_cat_ids.
 */
using System.Collections.Generic;

namespace Ride.module.promotion.promotionactivity
{
    public class PromotionCondition
    {
        public string id { get; set; }
        public string discount_rate { get; set; }
        public float per_order_limit { get; set; }
        public List<string> subset_cat_ids { get; set; }
    }
}
