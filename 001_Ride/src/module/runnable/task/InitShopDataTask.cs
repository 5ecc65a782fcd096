/*
 * Loads shop info for ShopId, runs RefreshPromotionTask, then rebuilds the category lookup, and
 * returns the shop info result. Category loading sits in its own try block, so a failure there is
 * only logged and the shop info is still returned. The category list is cached in LocalData under
 * GET_CATELIST_V2. It is then turned into a map that ProPool receives in one Replace call.
 */
using Ride.module.product;
using Ride.module.runnable.task.result;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.util;
using System;
using System.Linq;

namespace Ride.module.runnable.task
{
    /// <summary>
    /// v1.3获取店铺分类
    /// </summary>
    public class InitShopDataTask : BaseTask<GetShopInfoResult>
    {
        public string ShopId { get; }

        public InitShopDataTask()
        {

        }

        public InitShopDataTask(string shopId)
        {
            ShopId = shopId;
        }

        protected override GetShopInfoResult Go()
        {
            if (IsEmpty(ShopId)) Error("店铺id不能为空", "1");

            //换服务器时重新获取店铺信息
            var ret =
                HttpRequester.PostSync<GetShopInfoResult>(ApiClient.GET_SHOP_INFO, Map("shop_id", ShopId));
            CheckResult(ret);

            TaskResult<bool> taskResult = new RefreshPromotionTask().Exec();
            this.CheckResult(taskResult);


            try
            {
                var retCats = HttpRequester.PostSync<GetCateListResult>(ApiClient.GET_CATELIST_V2, null);
                CheckResult(retCats);
                LocalData.PutObj("GET_CATELIST_V2", retCats.result);

                var cateMap = new Map<string, string>();
                // Where is evaluated lazily, so ContainsKey also sees ids added in earlier passes,
                // child ids included. If a child with id 12 was mapped under one category, a later
                // top-level category with id 12 is skipped.
                foreach (var cate in retCats.result.Where(p => p.id.NotEmpty() && !cateMap.ContainsKey(p.id)))
                {
                    cateMap.Put(cate.id, cate.code + " " + cate.category_name,
                        KeyAlreadyExistAction.REPLACE);

                    var children = cate.child;
                    if (children == null || children.Count() <= 0) continue;
                    foreach (var child in children)
                    {
                        // Children map to their parent's label: a parent with code 01 and name
                        // Fruit gives each child id the value "01 Fruit".
                        cateMap.Put(child.id, cate.code + " " + cate.category_name,
                            KeyAlreadyExistAction.REPLACE);
                    }
                }

                ProPool.Get().Replace(cateMap);
            }
            catch (Exception e)
            {
                LogHelper.Warn(e, "加载店铺分类失败");
            }

            return ret;
        }
    }
}
