/*
 * Payment result record that does not inherit BaseResult and keeps every field as a string.
 * Amounts such as realityPayAmount and freeBalance must therefore be parsed by callers before any
 * arithmetic.
 */
using System;

namespace Ride.net.result
{
    public class GetQzPayResult
    {
        public String userName { get; set; }
        public String employeeNo { get; set; }
        public String departmentName { get; set; }
        public String departmentFullName { get; set; }
        public String positionName { get; set; }
        public String userGroupName { get; set; }
        public String realityPayAmount { get; set; }
        public String freeBalance { get; set; }
        public String payType { get; set; }
        public String orderNo { get; set; }
        public String outTradeNo { get; set; }
        public string diningHallName { get; set; }
        public string cashierName { get; set; }
    }
}
