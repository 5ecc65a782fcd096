/*
 * Models a paged stock query reply: result.list.data holds the products, with current_page and
 * last_page for paging.
 */
using Ride.net.Result;
using System.Collections.Generic;
using Ride.module.product.model;

namespace Ride.net.result
{
    public class StockInquiryResult : BaseResult
    {
        public StockInfo result { get; set; }
    }

    public class StockInfo
    {
        public Stock list { get; set; }
    }

    public class Stock
    {
        public List<Product> data { get; set; }

        public int last_page { get; set; }

        public int current_page { get; set; }
    }
}
