/*
 * Count-card list response. Display strings are computed on each read from the card's text fields.
 */
using Newtonsoft.Json;
using Ride.util;
using System.Collections.Generic;

namespace Ride.net.result
{
    public class GetSecondaryCardResult : Ride.net.Result.BaseResult
    {
        public List<SecondaryCard> list { get; set; }
    }

    public class SecondaryCard
    {
        public string id { get; set; }
        public string price { get; set; }
        public string deadline_date { get; set; }
        public string deadline_day { get; set; }
        public string name { get; set; }
        public string num { get; set; }
        public string surplus_num { get; set; }

        public string UIUnm => num + "次卡";
        /// <summary>
        /// For num "10" and surplus_num "4", the text ends with lines "总次数:10次" and "剩余次数:4".
        /// </summary>
        public string UIInfo => "有效期:" + deadline_date + "\n总次数:" + num + "次\n剩余次数:" + surplus_num;
        /// <summary>
        /// Uses deadline_day as a number of days, where UIInfo shows deadline_date.
        /// </summary>
        public string UIInfoV2 => "有效期:" + deadline_day + "天\n消费次数:" + num + "次\n价格:" + price + "元";
    }
}
