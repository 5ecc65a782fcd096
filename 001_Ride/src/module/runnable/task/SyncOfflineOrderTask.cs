/*
 * Uploads locally stored orders to the server in two passes and returns the success and failure
 * counts. The first pass sends the orders passed to the constructor. The second sends every refund
 * or scrap record held by TqRefundOrderDao. Each record whose request succeeds is deleted from its
 * local table; failed ones stay for a later run and their numbers are logged. Every request is
 * padded to at least 300 timestamp units, and ProgressAction is called after each one with a
 * running index out of the combined total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.database.dbhelper;
using Ride.module.order.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.net.result;
using Ride.net.util;
using Ride.util;
using Result = Ride.net.Result;

namespace Ride.module.runnable.task
{
    /// <summary>
    /// 同步离线订单任务
    /// </summary>
    public class SyncOfflineOrderTask : BaseTask<int[]>
    {
        /// <summary>
        /// 离线订单列表
        /// </summary>
        private List<OffLineOrder> mListOfflineOrders;
        public bool IspracticeOrder { get; set; } = false;

        /// <summary>
        /// 功能- 同步进度
        /// </summary>
        public Action<int, int> ProgressAction { get; set; }

        public SyncOfflineOrderTask(List<OffLineOrder> offlineOrders, bool ispracticeOrder = false)
        {
            mListOfflineOrders = offlineOrders;
            IspracticeOrder = ispracticeOrder;
        }

        protected override int[] Go()
        {
            var tqRefundOrderDao = DaoManager.Get().TqRefundOrderDao();
            var tqOrderOfflineList = tqRefundOrderDao.QueryAll();

            // Returns null, not a count array, when neither source has anything to send.
            if ((mListOfflineOrders == null || mListOfflineOrders.Count <= 0) &&
                !(tqOrderOfflineList != null && tqOrderOfflineList.Count > 0))
                return null;

            var successCount = 0;
            var failCount = 0;
            var failedOrders = "";

            // One map is reused for every order in the first pass. sync_type must therefore be
            // removed for orders not confirmed by hand, or the previous order's value would be
            // sent.
            var param = Map();

            var offlineSyncOrderCount = mListOfflineOrders?.Count ?? 0;
            int total = offlineSyncOrderCount + tqOrderOfflineList.Count;
            var delay = 300;


                var offLinedOrderDao = DaoManager.Get().OfflineOrderDao();
                var orderPracticeDao = DaoManager.Get().OrderOfPracticeDao();
                //云订单 同步订单
                for (int i = 0; i < offlineSyncOrderCount; i++)
                {
                    var offlineOrder = mListOfflineOrders[i];
                    param.Put("order_list", offlineOrder.content);
                    if (offlineOrder.isManuallyAffirm)
                    {
                        param.Put("sync_type", "confirm"); //标明离线订单哦
                    }
                    else
                    {
                        param.Remove("sync_type");
                    }

                    // A stored type of 1 sends the order to the offline payment sync endpoint
                    // instead of the plain order sync.
                    var isScanPayment = offLinedOrderDao.QueryTypeByNo(offlineOrder.no) == 1;

                    long time1 = DateUtils.getTimeStamp();
                    string offLineRequestUrl =
                        isScanPayment ? ApiClient.OFFLINE_PAY_SYNC_ORDER : ApiClient.SYNC_ORDER;
                    var result =
                        HttpRequester.PostSync<BaseResult>(offLineRequestUrl, param);
                    long time2 = DateUtils.getTimeStamp();

                    ProgressAction?.Invoke(i, total);
                    //增加请求时间，防止请求过多，服务器忙碌，部分订单超时丢失问题
                    long needDelay = time2 - time1;
                    // Pacing example: if a request spans 120 units, Sleep is called with 180 so
                    // the step takes at least 300. A request spanning 400 gets no sleep.
                    if (needDelay < delay)
                        Sleep(delay - needDelay);

                        string offlineOrderNo = offlineOrder.no;
                        if (result != null && result.IsSucceed())
                        {

                            // IspracticeOrder chooses which table the synced row is deleted from,
                            // while the payment type above is still read from the offline order
                            // table.
                            if(IspracticeOrder)
                            {
                                orderPracticeDao.DeleteByNo(new[] { offlineOrderNo });
                            }
                            else
                            {
                                offLinedOrderDao.DeleteByNo(new[] { offlineOrderNo });
                            }
                           
                        successCount++;
                        }
                        else
                        {
                            failCount++;
                            failedOrders += offlineOrderNo + "，";
                        }
                }


                //退货云订单，剔除后，增加退货和废单两种类型的订单
                for (int l = 0; l < tqOrderOfflineList.Count; l++)
                {
                    // Each record gets a fresh map, so keys from a refund request never reach a
                    // scrap request.
                    var req = Map();

                    var tqOrderOffline = tqOrderOfflineList[l];
                    string orderno = tqOrderOffline.no;
                    string orderDetail = tqOrderOffline.content;
                    int orderType = tqOrderOffline.status; //1是退货，2是废单
                    string url = "";
                    long time3 = DateUtils.getTimeStamp();
                    switch (orderType)
                    {
                        case 1:
                            req.Put("refund_list", orderDetail);
                            url = ApiClient.TQ_REFUND;
                            break;
                        case 2:
                            // Scrap content is split on commas into refund_no and refund_order_no.
                            // For content "R1,O1" the scrap entry carries refund_no R1 and
                            // refund_order_no O1.
                            string[] strs = orderDetail.Split(',');
                            List<TQResult> tqResults = new List<TQResult>();
                            tqResults.Add(new TQResult()
                            {
                                no = orderno,
                                refund_no = strs[0],
                                refund_order_no = strs[1]
                            });
                            req.Put("scrap_list", JsonUtils.ToJson(tqResults));
                            url = ApiClient.TQ_ORDER_SCRAP;
                            break;
                    }

                    var result = HttpRequester.PostSync<Result.BaseResult>(url, req);
                    long time4 = DateUtils.getTimeStamp();

                    // The index continues after the first pass, so with 3 orders and 2 records the
                    // calls use 3 and 4 out of 5.
                    ProgressAction?.Invoke(offlineSyncOrderCount + l, total);
                    //增加请求时间，防止请求过多，服务器忙碌，部分订单超时丢失问题
                    long needDelay = time4 - time3;
                    if (needDelay < delay)
                        Sleep(delay - needDelay);

                    if (result != null && result.IsSucceed())
                    {
                        tqRefundOrderDao.DeleteByNo(new[] { orderno });
                        successCount++;
                    }
                    else
                    {
                        failCount++;
                        failedOrders += orderno + "，";
                    }
                }
            var resultArray = new[] { successCount, failCount };

            var msg = string.Format("同步订单任务：成功{0}笔，失败{1}笔", resultArray[0], resultArray[1]);

            if (failCount > 0)
                msg += "\n失败订单：" + failedOrders;

            LogHelper.Info(msg);

            return resultArray;
        }
    }
}
