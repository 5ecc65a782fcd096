/*
 * A reply whose result is a flat list of Cate records.
 */
using Ride.net.Result;
using Ride.module.product.model;
using System.Collections.Generic;


namespace Ride.net.result
{
    public class GetProCateResult : BaseResult
    {
        public List<Cate> result { get; set; }
    }
}
