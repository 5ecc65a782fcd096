    /*
     * Turns order events and a few direct calls into operation-log entries, and queues uploads of
     * those logs per date. OpDetailUtils is a lazily created singleton, and RegisterEventWatcher
     * subscribes it to the order event bus. It then formats messages for cart additions, payments
     * and finished orders and passes them to put. put wraps each message in an OpLogModel with the
     * current staff and hands it to Reporter. Every entry and every commit request is dropped
     * unless the shop's ReportOpLog setting is on, and a failure reading that setting counts as
     * off.
     */
    using System;
    using Ride.module.member.model;
    using Ride.module.order.@event;
    using Ride.module.order.model;
    using Ride.module.other;
    using Ride.module.runnable;
    using Ride.module.runnable.task;
    using Ride.module.runnable.task.result;
    using Ride.module.shop;
    using Ride.module.shop.model;

    namespace Ride.util
    {
        /// <summary>
        /// Progress record for one date's log upload. sync_ing marks an upload in flight, and
        /// AddCommitTask sets status 4 and remark when the upload fails.
        /// </summary>
        public class FetchLogTask
        {
            public int total { get; set; }

            public int offset { get; set; }

            public int status { get; set; }

            public int taskId { get; set; }

            public string remark { get; set; }

            public bool sync_ing { get; set; }
        }

        public class OpDetailUtils : OrderEventWatcher, OpEventWatcher
        {
            private static OpDetailUtils mInstance;
            /// <summary>
            /// Keyed by the date string passed to AddCommitTask. Entries are replaced but never
            /// removed.
            /// </summary>
            private Map<string, FetchLogTask> mMapTask;

            public static OpDetailUtils Get()
            {
                return mInstance ?? (mInstance = new OpDetailUtils());
            }

            private OpDetailUtils()
            {
                mMapTask = new Map<string, FetchLogTask>();
            }

            public void RegisterEventWatcher()
            {
                // Only the order event bus is subscribed here, so only order events arrive through
                // this call.
                OrderEventBus.Get().Register(this);
            }

            public void OnMemberLogin(Member member)
            {
                if (member == null) return;
            }

            public void OnMemberLogout(Member member)
            {
                if (member == null) return;
            }

            public void OnAddedPro(OrderPro pro)
            {
                // The line is the product name, the quantity formatted by Format4, the unit name
                // and a closing full stop.
                var format = pro.Name + "，数量：" + DecimalExtensions.Format4(pro.Num) + pro.UnitName + "。";
                put("商品加入购物车", format);
            }

            public void OnDelPro(OrderPro pro)
            {
            }

            public void OnEditPro(OrderPro pro)
            {
            }

            public void OnAddPayMethod(PayMethod pay)
            {
                var format = "收款，" + pay.Name + "：" + DecimalExtensions.Format(pay.price) + "。";
                // Cash payments, matched on the name field, also show the entered amount next to
                // the paid amount. The face-payment suffix is added in either case.
                if (pay.name.Equals("现金支付"))
                {
                    format = "收款，" + pay.Name + "：输入金额：" + DecimalExtensions.Format(pay.inputPrice) +
                             "，支付金额：" + DecimalExtensions.Format(pay.price) + "。";
                }

                if (pay.is_face_pay)
                {
                    format += "（刷脸支付）";
                }

                put("支付收款", format);
            }

            public void OnOrderDataChanged()
            {
            }

            public void OnPreFinish(Order order)
            {
            }

            public void OnFinish(Order order)
            {
                var total_price = order.getTotalPrice();
                var receive_price = order.getPaidPrice();
                var format = "结算完成，单号：" + order.getNo() + "，";
                var change_price = order.change_price;
                // When change was given, it is added back to the paid amount before comparing with
                // the total.
                if (change_price.CompareTo(0f) > 0)
                {
                    receive_price += change_price;
                }

                // For example, a total of 50, paid 40 and change 10 gives received 50. That equals
                // the total, so the total, received amount and discount are logged, followed by
                // the change of 10. Any other received amount logs the total only.
                if (total_price.CompareTo(receive_price) == 0)
                {
                    var discounts_price = order.getDiscountsPrice();
                    format = format + "总价：" + DecimalExtensions.Format(total_price) + "，实收：" +
                             DecimalExtensions.Format(receive_price) + "，优惠：" +
                             DecimalExtensions.Format(discounts_price);
                }
                else
                {
                    format = format + "总价：" + DecimalExtensions.Format(total_price);
                }

                if (change_price.CompareTo(0f) > 0)
                {
                    format = format + "，找零：" + DecimalExtensions.Format(change_price);
                }

                format = format + "。";
                put("结算完成", format);
            }

            public void OnClear(Order order)
            {
            }

            public void OnManualClear(Order order)
            {
            }

            public void OnPayError(PayMethod payMethod, string msg)
            {
            }

            public void OnUnregister(OrderEventWatcher watcher)
            {
            }

            private Staff staff()
            {
                return ShopConfigUtils.Get().GetCurStaff();
            }

            /// <summary>
            /// Entries without a type are filed under the "其他" type.
            /// </summary>
            public void put(string detail)
            {
                if (!reportOpLog()) return;
                put("其他", detail);
            }

            public void put(string type, string detail)
            {
                if (!reportOpLog()) return;

                // Any exception while building or reporting the entry is swallowed, so a logging
                // failure never reaches the order flow.
                try
                {
                    var op = new OpLogModel(type, staff());
                    op.setDetail(detail);
                    Reporter.Get().putDetail(op);
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            public void SearchProByBarCode(string code, bool exact = true)
            {
                if (!reportOpLog()) return;
                var format = (exact ? "精确搜索" : "模糊搜索") + " ：" + code;
                put("扫商品码", format);
            }

            public void ScanPayBarCode(string code, bool isFace)
            {
                if (!reportOpLog()) return;
                var format = "扫描付款码：" + code;
                if (isFace)
                {
                    format += "(刷脸支付)";
                }

                put("扫付款码", format);
            }

            /// <summary>
            /// Any exception while reading the shop config is treated as logging turned off.
            /// </summary>
            private bool reportOpLog()
            {
                try
                {
                    return ShopConfigUtils.Get().ReportOpLog();
                }
                catch (Exception)
                {
                    return false;
                }
            }

            public void OnOpenPayDialog()
            {
                put("其他", "打开支付界面");
            }

            public void OnOpenSettingDialog()
            {
            }

            public void OnSearchMember(string keyword)
            {
            }

            public void AddCommitTask(string date)
            {
                if (!reportOpLog()) return;
                LogHelper.Info("收到提交明细记录请求：" + date);
                var isCurrentDay = date.Equals(DateUtils.FormatDate(DateTime.Now, "yyyy-MM-dd"));
                var taskMap = mMapTask;

                var fetchLogTask = taskMap.Get(date);
                // A date whose earlier upload is still marked sync_ing is refused and only logged.
                // A finished or failed entry is replaced by a fresh one.
                if (fetchLogTask != null && fetchLogTask.sync_ing)
                {
                    LogHelper.Info("操作明细日志任务正在上传：" + JsonUtils.ToJson(fetchLogTask));
                    return;
                }

                // The placeholder is stored before enqueueing, so a second request that arrives
                // before the task finishes sees sync_ing and is refused.
                var t = new FetchLogTask
                {
                    sync_ing = true
                };
                taskMap.Put(date, t, KeyAlreadyExistAction.REPLACE);

                // On success, result.Data replaces the placeholder with sync_ing cleared. On
                // failure, the stored entry, if any, is marked status 4 with the error message and
                // sync_ing cleared, so the date can be submitted again.
                TaskManager.Get().Enqueue<FetchLogTask>(new CommitOpLogTask(date), result =>
                {
                    if (result.IsSucceed)
                    {
                        var tt = result.Data;
                        tt.sync_ing = false;
                        taskMap.Put(date, tt, KeyAlreadyExistAction.REPLACE);
                    }
                    else
                    {
                        var tt = taskMap.Get(date);
                        if (tt == null) return;
                        tt.status = 4;
                        tt.sync_ing = false;
                        tt.remark = result.ErrMsg;
                    }
                });
            }
        }
    }
