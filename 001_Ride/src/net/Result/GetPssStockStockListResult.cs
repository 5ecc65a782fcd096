/*
 * A paged product reply: result carries int paging counts and the current page's Product rows in
 * data.
 */
using System.Collections.Generic;

namespace Ride.net.result
{
    public class GetPssStockStockListResult :Ride.net.Result.BaseResult
    {
        public PssStockStockList result { get; set; }
    }

    public class PssStockStockList
    {
        public int total { get; set; }
        public int per_page { get; set; }
        public int current_page { get; set; }
        public int last_page { get; set; }
        public List<Ride.module.product.model.Product> data { get; set; }
    }

      
}
