/*
 * A paged reply of PurchaseOrder rows under result.data, with total, per_page, current_page and
 * last_page as ints.
 */
using Ride.net.Result;
using System.Collections.Generic;


namespace Ride.net.result
{
    public class GetPurchaseOrderListResult : BaseResult
    {

        public PurchaseOrderList result { get; set; }
    }

    public class PurchaseOrderList
    {
        public int total { get; set; }
        public int per_page { get; set; }
        public int current_page { get; set; }
        public int last_page { get; set; }
        public List<PurchaseOrder> data { get; set; }
    }
}
