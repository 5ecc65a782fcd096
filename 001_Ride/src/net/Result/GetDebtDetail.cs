/*
 * Debt records arrive under list. IsSelected is a plain flag beside the string fields, so each
 * record can hold its own selection state.
 */
using Ride.net.Result;
using System.Collections.Generic;


namespace Ride.net.result
{
    public class GetDebtDetailListResult : BaseResult
    {
        public List<Ride.net.result.DebtDetail> list { get; set; }
    }

    public class DebtDetail
    {
        public string id { get; set; }
        public string no { get; set; }
        public string price { get; set; }
        public string create_time { get; set; }

        //是否被选中
        public bool IsSelected { get; set; }

    }
}
