/*
 * Carries either the product list from a diff fetch or the latest version id and update time; each
 * constructor fills only its own fields and leaves the others null.
 */
using System.Collections.Generic;
using Ride.module.product.model;

namespace Ride.module.runnable.task.result
{
    public class FetchDiffProListResult
    {
        public FetchDiffProListResult(string latestProVerId, string latestUpdateTime)
        {
            latest_pro_ver_id = latestProVerId;
            latest_update_time = latestUpdateTime;
        }

        public FetchDiffProListResult(List<Product> proList)
        {
            pro_list = proList;
        }

        public List<Product> pro_list { get; set; }
        public string latest_pro_ver_id { get; set; }
        public string latest_update_time { get; set; }
    }
}
