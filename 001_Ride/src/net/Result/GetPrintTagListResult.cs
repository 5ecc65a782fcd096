/*
 * A reply listing print templates: result holds total_num as an int and the PrintTagList records
 * in data.
 */
using Ride.net.Result;
using Ride.module.product.model;
using System.Collections.Generic;


namespace Ride.net.result
{
    public class GetPrintTagListResult : BaseResult
    {
        public PrintTagListResult result { get; set; }
    }

    public class PrintTagListResult
    {
        public int total_num { get; set; }
        public List<PrintTagList> data { get; set; }
    }

    public class PrintTagList 
    {
        public string id { get; set; }
        public string type { get; set; }
        public string name { get; set; }
        public string config_value { get; set; }
        public string custom_tag { get; set; }
        public string preview_pic { get; set; }
        public string label_pic { get; set; }
        public string create_time { get; set; }
        public string remark { get; set; }
        public string company_id { get; set; }
        public string shop_id { get; set; }
        /// <summary>
        /// Beside the raw config_value string, a record carries typed settings: config, a
        /// ConfigResult, and android_config_value, a list of LabelsResult.
        /// </summary>
        public ConfigResult config { get; set; }

        public List<LabelsResult> android_config_value { get; set; }
    }
}
