using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Ride.util;

namespace Ride.module.product.model
{
    /// <summary>
    /// Product as the server sends it and as the local stores keep it (JSON). Prices, quantities
    /// and stock are strings. type is "普通" or "散称" (weighed).
    /// </summary>
    public class Product
    {
        public int id { get; set; }
        public string proid { get; set; }
        public string no { get; set; }
        public string name { get; set; }
        public string cn_py { get; set; }
        public string bar_code { get; set; }
        public string sku_no { get; set; }
        public string serial_num { get; set; }
        public string type { get; set; }
        public string business_type { get; set; }
        public string cate_id { get; set; }
        public string brand_id { get; set; }
        public string spe { get; set; }
        public string unit_name { get; set; }
        public string pic_url { get; set; }
        public string remark { get; set; }
        public string price { get; set; }
        public List<VipPrice> vip_price { get; set; }
        public string cost_price { get; set; }
        public string average_cost_price { get; set; }
        public string allow_discount { get; set; }
        public string is_current_prices { get; set; }
        public string curr_stock { get; set; }
        public string stock_sum { get; set; }
        public string stock_bottom { get; set; }
        public string qgp { get; set; }
        public string overdue_warn_days { get; set; }
        public string produce_date { get; set; }
        public string expire_date { get; set; }
        public string create_time { get; set; }
        public string supplier_id { get; set; }
        public string supplier_no { get; set; }
        public string supplier_name { get; set; }
        public bool is_refund_pro { get; set; }
        public bool deprecated { get; set; }

        /// <summary>
        /// Quantity of an order line; a weighed product from a scale code also gets its code in
        /// loose_bar_code and, when the code carries the amount, that amount in total_price.
        /// </summary>
        public string num { get; set; }
        public float total_price { get; set; }
        public string total_receivable_amount { get; set; }
        public bool is_loose { get; set; }
        public string loose_bar_code { get; set; }
        public bool intercept_promotion { get; set; }

        /// <summary>
        /// Discount rate of the line, 1 meaning none.
        /// </summary>
        public float discount { get; set; } = 1.0f;
        public string discount_from { get; set; } = "未打折";

        /// <summary>
        /// Stock screens (batch intake, adjustment, counting): the quantity taken in, moved or
        /// counted, and the purchase price, which is the cost price until one is typed. Both are
        /// kept in the JSON their DAOs store.
        /// </summary>
        public string ChangeNum { get; set; } = "1";
        private string costPrice;
        public string CostPrice
        {
            get => costPrice ?? cost_price;
            set => costPrice = value;
        }

        /// <summary>
        /// Direction of a stock adjustment: out takes ChangeNum off the stock, in adds it.
        /// </summary>
        public bool IsOutbound { get; set; }
        public bool IsSelected { get; set; }

        public string UIAmount => DecimalUtils.Format3(ChangeNum);
        public string ChangeTotailPrice => DecimalUtils.Format(DecimalUtils.Trim(CostPrice, 2) * DecimalUtils.Trim(ChangeNum, 3));
        public string UINewCurrStock => DecimalUtils.Format3(IsOutbound
            ? DecimalUtils.Trim(curr_stock, 3) - DecimalUtils.Trim(ChangeNum, 3)
            : DecimalUtils.Trim(curr_stock, 3) + DecimalUtils.Trim(ChangeNum, 3));

        /// <summary>
        /// Member price on price tags: the first member price, unless one was typed for the tag.
        /// Null when there is none, so the tag falls back to the retail price.
        /// </summary>
        private string uiVipPrice;
        [JsonIgnore]
        public string UIVipPrice
        {
            get => uiVipPrice ?? (vip_price != null && vip_price.Count > 0 ? DecimalUtils.Format(vip_price[0].price) : null);
            set => uiVipPrice = value;
        }

        /// <summary>
        /// The pool hands out copies, which callers change freely; the member prices are copied
        /// too, so no change reaches the pooled product.
        /// </summary>
        public Product Copy()
        {
            var copy = (Product)MemberwiseClone();
            copy.vip_price = vip_price?.Select(vipPrice => vipPrice.Copy()).ToList();
            return copy;
        }
    }
}
