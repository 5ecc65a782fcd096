/*
 * Paged stock adjustment list. result carries total, page size, current and last page numbers, and
 * one page of StockEdit documents. Every StockEdit field arrives as a string, so callers parse
 * numbers before using them.
 */
using Ride.module.product.model;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class GetStockEditListResult : Ride.net.Result.BaseResult
    {
        public StockEditList result { get; set; }
    }

    public class StockEditList
    {
        /// <summary>
        /// Paging counts are typed as int, while every StockEdit field is a string.
        /// </summary>
        public int total { get; set; }
        public int per_page { get; set; }
        public int current_page { get; set; }
        public int last_page { get; set; }
        public List<StockEdit> data { get; set; }
    }

    public class StockEdit
    {
        public string id { get; set; }
        public string company_id { get; set; }
        public string shop_id { get; set; }
        public string no { get; set; }
        /// <summary>
        /// Text amount; parse it before summing or comparing.
        /// </summary>
        public string document_amount { get; set; }
        public string type { get; set; }
        public string stock_update_type { get; set; }
        public string warehouse_id { get; set; }
        public string op_user_id { get; set; }
        public string op_user_name { get; set; }
        public string status { get; set; }
        public string check_time { get; set; }
        public string check_user_id { get; set; }
        public string check_user_name { get; set; }
        public string reason { get; set; }
        public string remark { get; set; }
        public string range { get; set; }
        public string left_num { get; set; }
        public string warn_left { get; set; }
        public string leak_clear_zero { get; set; }
        public string source { get; set; }
        public string diff_order { get; set; }
        /// <summary>
        /// Creation time is kept as a string like every other field here.
        /// </summary>
        public string create_time { get; set; }
    }
}
