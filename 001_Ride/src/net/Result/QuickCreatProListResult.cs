/*
 * Quick product creation lookup response. result is a single object, not a list, holding barcode,
 * category, cost and sale prices, name, specification and unit, all as strings.
 */
using Newtonsoft.Json;
using Ride.module.product.model;
using System;

namespace Ride.net.result
{
    public class GetQuickCreatProListResult : Ride.net.Result.BaseResult
    {
        public GetQuickCreatProList result { get; set; }
    }
    public class GetQuickCreatProList
    {
        /// <summary>
        /// 条码
        /// </summary>
        public String bar_code { get; set; }
        public String cate_id { get; set; }
        public String cate_name { get; set; }
        public String cost_price { get; set; }
        public String name { get; set; }
        public String price { get; set; }
        public String specification { get; set; }
        public String unit_name { get; set; }

    }
}
