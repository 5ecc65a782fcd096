/*
 * Data shapes for promotion plans as they are serialized to JSON and cached by PromotionUtils. A
 * PromotionPlan carries a time window and its list of PromotionPlanPro entries, each pairing a
 * product key with a promotional price.
 */
using System.Collections.Generic;
using Ride.module.product.model;
using Ride.module.promotion.promotionactivity;

namespace Ride.module.promotion.promotionplan
{

    public class PromotionPlan
    {
        public int id
        {
            get;
            set;
        }
        public string no
        {
            get; set;
        }
        /// <summary>
        /// Plans built from promotion activities in PromotionUtils overwrite this default with a
        /// different type label.
        /// </summary>
        public string type
        {
            get; set;
        } = "促销特价";
        /// <summary>
        /// The lookups in PromotionUtils compare this and end_time against
        /// DateUtils.getTimeStampSeconds, so both are Unix seconds.
        /// </summary>
        public long start_time
        {
            get; set;
        }
        public long end_time
        {
            get; set;
        }
        public List<PromotionPlanPro> product_list
        {
            get; set;
        }
    }

    public class PromotionPlanPro
    {
        public int id
        {
            get;
            set;
        }
        public string promotion_no
        {
            get;
            set;
        }
        /// <summary>
        /// The lookups match this key in the form proid plus "|" plus the sku number; a sku of "0"
        /// or empty leaves only "proid|".
        /// </summary>
        public string product_id
        {
            get;
            set;
        }
        public double original_price
        {
            get;
            set;
        }
        public double price
        {
            get;
            set;
        }
        public double discount
        {
            get;
            set;
        }
        public string create_time
        {
            get;
            set;
        }
        public string return_rate
        {
            get;
            set;
        }
    }
}
