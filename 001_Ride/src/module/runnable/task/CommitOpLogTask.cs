/*
 * Uploads one day's operation detail log rows from the local database in pages of 500, then marks
 * them synced. For today, only rows with sync_flag 0 are sent and no progress is reported. For any
 * other date, a server progress task is opened first, its task_id goes with every later request,
 * and progress is posted with status 1 at the start, 2 after each page and 3 at the end.
 * OnException reports status 4 if a task_id was obtained. The result carries the total, the
 * offset, the final status and the task id.
 */
using Ride.module.database.dbhelper;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Linq;
using Net = Ride.net;

namespace Ride.module.runnable.task
{
    public class CommitOpLogTask : BaseTask<FetchLogTask>
    {
        private string date;
        private string mTaskId;
        private readonly bool isToday;

        public CommitOpLogTask(string date)
        {
            this.date = date;
            // isToday is fixed at construction by comparing date with today's yyyy-MM-dd, so a
            // task built before midnight keeps treating that date as today.
            isToday = date.Equals(DateUtils.FormatDate(DateTime.Now, "yyyy-MM-dd"));
        }


        protected override FetchLogTask Go()
        {
            if(IsEmpty(date)) Error("date不能为空");
            // Interning gives every task for the same date the same lock object, so uploads of one
            // date do not overlap within this process.
            lock (string.Intern("commitOpLog" + date))
            {
                var task = new FetchLogTask();
                var dao = DaoManager.Get().OpDetailLogDao();
                var where = "date = '" + date + "'";
                // Only today's rows are filtered by sync_flag. For past dates, every row of that
                // date is counted and sent.
                if(isToday) where += " and sync_flag = 0";
                var total = dao.Count(where, "date");
                task.total = total;
                var offset = 0;
                var status = 1;
                int limit = 500;
                var data = new Map<string, string>();
                data.Put("shop_id", ShopConfigUtils.Get().GetShopId(), KeyAlreadyExistAction.REPLACE);
                data.Put("total_count", total.ToString(), KeyAlreadyExistAction.REPLACE);
                // suc_count and offset start at 0 and status starts at 1 for the opening progress
                // report.
                data.Put("suc_count", offset.ToString(), KeyAlreadyExistAction.REPLACE);
                data.Put("offset", offset.ToString(), KeyAlreadyExistAction.REPLACE);
                data.Put("status", status.ToString(), KeyAlreadyExistAction.REPLACE);
                data.Put("date", date, KeyAlreadyExistAction.REPLACE);
                if (!isToday)
                {
                    var res =
                        Net.RestCsharp.HttpRequester.PostSync<LorsaliaResult<Dictionary<string, string>>>(
                            ApiClient.REPORT_FETCH_TASK_PROGRESS, data);
                    CheckResult(res);
                    // The server-issued task id is read from the response and sent with every
                    // later request for this date.
                    mTaskId = res.data["task_id"];
                    data.Put("task_id", mTaskId, KeyAlreadyExistAction.REPLACE);
                }

                var where_in = "";
                // This bounds the number of loop passes at total / 500 + 100. For 1,200 rows that
                // gives 102, and because of the pre-decrement at most 101 pages are sent.
                var timeout = total / limit + 100;
                // The offset advances by the number of rows sent. Sync flags are set only after
                // the loop, so today's sync_flag = 0 result set does not shift while the pages are
                // read.
                var list = dao.Query(limit, offset, where);
                LogHelper.Info("opLogModelsCount " +  list.Count);
                while (list.Count > 0 && --timeout >0)
                {
                    status = 2;
                    offset += list.Count;
                    //上报到服务器
                    data.Put("data", JsonUtils.ToJson(list), KeyAlreadyExistAction.REPLACE);
                    var res =
                        Net.RestCsharp.HttpRequester.PostSync<LorsaliaResult<Dictionary<string, string>>>(
                            ApiClient.COMMIT_DETAIL_OP_LOG, data);
                    CheckResult(res);
                    if (!isToday)
                    {
                        // After each page, progress is posted with status 2 and with suc_count and
                        // offset equal to the rows sent so far.
                        data.Put("suc_count", offset.ToString(), KeyAlreadyExistAction.REPLACE);
                        data.Put("offset", offset.ToString(), KeyAlreadyExistAction.REPLACE);
                        data.Put("status", status.ToString(), KeyAlreadyExistAction.REPLACE);
                        Net.RestCsharp.HttpRequester.PostSync<LorsaliaResult<Dictionary<string, string>>>(ApiClient.REPORT_FETCH_TASK_PROGRESS, data);
                    }

                    // Builds a quoted, comma-terminated id list across all pages for SetSyncFlag.
                    // Ids a and b become 'a','b',.
                    where_in = list.Aggregate(where_in, (current, m) => current + "'" + m.flag_id + "',");

                    // Waits one second between pages.
                    Sleep(1000);
                    list = dao.Query(limit, offset, where);
                }

                status = 3;
                if (!isToday)
                {
                    data.Put("suc_count", offset.ToString(), KeyAlreadyExistAction.REPLACE);
                    data.Put("offset", offset.ToString(), KeyAlreadyExistAction.REPLACE);
                    data.Put("status", status.ToString(), KeyAlreadyExistAction.REPLACE);
                    Net.RestCsharp.HttpRequester.PostSync<LorsaliaResult<Dictionary<string, string>>>(ApiClient.REPORT_FETCH_TASK_PROGRESS,
                        data);
                }

                // Rows are flagged only after every page was sent. If any request throws earlier,
                // this line is not reached and no rows from this run are flagged.
                dao.SetSyncFlag(where_in);
                task.status = status;
                task.total = total;
                // For today no server task is opened, so mTaskId is still null here.
                task.taskId = DecimalUtils.ParseInt(mTaskId);
                task.offset = offset;
                return task;
            }
        }

        /// <summary>
        /// Logs the failure. If a server task was opened, it reports status 4 with the exception
        /// message as the remark. Errors from that report are swallowed.
        /// </summary>
        protected override void OnException(Exception ex)
        {
            LogHelper.Error(ex, "上报操作明细日志失败");
            try
            {
                if (mTaskId != null)
                {
                    var data = new Map<string, string>();
                    data.Put("shop_id", ShopConfigUtils.Get().GetShopId(), KeyAlreadyExistAction.REPLACE);
                    data.Put("remark", ex.Message, KeyAlreadyExistAction.REPLACE);
                    data.Put("task_id", mTaskId, KeyAlreadyExistAction.REPLACE);
                    data.Put("status", "4", KeyAlreadyExistAction.REPLACE);
                    Net.RestCsharp.HttpRequester.PostSync<LorsaliaResult<object>>(ApiClient.REPORT_FETCH_TASK_PROGRESS,
                        data);
                }
            }
            catch(Exception)
            {
            }
        }
    }
}
