/*
 * Response shapes for online orders. They cover a paged list with total pages and pay methods, and
 * one order's detail with cancel reasons and print data. A one-click listing splits orders into
 * third-party, dinner and delivery parts, and a separate wrapper holds a list of unprinted
 * numbers.
 */
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.util;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class OneClickToOrderResult : Ride.net.Result.BaseResult
    {
        /// <summary>
        /// third_detail and delivery_detail share the ThirdOrDelivery type.
        /// </summary>
        public List<ThirdOrDelivery> third_detail { get; set; }
        public List<Dinner> dinner_detail { get; set; }
        public List<ThirdOrDelivery> delivery_detail { get; set; }
    }
    public class MallUnprintNosResult : Ride.net.Result.BaseResult
    {
        public List<string> list { get; set; }
    }

    public class OrderDetailResult : Ride.net.Result.BaseResult
    {
        public List<CancelData> cancel_data { get; set; }
        /// <summary>
        /// A list of string lists, kept in the order received.
        /// </summary>
        public List<List<string>> print_data { get; set; }
        public OnlineOrder order { get; set; }
    }
    public class CancelData
    {
        public string code { get; set; }
        public string reason { get; set; }
        /// <summary>
        /// Settable boolean held beside the server's code and reason.
        /// </summary>
        public bool ischeck { get; set; }
    }

    public class OrderListResult : Ride.net.Result.BaseResult
    {
        public List<OnlineOrder> list { get; set; }
        public int total_page { get; set; }

        public List<PayMethod> paymethod_list { get; set; }
    }
}
