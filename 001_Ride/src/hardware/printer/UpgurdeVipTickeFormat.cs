/*
 * Holds two private amount formatters for the member-upgrade ticket, one for float and one for
 * string input, both passed to DecimalUtils.Format. The class defines no public member.
 */
using Ride.hardware.printer.model;
using Ride.hardware.printer.util;
using Ride.module.order.model;
using Ride.module.setting;
using Ride.module.shop;
using Ride.util;

namespace Ride.hardware.printer
{
    /// <summary>
    /// 生成会员升级小票格式
    /// </summary>
    public class UpgurdeVipTickeFormat
    {
        private static string Format(float price)
        {
            return DecimalUtils.Format(price);
        }

        private static string Format(string price)
        {
            return DecimalUtils.Format(price);
        }
        
    }
}
