/*
 * Refreshes promotion data from the server in two stages and returns whether both succeeded. First
 * the activity list is fetched and, on success, handed to PromotionManager, with scale
 * special-offer activities set aside. Then promotion plans are fetched page by page and merged
 * into one list. The set-aside activities are converted through PromotionUtils and installed
 * together with the plans when the plan list arrived, or on their own otherwise. Errors never
 * throw out of Go: they clear isSuccess and end up in one warning log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.promotion.promotionactivity;
using Ride.module.promotion.promotionplan;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.util;

namespace Ride.module.runnable.task
{
    public class RefreshPromotionTask : BaseTask<bool>
    {
        /// <summary>
        /// Both flags start true and nothing here changes them, so both stages run on every call.
        /// </summary>
        private bool mRefreshPromotionPlan = true;
        private bool mRefreshPromotion = true;

        protected override bool Go()
        {
            var isSuccess = true;
            var mErrMsg = "";
            // The same map is the empty request body for the activity list. It is later cleared
            // and refilled with paging parameters for each plan page.
            var mPromotionMap = new Map<string, string>();
            var mScaleSpecialOfferList = new List<PromotionActivity>();
            //获取营销活动
            if (mRefreshPromotion)
            {
                PromotionListResult promotionListResult = null;
                try
                {
                    promotionListResult = HttpRequester.PostSync<PromotionListResult>(ApiClient.GET_ACTIVITY_LIST
                        , mPromotionMap);
                }
                catch (Exception e)
                {
                    LogHelper.Warn("加载营销活动失败：" + e.Message);
                }

                // A thrown request leaves promotionListResult null, so a network failure and a
                // missing response are reported the same way.
                if (promotionListResult == null)
                {
                    mErrMsg = "加载营销活动失败";
                    isSuccess = false;
                }
                else
                {
                    if (!promotionListResult.IsSucceed())
                    {
                        isSuccess = false;
                        mErrMsg = promotionListResult.errmsg;
                    }
                    else
                    {
                        var activities = promotionListResult.result.activity;

                        //筛选秤特价活动
                        mScaleSpecialOfferList.AddRange(activities.Where(activity =>
                            activity.template_id.Equals("21") &&
                            activity.IsScaleSpecialOffers()));

                        PromotionManager.Get().Set(promotionListResult);
                        var promotionInfo = "";
                        foreach (var promotionActivity in activities)
                        {
                            promotionInfo += "活动名称:" + promotionActivity.activity_name + "活动id:" +
                                             promotionActivity.id
                                             + ",开始时间:" +
                                             DateUtils.FormatDate(promotionActivity.timelimit.start_time.ToString())
                                                 .ToString("yyyy-MM-dd HH:mm:ss")
                                             + ",结束时间:" +
                                             DateUtils.FormatDate(promotionActivity.timelimit.end_time.ToString())
                                                 .ToString("yyyy-MM-dd HH:mm:ss")
                                             + ",活动条件：" +
                                             JsonUtils.ToJson(promotionActivity.condition_list)
                                             + " \t\n";
                        }

                        LogHelper.Info(promotionInfo);
                    }
                }
            }


            //获取营销计划
            if (mRefreshPromotionPlan)
            {
                // Paging example: with total 120 and page size 50, pages 1, 2 and 3 add 50, 50 and
                // 20 plans, and the loop stops once the list holds 120.
                int page = 1;
                int pageSize = 50;
                int total = 0;

                PromotionPlanListResult listResult = null;
                while (true)
                {
                    try
                    {
                        mPromotionMap.Clear();
                        mPromotionMap.Add("page", page.ToString());
                        mPromotionMap.Add("page_size", pageSize.ToString());
                        var result = HttpRequester.PostSync<PromotionPlanListResult>(
                            ApiClient.GET_PROMOTION_PLAN, mPromotionMap); // 阻塞直到返回结果

                        // The first page's result object becomes the accumulator, so its IsSucceed
                        // and errmsg decide the success checks below. Later pages only add to its
                        // list.
                        if (listResult == null)
                        {
                            listResult = result;
                            total = result.total;
                        }
                        else
                        {
                            listResult.list.AddRange(result?.list ?? new List<PromotionPlan>());
                            // total is refreshed from every page, so the stop condition follows
                            // the latest count reported by the server.
                            total = result.total;
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception on any page stops paging but keeps the pages already
                        // merged.
                        LogHelper.Warn("加载促销计划失败：" + e.Message);
                        break;
                    }

                    if (listResult?.list == null || listResult.list.Count >= total)
                    {
                        break;
                    }

                    page++;
                }

                if (listResult == null)
                {
                    mErrMsg += "加载促销计划失败";
                    isSuccess = false;
                    if (mScaleSpecialOfferList != null && mScaleSpecialOfferList.Count > 0)
                    {
                        // replace on the activities returns plans, which are passed to replace
                        // again so the special offers are installed as plans.
                        var plans = PromotionUtils.get().replace(mScaleSpecialOfferList);
                        PromotionUtils.get().replace(plans);
                    }
                }
                else if (!listResult.IsSucceed())
                {
                    isSuccess = false;
                    mErrMsg = listResult.errmsg;
                    if (mScaleSpecialOfferList != null && mScaleSpecialOfferList.Count > 0)
                    {
                        var plans = PromotionUtils.get().replace(mScaleSpecialOfferList);
                        PromotionUtils.get().replace(plans);
                    }
                }
                else
                {
                    var promotionPlans = listResult.list;
                    if (promotionPlans != null)
                    {
                        if (mScaleSpecialOfferList != null && mScaleSpecialOfferList.Count > 0)
                        {
                            // Converted special offers come first and the server plans are
                            // appended, then the combined list is installed in one replace call.
                            var replace = PromotionUtils.get().replace(mScaleSpecialOfferList);
                            replace.AddRange(promotionPlans);
                            PromotionUtils.get().replace(replace);
                        }
                        else
                            PromotionUtils.get().replace(promotionPlans);
                    }
                    else
                    {
                        if (mScaleSpecialOfferList != null && mScaleSpecialOfferList.Count > 0)
                        {
                            var plans = PromotionUtils.get().replace(mScaleSpecialOfferList);
                            PromotionUtils.get().replace(plans);
                        }

                        // A successful response without a plan list is also sent to ErrorRecorder,
                        // but isSuccess stays true.
                        ErrorRecorder.Get().Commit("促销计划更新 promotion_list is null");
                    }
                }
            }

            if (!isSuccess)
            {
                LogHelper.Warn(mErrMsg);
            }

            // Returns whether the refresh succeeded; failures are also logged.
            return isSuccess;
        }
    }
}
