/*
 * A reply listing units, nested as result.data. Each ProUnit has only string fields, with ids,
 * name and create_time all kept as text.
 */
using Ride.net.Result;
using System.Collections.Generic;


namespace Ride.net.result
{
    public class GetProUnitResult : BaseResult
    {
        public ProUnitDate result { get; set; }
    }

    public class ProUnitDate
    {
        public List<ProUnit> data { get; set; }
    }

    public class ProUnit
    {
        public string company_id { get; set; }
        public string create_time { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string shop_id { get; set; }
    }
}
