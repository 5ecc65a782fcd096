/*
 * Describes one product entry of a promotion and matches it to an order item by product id and sku
 * number, where a missing sku number counts as "0".
 */
using Ride.module.order.model;

namespace Ride.module.promotion.promotionactivity
{
    //促销商品
    public class PromotionPro
    {
        public PromotionPro() {
            // type starts as 普通 until a value is assigned.
            this.type = "普通";
        }

        //商品id
        public string proid { get; set; }
        //商品款号
        public string sku_no { get; set; }
        public string bar_code { get; set; }
        public string name { get; set; }
        //折上折商品的优惠价格
        //特价活动指定的价格
        public string discount { get; set; }
        public string price { get; set; }
        public string bonus { get; set; }
        public string status { get; set; }
        public float num { get; set; }
        //满减、特价、折上折、满减、满赠
        public float need_num { get; set; }
        public string team { get; set; }
        public float special_price { get; set; }
        public string activity_id { get; set; }
        public string specification { get; set; }
        public string product_name { get; set; }
        public string create_time { get; set; }
        public string unit_name { get; set; }
        public string id { get; set; }
        public string group_id { get; set; }
        public float per_order_limit { get; set; }
        public int is_fixed { get; set; }
        public string type { get; set; }

        public bool equals(OrderPro pro) 
        {
            string v = getSkuNo();
            // Both parts must match exactly: proid against ProId, and the sku number against
            // StyleId.
            return proid.Equals(pro.ProId) && v.Equals(pro.StyleId);
        }

        public string getSkuNo() {
            if (string.IsNullOrEmpty(sku_no))
            {
                // Writing "0" back makes the default stick, so the id strings built in
                // PromotionManager use "0" as well.
                sku_no = "0";
            }
            return sku_no;
        }

        public bool enable() {
            // Only the exact status 启用 counts as enabled; a null or empty status is disabled.
            return !string.IsNullOrEmpty(status) && status.Equals("启用");
        }
    }
}
