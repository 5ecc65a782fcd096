/*
 * Uploads locally stored offline orders in the background through one shared instance. Each call
 * first runs the exception-order check. Then, unless a sync is still running, it loads every
 * offline order and starts a SyncOfflineOrderTask asynchronously. The task's completion callback
 * logs the success and failure counts, or the error, and clears the busy flag.
 */
using Ride.module.database.dbhelper;
using Ride.module.order.model;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using System;
using Ride.module.shop.model;
using Ride.module.shop;

namespace Ride.util{
	public class SyncOfflineOrderUtils{
		private static SyncOfflineOrderUtils mInstance;

		private bool mSyncing = false;
		private SyncOfflineOrderTask mTaskSyncOfflineOrder;

		public static SyncOfflineOrderUtils Get(){
			return mInstance ?? (mInstance = new SyncOfflineOrderUtils());
		}

		/// <summary>
		/// 同步离线订单
		/// </summary>
		public  void SyncOfflineOrder(){
			//异常订单
			ExceptionOrdersUtils.CheckExceptionOrderDao();

			// mSyncing is set just before ExecAsync and cleared in the done callback, so calls
			// made while a sync runs return here.
			if (mSyncing){
				//正在同步，不做处理
				return;
			}

			var dao = DaoManager.Get().OfflineOrderDao();
			var offLineOrders = dao.QueryAll();
			var size = offLineOrders.Count;
			if (!(size > 0)){
				return;
			}
			mTaskSyncOfflineOrder = new SyncOfflineOrderTask(offLineOrders, false);
			mTaskSyncOfflineOrder.SetDoneAction(res =>{
				if (res.IsSucceed){
					// 订单同步任务完成
					int[] data = res.Data;
					// data[0] is the number of orders synced and data[1] the number that failed,
					// as the tip string reports them.
					var num = data[0];
					var fail = data[1];

					var tip = $"订单同步完成：成功{num}笔，失败{fail}笔";
                    LogHelper.Info("自动同步离线账单："+tip);
                }
				else{
					LogHelper.Error(res.Exception, "自动同步离线账单失败");
				}
				mSyncing = false;
			});
			mSyncing = true;
			mTaskSyncOfflineOrder.ExecAsync();
		}
	}
}
