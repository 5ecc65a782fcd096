/*
 * Checks the server for newer product and promotion cache versions and brings the local caches up
 * to date. Go reads the stored version ids and queries the server. When the product version
 * differs, it deprecates changed products, may reload the multi-barcode relation, and applies an
 * incremental product diff. When the promotion version differs, it refreshes promotions. Each new
 * version id is written to LocalData and reported through CommitVersionId only after its update
 * succeeds.
 */
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable.task.result;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.util;
using System;

namespace Ride.module.runnable.task
{
    /**
      * 查询/上报商品缓存版本号
      */

    public class QueryAndReportVerIdTask : BaseTask<QueryVerIdResult>
    {
        /// <summary>
        /// When true, a failed promotion refresh is raised with Error instead of being left silent.
        /// </summary>
        private bool mIsActive;
        /// <summary>
        /// Set by Release and checked once, after the diff fetch has succeeded.
        /// </summary>
        private bool mReleased;
        public QueryAndReportVerIdTask(bool active = false)
        {
            mIsActive = active;
        }
        protected override QueryVerIdResult Go()
        {

            var promotionVerId = LocalData.Get("PROMOTION_VER_ID", "");
            var proVerIdTemp = LocalData.Get("PRO_VER_ID_TEMP", "");
            var param = Map();
            // The stored product version is sent plus one and then restored. For example, a stored
            // "41" is posted as pro_version_id "42", and proVerIdTemp is back to "41" for the
            // comparison and as the diff's start.
            proVerIdTemp = (DecimalUtils.ParseInt(proVerIdTemp) + 1).ToString();
            if (!string.IsNullOrEmpty(proVerIdTemp)) param.Put("pro_version_id", proVerIdTemp);
            if (!string.IsNullOrEmpty(promotionVerId)) param.Put("promotion_version_id", promotionVerId);
            proVerIdTemp = (DecimalUtils.ParseInt(proVerIdTemp) - 1).ToString();

            var result = HttpRequester.PostSync<QueryVerIdResult>(ApiClient.PRODUCT_VER_QUERY, param, 10, null);
            CheckResult(result);
            var newVerId = result.latest_version_id;
            var newPromotionVerId = result.promotion_version_id;
            var updateTime = result.pro_update_time;

            //服务器端商品版本号和本地商品版本号不一致
            if (!proVerIdTemp.Equals(newVerId) && result.prolist != null)
            {
                var needLoadAllProList = false;
                // Only entries with a bar code are deprecated in ProPool. Any entry whose proid is
                // "-100" also asks for the multi-barcode relation to be reloaded.
                foreach (var patchPro in result.prolist)
                {
                    if (patchPro.proid.NotEmpty() && patchPro.proid.Equals("-100"))
                        needLoadAllProList = true;

                    if (!string.IsNullOrEmpty(patchPro.bar_code)) ProPool.Get().Deprecate(patchPro);
                }

                //实时更新多品码
                if (needLoadAllProList)
                {
                    // A failed reload is logged, and the incremental product update below still
                    // runs.
                    try
                    {
                        var multiBarcodeProRelation = new LoadProListTask().loadMultiBarcodeProRelation();
                        ProPool.Get().ReplaceMultiCode(multiBarcodeProRelation);
                        LogHelper.Info("实时更新多品码：" + (multiBarcodeProRelation?.Count));
                    }
                    catch (Exception e)
                    {
                        LogHelper.Error(e, "多品码加载失败");
                    }
                }

                //实时增量更新商品
                var result1 = new FetchDiffProListTask(proVerIdTemp, newVerId).Exec();
                if (result1.IsSucceed)
                {
                    // Returns null here, which skips the product commit and the whole promotion
                    // step.
                    if (mReleased) return null;
                    var data = result1.Data;
                    if (data.pro_list != null)
                    {
                        LogHelper.Info(string.Format("实时增量更新商品，商品版本号跨度：{0}~{1}，数量：{2}", proVerIdTemp, newVerId,
                            data.pro_list.Count));
                        LogHelper.Info("实时增量更新商品详情：" + data.pro_list.ToJson());
                        foreach (var product in data.pro_list)
                            ProPool.Get().Put(product);
                    }
                    // The new version is stored and reported only once its diff is in, so a
                    // failed diff is fetched again on the next query.
                    CommitVersionId(newVerId, "");
                }
            }

            //服务器端促销版本号和本地促销版本号不一致
            if (promotionVerId.Equals(newPromotionVerId))
            {
                return result;
            }

            LogHelper.Info("加载活动,活动版本号跨度：" + promotionVerId + "~" + newPromotionVerId);

            //更新促销
            var result2 = new RefreshPromotionTask().Exec();
            // The promotion version is committed only when the refresh succeeds and returns true.
            // Otherwise the stored id is kept, so the next query tries again.
            if (result2.IsSucceed && result2.Data)
                CommitVersionId("", newPromotionVerId);
            else if (mIsActive) Error("更新促销数据失败:" + result2.ErrMsg);

            return result;
        }

        /**
        * 上报商品以及促销缓存版本号
        */

        private void CommitVersionId(string newProVerId, string newPromotionVerId)
        {
            // Empty arguments are skipped, so a call can commit either version on its own. Each
            // given id is stored in LocalData before being posted, and when both are empty nothing
            // is sent.
            var param = new ParamsMap();
            if (!string.IsNullOrEmpty(newProVerId))
            {
                param.Put("pro_version_id", newProVerId);
                LocalData.Put("PRO_VER_ID_TEMP", newProVerId);
            }

            if (!string.IsNullOrEmpty(newPromotionVerId))
            {
                param.Put("promotion_version_id", newPromotionVerId);
                LocalData.Put("PROMOTION_VER_ID", newPromotionVerId);
            }

            if (param.Count > 0)
                HttpRequester.Post<QueryVerIdResult>(ApiClient.PRODUCT_VER_QUERY, param);
        }

        public void Release()
        {
            mReleased = true;
        }
    }
}
