    /*
     * Keeps the current staff member's held orders in memory and mirrors them to a database row
     * per staff number. A lazily created singleton holds a map keyed by the hang-up timestamp, and
     * its constructor loads the stored map through Init. hangUp, fetch, remove and clear change
     * the map first and then queue an asynchronous Save2db, so memory leads and the database may
     * lag briefly. SetEmpty drops the instance, so the next Get builds a new one and reads
     * whichever staff is current then.
     */
    using System.Collections.Generic;
    using Ride.hardware.printer;
    using Ride.module.database.dbhelper;
    using Ride.module.order.model;
    using Ride.module.order.model.hanguporder;
    using Ride.module.runnable.task;
    using Ride.module.runnable.task.result;
    using Ride.module.shop;
    using Ride.module.shop.model;

    namespace Ride.util
    {
        public class HangupOrderManager
        {
            private static HangupOrderManager sInstance;
            /// <summary>
            /// Keyed by hang_up_id, which is the timestamp string taken in hangUp.
            /// </summary>
            private Map<string, HangupOrder> mMapHangupOrder;

            private HangupOrderManager()
            {
                mMapHangupOrder = new Map<string, HangupOrder>();
                Init();
            }

            public static HangupOrderManager Get()
            {
                // The instance is created lazily without locking, and that first call also reads
                // the database through Init.
                return sInstance ?? (sInstance = new HangupOrderManager());
            }

            public void Init()
            {
                // Only the first row's JSON is loaded. It replaces the map contents only when it
                // parses to a map; a failed or null parse leaves the map as it was.
                var queryByStaffNo = Dao().QueryByStaffNo(StaffNo());
                if (queryByStaffNo != null && queryByStaffNo.Count > 0)
                {
                    var tableModel = queryByStaffNo[0];
                    var map = JsonUtils.FromJson<Map<string, HangupOrder>>(tableModel.content_json, false);
                    if (map != null)
                    {
                        mMapHangupOrder.Clear();
                        mMapHangupOrder.PutAll(map, KeyAlreadyExistAction.REPLACE);
                    }

                    // If several rows exist for one staff number, all of them are deleted. The map
                    // just read from the first row is then written back as the single remaining
                    // row.
                    if (queryByStaffNo.Count > 1)
                    {
                        // 数据异常
                        Dao().DeleteByStaffNo(StaffNo());
                        Save2db();
                    }
                }
            }

            public void hangUp(Order order)
            {
                // The timestamp is both the id and the map key; with REPLACE, a second hang-up
                // under the same stamp overwrites the first.
                var now = DateUtils.getTimeStamp().ToString() ?? "";
                var hangUp = new HangupOrder();
                hangUp.swap(order);
                hangUp.hang_up_id = now;
                hangUp.hangup_no = order.getHangUpNoStr();
                hangUp.order_no = order.getNo();
                mMapHangupOrder.Put(now, hangUp, KeyAlreadyExistAction.REPLACE);
                Reporter.Get().put("挂单", "挂起订单：" + JsonUtils.ToJson(hangUp));
                if (ShopConfigUtils.Get().PrintHangingIsPrint())
                    PrintManager.PrintHangingDataTicket(hangUp, "挂单");
                // Saving comes after reporting and optional printing, so a print failure that
                // throws would stop the save.
                Save2db();
            }

            public HangupOrder fetch(string key)
            {
                // An unknown key returns a new empty HangupOrder instead of null, and nothing is
                // saved in that case.
                var hangupOrder = new HangupOrder();
                if (mMapHangupOrder.ContainsKey(key))
                {
                    hangupOrder = mMapHangupOrder.Get(key);
                    // Fetching takes the order out of the map, so the same key cannot be fetched
                    // twice.
                    mMapHangupOrder.Remove(key);
                    Save2db();
                }

                return hangupOrder;
            }

            public void remove(string time)
            {
                if (mMapHangupOrder.ContainsKey(time))
                {
                    var hangupOrder = mMapHangupOrder.Get(time);
                    mMapHangupOrder.Remove(time);
                    Save2db();
                }
            }

            public Map<string, HangupOrder> getMap()
            {
                // Returns the live map, not a copy. Changes made through it reach the database
                // only when a later call runs Save2db.
                return mMapHangupOrder;
            }

            public void clear()
            {
                var count = mMapHangupOrder.Count;
                if (count > 0)
                {
                    // Reporting happens before Clear because the report needs the orders still in
                    // the map.
                    Reporter.Get().clearHangupOrder(mMapHangupOrder);
                }

                mMapHangupOrder.Clear();
                // Saves even when the map was already empty, so the stored row is overwritten with
                // an empty map.
                Save2db();
            }

            private void Save2db()
            {
                // The lambda reads mMapHangupOrder when the task runs, not when it is queued. It
                // therefore writes the map as it is at that moment, including any later changes.
                SimpleTask task = new SimpleTask(() =>
                {
                    Dao().UpdateByStaffNo(StaffNo(), mMapHangupOrder);
                });
                task.ExecAsync();
            }

            private HangupOrderDao Dao()
            {
                return DaoManager.Get().HangupOrderDao();
            }

            private string StaffNo()
            {
                return ShopConfigUtils.Get().GetCurStaff().no;
            }

            public int getSize()
            {
                return mMapHangupOrder.Count;
            }

            public static void SetEmpty()
            {
                // Only memory is cleared. The database row stays, so a later Get reloads it
                // through Init.
                sInstance?.mMapHangupOrder.Clear();
                sInstance = null;
            }
        }
    }
