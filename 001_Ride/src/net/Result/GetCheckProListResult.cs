/*
 * Response wrapper whose result property holds a deserialized list of CheckPro items.
 */
using Newtonsoft.Json;
using Ride.module.product.model;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class GetCheckProListResult : Ride.net.Result.BaseResult
    {
        public List<CheckPro> result { get; set; }
    }
}
