/*
 * A paged list whose paging counts are strings. Each BonusSwitchPro computes the points it needs:
 * a per-unit value derived from bonus and num, multiplied by exchangeNum, which starts at 1.
 */
using Ride.net.Result;
using System;
using System.Collections.Generic;


namespace Ride.net.result
{
    public class GetBonusSwitchProResult : BaseResult
    {
        public BonusSwitchProResult result { get; set; }
    }

    public class BonusSwitchProResult
    {
        public string total { get; set; }
        public string per_page { get; set; }
        public string current_page { get; set; }
        public string last_page { get; set; }
        public List<BonusSwitchPro> data { get; set; }
    }

    public class BonusSwitchPro
    {
        public string id { get; set; }
        public string company_id { get; set; }
        public string proid { get; set; }
        public string sku_no { get; set; }
        public string num { get; set; }
        public string bonus { get; set; }
        public string exchange_shop_id { get; set; }
        public string limit_num { get; set; }
        public string start_time { get; set; }
        public string end_time { get; set; }
        public string create_time { get; set; }
        public string name { get; set; }
        public string bar_code { get; set; }
        public string serialnum { get; set; }
        public string shop_name { get; set; }
        public string NeedTotailBonus { 
            // Total for the chosen quantity: exchangeNum times the per-unit value, formatted by
            // DecimalUtils.Format. With exchangeNum 3 and the 25 from the example below it formats
            // 75; at the default exchangeNum of 1 it formats the per-unit value.
            get => Ride.util.DecimalUtils.Format(exchangeNum * GetSingleProNeedBonus()); 
        }

        public float GetSingleProNeedBonus() {
           // Per-unit value: bonus and num, both strings, each go through DecimalUtils.Trim with
           // 2, are divided, and the quotient is trimmed with 2 again; for bonus "50" and num "2"
           // this gives 25.
           return Ride.util.DecimalUtils.Trim((double)(Ride.util.DecimalUtils.Trim(bonus,2) / Ride.util.DecimalUtils.Trim(num,2)),2 );
        }

        public bool isCheck { get; set; } = false;
        public float exchangeNum { get; set; } = 1;
    }
}
