/*
 * Paged response for multi-barcode product relations. The nested Result holds total, page size,
 * current and last page numbers, plus one page of items.
 */
using Ride.module.product.model;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class MultiBarcodeProRelationListResult : Ride.net.Result.BaseResult
    {
        public Result result { get; set; }
        /// <summary>
        /// Inside this class, Result means this nested type, not the namespace-level Result class.
        /// </summary>
        public class Result
        {
            public int total { get; set; }
            public int per_page { get; set; }
            public int current_page { get; set; }
            public int last_page { get; set; }
            public List<MultiBarcodeProRelation> data { get; set; }
        }
    }
}
