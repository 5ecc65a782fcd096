/*
 * Pushes member payment info for offline orders to the server one entry at a time. Each entry
 * whose request succeeds is deleted by id from the local member info table. Any other outcome,
 * including an exception, leaves the entry for a later run. Requests are paced like the order
 * sync, and the task returns null whether or not anything was sent.
 */
using System;
using System.Collections.Generic;
using Ride.module.database.dbhelper;
using Ride.module.order.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.net.result;
using Ride.util;

namespace Ride.module.runnable.task
{
    /// <summary>
    /// 同步离线订单任务 先把会员信息推过去
    /// </summary>
    public class SyncOfflineOrderVipInfoTask : BaseTask<int[]>
    {
        /// <summary>
        /// 离线订单会员信息列表
        /// </summary>
        private List<OrderVipInfo> mListOfflineOrderVipInfos;

        public SyncOfflineOrderVipInfoTask(List<OrderVipInfo> offlineOrderVipInfos)
        {
            mListOfflineOrderVipInfos = offlineOrderVipInfos;
        }

        protected override int[] Go()
        {
            if (mListOfflineOrderVipInfos == null || mListOfflineOrderVipInfos.Count <= 0)
                return null;

            // The map is reused, but all three keys are overwritten for each entry, so nothing
            // carries over.
            var param = Map();

            var offlineSyncOrderCount = mListOfflineOrderVipInfos.Count;

            var delay = 300;

            var offLinedOrderVipInfoDao = DaoManager.Get().LocalOrderMemberInfoDao();
            //云订单 同步会员信息
            for (int i = 0; i < offlineSyncOrderCount; i++)
            {
                var offlineOrderMemberInfo = mListOfflineOrderVipInfos[i];
                param.Put("pay_info_json", offlineOrderMemberInfo.pay_info_json);
                param.Put("appid", offlineOrderMemberInfo.appid);
                param.Put("vip_no", offlineOrderMemberInfo.vip_no);

                long time1 = DateUtils.getTimeStamp();
                try
                {
                    var result =
                        HttpRequester.PostSync<VipPayInfoResult>(ApiClient.VIP_PAY_RESULT, param);
                    if (result != null && result.IsSucceed())
                    {
                        offLinedOrderVipInfoDao.DeleteByNo(new[] {offlineOrderMemberInfo.id});
                    }
                }
                catch (Exception)
                {
                    
                }
                //增加请求时间，防止请求过多，服务器忙碌，部分订单超时丢失问题
                long time2 = DateUtils.getTimeStamp();
                // The timing spans the try block, so failed requests are paced too. For example, a
                // 100-unit request is followed by Sleep(200).
                long needDelay = time2 - time1;
                if (needDelay < delay)
                    Sleep(delay - needDelay);
            }


            return null;
        }
    }
}
