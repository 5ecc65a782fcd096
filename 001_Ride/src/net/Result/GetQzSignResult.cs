/*
 * Holds one dining_hall_id string and does not inherit BaseResult.
 */
using System;

namespace Ride.net.result
{
    public class GetQzSignResult
    {
        public String dining_hall_id { get; set; }
    }
}
