/*
 * Supplier list response with a display string per supplier.
 */
using System.Collections.Generic;

namespace Ride.net.result
{
    public class GetSupplierResult : Ride.net.Result.BaseResult
    {
        public List<SupplierInfo> result { get; set; }
    }
    public class SupplierInfo
    {
        public string id { get; set; }
        public string no { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Joins number and name with a tab; no "01" and name "A" give "01\tA".
        /// </summary>
        public string UIIofo => no + "\t" + name;
    }
}
