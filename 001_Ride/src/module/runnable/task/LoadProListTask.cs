/*
 * Loads the product catalogue. It prefers a locally cached copy plus an incremental diff when the
 * server's product version allows it, and falls back to a full paged download otherwise. The
 * resulting list is indexed by barcode, number, product id, category and scale barcode, combined
 * with the multi-barcode relations, and swapped into ProPool in one call. Version ids and the
 * update time are then saved to local data so the next run can compare them. Callers configure the
 * task through chained setters, follow progress through a callback, and can cancel it between
 * pages.
 */
using System;
using System.Collections.Generic;
using Ride.@global;
using Ride.module.database.dbhelper;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Action = System.Action;

namespace Ride.module.runnable.task
{
    /// <summary>
    /// Returns null when no products could be loaded from either source.
    /// </summary>
    public class LoadProListTask : BaseTask<LoadProTaskResult>
    {
        private Action<int, int> mActionLoadProcess;
        private Action<LoadProTaskResult> mActionPreLoad;

        /// <summary>
        /// When true, the cached products are skipped and a full online load is done.
        /// </summary>
        private bool mIsActive;
        private bool mForceOnlineLoad = false;
        private bool mCanceled;
        private bool mProcessCallback = true;
        /// <summary>
        /// Set to true when Go starts, and set back to false only after the catalogue has been
        /// indexed and the versions stored.
        /// </summary>
        public bool mLoading;

        /// <summary>
        /// Set by LoadOfLocal when a server diff has been applied on top of the cached list, and
        /// passed back in the result.
        /// </summary>
        private bool mIsIncrLoaded;
        /// <summary>
        /// 加载商品最大错误次数
        /// </summary>
        private const int MAX_ERROR_COUNT = 10;

        /// <summary>
        /// Sources are tried in this order: server version lookup, local cache with an incremental
        /// diff, full online download, and the local cache again if the download throws.
        /// </summary>
        protected override LoadProTaskResult Go()
        {
            mLoading = true;

            var isOnlineLoad = true;
            var cur_version_id = Ride.util.LocalData.Get("PRO_VER_ID_LOCAL");
            var latest_version_id = cur_version_id;
            var cur_update_time = Ride.util.LocalData.Get("CUR_PRO_UPDATE_TIME");

            // If the version lookup fails or the device is offline, latest stays equal to the
            // cached version, so the cache counts as current.
            if (!Global.sOfflineMode)
            {
                try
                {
                    var latestProVer = HttpRequester.PostSync<LatestProVerResult>(
                        ApiClient.GET_LATEST_PRO_VER, Map(), MAX_ERROR_COUNT);
                    if (latestProVer != null && latestProVer.IsSucceed())
                    {
                        latest_version_id = latestProVer.result.latest_version_id;
                        cur_update_time = latestProVer.result.update_time;
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            var proList = new List<Product>();
            // Local loading is tried only when the load is neither forced nor an activation and
            // both version ids are known.
            if (!mForceOnlineLoad && !mIsActive && !string.IsNullOrEmpty(latest_version_id) && !string.IsNullOrEmpty(cur_version_id))
            {
                try
                {
                    isOnlineLoad = LoadOfLocal(latest_version_id, cur_version_id, proList);
                }
                catch (Exception e)
                {
                    LogHelper.Error(e, "本地加载商品异常");
                    isOnlineLoad = true;
                }
            }

            try
            {
                // A full download replaces whatever the local attempt put into proList, and it
                // also runs when the local attempt produced nothing.
                if (mForceOnlineLoad | isOnlineLoad || proList.Count == 0)
                    proList = LoadProList();
            }
            catch (Exception e)
            {
                LogHelper.Warn(e, "线上商品加载失败，加载本地商品");
                try
                {
                    proList.Clear();
                    // If the cache still reports that online data is needed, the list holds the
                    // cached products as they are, so the stored version is reset to the cached
                    // one.
                    if (LoadOfLocal(latest_version_id, cur_version_id, proList))
                        latest_version_id = cur_version_id;
                }
                catch (Exception e1)
                {
                    LogHelper.Error(e1, "线上加载商品失败，加载本地商品出现异常");
                }
            }

            // Nothing is indexed or stored when both sources come up empty.
            if (proList.Count <= 0) return null;
            {
                // After the download, progress is reported with equal current and total values at
                // each indexing stage.
                mActionLoadProcess?.Invoke(10000, 10000);
                var map_bar = new Map<string, Product>();
                var map_proid = new Map<string, Product>();
                var map_cate = new Map<string, List<Product>>();
                var map_cate_for_scale = new Map<string, List<Product>>();
                var map_no = new Map<string, Product>();
                var map_scale_barcode = new Map<string, Product>();
                foreach (var product in proList)
                {
                    var barcode = product.bar_code;
                    var cate_id = product.cate_id;
                    var no = product.no;
                    var proid = product.proid;
                    if (!IsEmpty(barcode)) map_bar.Put(barcode, product);
                    if (!IsEmpty(no)) map_no.Put(no, product);
                    if (!IsEmpty(proid))
                        map_proid.Put(proid, product);
                    if (!IsEmpty(cate_id))
                    {
                        if (!map_cate.ContainsKey(cate_id))
                            map_cate.Put(cate_id, new List<Product>());
                        map_cate[cate_id].Add(product);

                        // Scale products ("散称") are also listed per category and keyed by barcode
                        // in separate maps.
                        if (product.type.Equals("散称"))
                        {
                            if (!map_cate_for_scale.ContainsKey(cate_id))
                                map_cate_for_scale.Put(cate_id, new List<Product>());
                            map_cate_for_scale[cate_id].Add(product);
                        }
                    }

                    if (product.type.Equals("散称"))
                    {
                        map_scale_barcode.Put(barcode, product);
                    }
                }

                mActionLoadProcess?.Invoke(20000, 20000);
                var multiBarcodeProRelation = new Map<string, List<string>>();
                try
                {
                    // A failed relation load is logged and an empty map is used, so products still
                    // load.
                    multiBarcodeProRelation = loadMultiBarcodeProRelation();
                }
                catch (Exception e)
                {
                    LogHelper.Error(e, "多品码加载失败");
                }

                ProPool.Get().Replace(map_bar,
                    map_cate,
                    map_no,
                    multiBarcodeProRelation,
                    map_scale_barcode,
                    map_cate_for_scale,
                    map_proid);
                mActionLoadProcess?.Invoke(30000, 30000);
                // Without a server version, the cached version is stored instead.
                if (IsEmpty(latest_version_id)) latest_version_id = cur_version_id;
                LocalData.Put("PRO_VER_ID_TEMP", latest_version_id);
                LocalData.Put("PRO_VER_ID_LOCAL", latest_version_id);
                LocalData.Put("CUR_PRO_UPDATE_TIME", cur_update_time);
                mLoading = false;

                return new LoadProTaskResult(latest_version_id, cur_update_time, mIsIncrLoaded);
            }
        }

        /// <summary>
        /// 加载本地商品
        /// </summary>
        /// <param name="latest_version_id">当前版本号</param>
        /// <param name="cur_version_id">本地版本号</param>
        /// <param name="proList">本地商品列表</param>
        /// <returns>true-加载线上商品</returns>
        private bool LoadOfLocal(string latest_version_id, string cur_version_id, List<Product> proList)
        {
            // Fills proList from the cache and, when the versions differ, appends the server's
            // diff. It returns true when a full online load is still required, which covers a
            // version gap over 1000, an empty cache and a failed diff.
            var isOnlineLoad = true;
            if (DecimalUtils.Diff(DecimalUtils.ParseInt(latest_version_id), DecimalUtils.ParseInt(cur_version_id)) >
                1000)
            {
                LogHelper.Warn("版本差异过大时，放弃本地数据：" + latest_version_id + "," + cur_version_id);
                return isOnlineLoad;
            }

            var productDao = DaoManager.Get().ProductDao();


            // Each cached row is a JSON list of products, one row per downloaded page or per
            // applied diff.
            var listProJson = productDao.QueryAll();
            if (listProJson != null && listProJson.Count > 0)
            {
                foreach (var value in listProJson)
                {
                    var list = JsonUtils.FromJson<List<Product>>(value);
                    if (list != null)
                        proList.AddRange(list);
                }
            }

            if (latest_version_id.Equals(cur_version_id))
            {
                isOnlineLoad = false;
            }
            else
            {
                //增量加载商品
                if (proList.Count > 0)
                {
                    // Example: cached version 120 and latest version 125 fetch the diff from 120
                    // to 125, which is appended after the cached products.
                    var task = new FetchDiffProListTask(DecimalUtils.ParseInt(cur_version_id), DecimalUtils.ParseInt(latest_version_id));
                    var taskResult = task.Exec();
                    if (taskResult.IsSucceed && taskResult?.Data?.pro_list != null)
                    {
                        mIsIncrLoaded = true;
                        var taskResult1 = taskResult.Data;
                        proList.AddRange(taskResult1.pro_list);
                        isOnlineLoad = false;
                        LogHelper.Info(string.Format("增量更新商品，商品版本号跨度：{0}~{1}，数量：{2}", cur_version_id, latest_version_id, taskResult1.pro_list.Count));
                        if (listProJson != null)
                        {
                            // The diff is saved as an extra row beside the existing ones, so the
                            // next start reads the cached pages plus this diff.
                            listProJson.Add(JsonUtils.ToJson(taskResult1.pro_list));
                            Save2db(listProJson);
                        }
                    }
                    else
                    {
                        LogHelper.Warn("增量加载商品失败");
                    }
                }
            }

            return isOnlineLoad;
        }

        /// <summary>
        /// Downloads all products in pages of 2000 until the server's last page or an empty page is
        /// reached, then replaces the cache with the downloaded pages.
        /// </summary>
        private List<Product> LoadProList()
        {
            //加载商品列表
            var proList = new List<Product>();
            var listProJson = new List<string>();
            var page = 1;
            // lastPage starts at 2 so the loop runs at least once, and the first response supplies
            // the real last page.
            var lastPage = 2;
            var paramsMap = Map();
            var errCount = 0;
            while (page <= lastPage)
            {
                if (mCanceled)
                {
                    Error("商品加载已取消", "1");
                }

                // 不放的话，会导致下面的参数被带打印日志
                paramsMap.Clear();
                paramsMap.Put("_page_size", "2000");
                paramsMap.Put("_page", page + "");
                var result = HttpRequester.PostSync<ProListResult>(ApiClient.GET_PRODUCT_LIST, paramsMap,
                    MAX_ERROR_COUNT);
                try
                {
                    CheckResult(result);
                }
                catch (Exception e)
                {

                    Console.WriteLine(e);
                    // A failure on the first page aborts at once. Later pages are retried after 2
                    // seconds, up to 11 times in a row, because errCount is reset after each good
                    // page.
                    if (page > 1 && errCount <= MAX_ERROR_COUNT)
                    {
                        ++errCount;
                        Sleep(2000);
                        continue;
                    }

                    Error("商品加载失败，请重试", "1");
                }

                var finishRes = result?.result;
                if (finishRes?.data == null || finishRes.data.Count <= 0)
                {
                    break;
                }

                var goods = finishRes.data;
                proList.AddRange(goods);
                listProJson.Add(JsonUtils.ToJson(goods));
                errCount = 0;
                lastPage = result.result.last_page;
                if (mProcessCallback) mActionLoadProcess?.Invoke(page, lastPage);
                // The next page is the server's current_page plus one; for example, a current_page
                // of 3 gives page 4.
                ++result.result.current_page;
                page = result.result.current_page;
            }

            Save2db(listProJson);
            return proList;
        }

        /// <summary>
        /// Queues the cache rewrite instead of running it at once. String literals are interned, so
        /// all queued saves lock the same object, and one save's delete and insert cannot
        /// interleave with another's.
        /// </summary>
        private void Save2db(List<string> listProJson)
        {
            TaskManager.Get().Enqueue(new SimpleTask(() =>
            {
                lock ("Save2db")
                {
                    DaoManager.Get().ProductDao().DeleteAll();
                    DaoManager.Get().ProductDao().Insert(listProJson);
                }
            }));
        }

        /// <summary>
        /// Downloads the multi-barcode relations page by page and groups them into a map from each
        /// multi barcode to the list of product barcodes that share it.
        /// </summary>
        public Map<string, List<string>> loadMultiBarcodeProRelation()
        {
            var list = new List<MultiBarcodeProRelation>();
            var paramsMap = new Map<string, string>();
            paramsMap.Put("_page_size", "2000");
            var page = 1;
            var lastPage = 2;
            var errCount = 0;
            while (page <= lastPage)
            {
                if (mCanceled)
                    Error("cancel task", "1");
                paramsMap.Put("_page", page + "");
                var result =
                    HttpRequester.PostSync<MultiBarcodeProRelationListResult>(ApiClient
                        .GET_MULTI_BARCODE_PRO_RELATION_LIST, paramsMap, MAX_ERROR_COUNT);
                // A missing result on a later page is retried after 1 second, up to 10 times,
                // because errCount is incremented before the check. On the first page it fails at
                // once.
                if (result?.result == null)
                {
                    errCount++;
                    if (page > 1 && errCount <= MAX_ERROR_COUNT)
                    {
                        Sleep(1000);
                        continue;
                    }
                    Error("多品码载失败，请重试", "1");
                }

                // An unsuccessful response fails the whole load through Error without a retry.
                if (!result.IsSucceed())
                    Error(result.getErrMsg(), "1");
                errCount = 0;
                lastPage = result.result.last_page;
                ++result.result.current_page;
                page = result.result.current_page;
                var data = result.result.data;
                list.AddRange(data);
            }

            var map = new Map<string, List<string>>();
            if (!(list.Count > 0)) return map;
            foreach (var relation in list)
            {
                var multiBarCode = relation.multi_bar_code;
                if (!map.ContainsKey(multiBarCode))
                    map.Put(multiBarCode, new List<string>());
                map.Get(multiBarCode).Add(relation.bar_code);
            }

            return map;
        }


        /// <summary>
        /// The callback receives (page, lastPage) during the download and fixed equal pairs during
        /// indexing.
        /// </summary>
        public void SetProcessListener(Action<int, int> action)
        {
            mActionLoadProcess = action;
        }

        /**
     * 是否打算登录激活，如果不是，则使用缓存的商品数据
     */
        public LoadProListTask setIsActive(bool active)
        {
            // Each setter returns the task, so the setters can be chained.
            mIsActive = active;
            return this;
        }

        /**
     * 是否强制从线上加载最新商品数据，忽略本地缓存的数据
     */
        public LoadProListTask setForceOnlineLoad(bool incr)
        {
            // When true, Go downloads the full list even if the cache is current.
            mForceOnlineLoad = incr;
            return this;
        }

        /// <summary>
        /// When false, per-page download progress is not reported, but the indexing stage reports
        /// still are.
        /// </summary>
        public LoadProListTask setProcessCallback(bool processCallback)
        {
            mProcessCallback = processCallback;
            return this;
        }

        /// <summary>
        /// Takes effect only at the start of the next page in either download loop, where Error is
        /// called.
        /// </summary>
        public void cancel()
        {
            mCanceled = true;
        }
    }
}
