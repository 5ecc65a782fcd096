/*
 * Response wrapper holding only a string result; it runs no task itself.
 */
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.util;

namespace Ride.net.result
{
    /// <summary>
    /// 显示商品权益任务
    /// </summary>

    public class QueryRightsProductResult : Ride.net.Result.BaseResult
    {
        public string result { get; set; }
    }
}
