/*
 * Plain data for one coupon entry of an activity, read through PromotionActivity.GetCoupon from
 * the activity's coupon JSON.
 */
namespace Ride.module.promotion.promotionactivity
{
    public class PromotionCoupon
    {

        public float full { get; set; }
        public float price{ get; set; }
        public string coupon_id { get; set; }
        public string title { get; set; }
        public string name { get; set; }

    }
}
