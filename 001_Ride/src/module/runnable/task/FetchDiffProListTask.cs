/*
 * Fetches from the server the products that changed within a version range for the current shop,
 * and wraps the returned list in a FetchDiffProListResult. The string constructor parses both
 * versions with ParseInt and then behaves like the int one.
 */
using Ride.module.product.model;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.util;
using System.Collections.Generic;
using Net = Ride.net;

namespace Ride.module.runnable.task
{
    public class FetchDiffProListTask : BaseTask<FetchDiffProListResult>
    {
        private readonly int mVerBegin;
        private readonly int mVerEnd;

        public FetchDiffProListTask(int verBegin, int verEnd)
        {
            // The begin version is exclusive: it is stored plus one, so (10, 15) requests versions
            // 11 through 15.
            mVerBegin = verBegin + 1;
            mVerEnd = verEnd;
        }

        public FetchDiffProListTask(string verBegin, string verEnd) : this(DecimalUtils.ParseInt(verBegin),
            DecimalUtils.ParseInt(verEnd))
        {
        }

        protected override FetchDiffProListResult Go()
        {
            // Because begin was already incremented, equal inputs such as (15, 15) give 16 > 15
            // and are reported as an error.
            if (mVerEnd < mVerBegin)
            {
                Error("版本号异常");
            }

            var map = Map("shop_id", ShopConfigUtils.Get().GetShop().id)
                .Put("version_begin", mVerBegin)
                .Put("version_end", mVerEnd);

            var res = Net.RestCsharp.HttpRequester.PostSync<LorsaliaResult<List<Product>>>(
                ApiClient.FETCH_DIFF_PRO_LIST, map);
            CheckResult(res);
            return new FetchDiffProListResult(res.data);
        }
    }
}
