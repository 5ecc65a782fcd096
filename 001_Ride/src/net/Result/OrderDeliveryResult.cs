/*
 * Response wrapper whose capitalized List property holds OrderDelivery records.
 */
using Ride.module.order.model;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class OrderDeliveryResult : Ride.net.Result.BaseResult
    {
        public List<OrderDelivery> List { get; set; }
    }
}
