/*
 * Detail response for a goods transfer order. result holds one record with source and target
 * shops, operator, checker and receiver, and send and receive status. It also carries prices,
 * supplier and discount fields, and the product lines in prolist. Every scalar field is a string,
 * so prices and rates must be parsed before any arithmetic.
 */
using Ride.module.product.model;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class GetTransferGoodsOrderDetailResult : Ride.net.Result.BaseResult
    {
        public TransferGoodsOrderDetail result { get; set; }
    }
    public class TransferGoodsOrderDetail
    {
        public string id { get; set; }
        public string company_id { get; set; }
        /// <summary>
        /// Pairs with to_shop_name and from_shop_name further down.
        /// </summary>
        public string to_shop_id { get; set; }
        public string from_shop_id { get; set; }
        public string no { get; set; }
        public string type { get; set; }
        public string check_time { get; set; }
        public string op_user_id { get; set; }
        public string op_user_name { get; set; }
        public string check_user_id { get; set; }
        public string check_user_name { get; set; }
        public string status { get; set; }
        public string receive_user_id { get; set; }
        public string receive_user_name { get; set; }
        public string send_status { get; set; }
        public string receive_status { get; set; }
        public string warehouse_id { get; set; }
        public string remark { get; set; }
        public string relation_no { get; set; }
        public string create_time { get; set; }
        /// <summary>
        /// Text price, like sum_price below.
        /// </summary>
        public string order_price { get; set; }
        public string unite_discount { get; set; }
        public string receive_time { get; set; }
        public string reconciliation_status { get; set; }
        public string print_times { get; set; }
        public string to_shop_name { get; set; }
        public string from_shop_name { get; set; }
        public string supplier_id { get; set; }
        public string supplier_no { get; set; }
        public string supplier_name { get; set; }
        public string sum_price { get; set; }
        public string arrival_rate { get; set; }
        public string settle_flag { get; set; }
        public string source { get; set; }
        public string quote_num { get; set; }
        public string quote_no { get; set; }
        public string discount_type { get; set; }
        /// <summary>
        /// Defaults to "1", so a JSON body without this key leaves a rate of "1" rather than null.
        /// An explicit null value in the JSON still overwrites it under default deserialization.
        /// </summary>
        public string discount_rate { get; set; } = "1";
        /// <summary>
        /// Line items reuse the shared Product model.
        /// </summary>
        public List<Product> prolist { get; set; }
    }
}
