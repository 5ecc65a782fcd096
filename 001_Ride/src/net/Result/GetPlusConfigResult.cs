/*
 * A list of membership tiers. Each PlusConfig turns its card_type code into a display label, shown
 * alone or appended to vip_name.
 */
using Ride.net.Result;
using System.Collections.Generic;


namespace Ride.net.result
{
    public class GetPlusConfigResult : BaseResult
    {
        public List<PlusConfig> result { get; set; }
    }

    public class PlusConfig
    {
        public string vip_name { get; set; } 
        public string discount_rate { get; set; } 
        public string price { get; set; } 
        public string card_type { get; set; } 
        public string grade_id { get; set; }

        public string CardType { get => GetCardType(); }
        public string GetVipNameAndCardType { get => vip_name + "   " + GetCardType(); }
        public string GetCardType()
        {
            // The four known codes map to labels; any other value, null included, gives an empty
            // string. For example, vip_name "Gold" with card_type "month" shows "Gold   月卡".
            switch (this.card_type) {
                case "year": return "年卡";
                case "season": return "季卡";
                case "month": return "月卡";
                case "forever": return "永久卡";
                default: return "";
            }
        }
    }
}
