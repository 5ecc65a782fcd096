/*
 * Holds a suspended order. swap takes a snapshot of an order's goods, member and real price, uses
 * the first goods line's name as the order's name and stamps the current date.
 */
using System.Collections.Generic;
using Ride.module.member.model;
using Ride.util;

namespace Ride.module.order.model.hanguporder
{
    /// <summary>
    /// 挂起的订单。按 JSON 存入 hangup_order 表，字段名不能更改
    /// </summary>
    public class HangupOrder
    {
        /// <summary>
        /// 挂单时间戳，也是 HangupOrderManager 里的键
        /// </summary>
        public string hang_up_id { get; set; }
        public string hangup_no { get; set; }
        public string order_no { get; set; }
        public string name { get; set; }
        public float price { get; set; }
        public string DateTime { get; set; }
        public Member member { get; set; }
        public List<OrderPro> pro_list { get; set; } = new List<OrderPro>();

        /// <summary>
        /// 取下订单的商品和会员。商品列表是新列表，订单随后被清空也不受影响
        /// </summary>
        public void swap(Order order)
        {
            pro_list = new List<OrderPro>(order.pro_list);
            member = order.member;
            price = order.getRealPrice();
            // With no goods the name is an empty string, so an empty order does not fail on index
            // 0.
            name = pro_list.Count > 0 ? pro_list[0].Name : "";
            // DateTime is a formatted string, not a System.DateTime value.
            DateTime = DateUtils.GetCurFormatDate();
        }
    }
}
