/*
 * Runs the shift handover screen. When it opens, it binds Enter, Up and Down to the history popup.
 * Unless the app is in offline mode, it also uploads stored member info for offline orders and
 * fetches the last ten handover records. After a PostDelay it loads the current shift report and
 * starts an order sync if offline or early-refund orders are stored. Once initialization ends, a
 * background thread rewrites the local product table from the in-memory product pool. The report
 * in mHandoverReport feeds the cash-count dialog and the logout flow. mSyncing, set while a sync
 * task runs, makes logout and exit refuse with a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ride.hardware;
using Ride.hardware.osd;
using Ride.hardware.printer;
using Ride.module.database.dbhelper;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.net;
using Ride.net.Result;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.Resources;

namespace Ride.view.dialog
{
    /// <summary>
    /// 交班确认
    /// </summary>
    public partial class HandoverDialog : BaseDialog
    {
        /// <summary>
        /// Null until a report load succeeds. Logout can replace it with the report returned in
        /// blind mode. ShowCalc and the logout ticket print read it.
        /// </summary>
        private HandoverReportResult mHandoverReport;
        /// <summary>
        /// Set just before the sync task starts and again on each progress callback. The done
        /// action clears it.
        /// </summary>
        private bool mSyncing = false;
        /// <summary>
        /// True only while the AfterInit thread is rewriting the product table.
        /// </summary>
        private bool IsSyncStock = false;

        /// <summary>
        /// Blind handover flag from shop config. When true, the report totals stay masked and
        /// Logout asks for the counted cash before logging out.
        /// </summary>
        private bool mHandOver = false;
        private SyncOfflineOrderTask mTaskSyncOfflineOrder;
        private SyncOfflineOrderVipInfoTask mSyncOfflineOrderVipInfoTask;
        /// <summary>
        /// Invoked after the dialog has closed, either on a successful logout or on a confirmed
        /// direct exit.
        /// </summary>
        public Action ActionExit;

        public HandoverDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {

            // Enter prints the selected history record, and Up and Down move the selection. Each
            // handler returns at once unless the history popup is open. REPLACE overrides any
            // existing binding for that key.
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Return, new Action(this.OnEnter), KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Up, new Action(Up), KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Down, new Action(Down), KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
            // Read before the offline check, so the blind flag is known even in offline mode.
            mHandOver = ShopConfigUtils.Get().GetBlindHandOver();
            // In offline mode nothing is fetched or synced, so mHandoverReport stays null. Logout
            // also refuses in this mode.
            if (@global.Global.sOfflineMode)
            {
                return;
            }
            SyncOfflineOrderVipInfo();

            SetHandoverHistoryList();

            // The report load and sync are deferred through PostDelay. The isClosed check covers
            // the dialog being closed before the callback runs.
            PostDelay(() =>
            {
                if (isClosed) return;
                LoadHandoverReport();

                // Offline orders and early-refund orders both count toward starting a sync. For
                // example, 0 offline orders and 2 refunds still starts one.
                int count = DaoManager.Get().OfflineOrderDao().QueryAll().Count; // 离线订单数
                count += DaoManager.Get().TqRefundOrderDao().QueryAll().Count; // 提前退的订单数
                if (count > 0)
                {
                    SyncOfflineOrder();
                }
            }, 100, true);
        }

        /// <summary>
        /// Starts an async upload of stored order member info when at least one record exists.
        /// Nothing here waits for it to finish.
        /// </summary>
        private void SyncOfflineOrderVipInfo()
        {
            List<OrderVipInfo> vipInfoList = DaoManager.Get().LocalOrderMemberInfoDao().QueryAll();
            int count = vipInfoList.Count;
            if (count <= 0)
            {
                return;
            }
            
            mSyncOfflineOrderVipInfoTask = new SyncOfflineOrderVipInfoTask(vipInfoList);
            mSyncOfflineOrderVipInfoTask.ExecAsync();
        }

        public override void InitView()
        {
            base.InitView();
            HideTitleBar();
            btnExit.Click += (o, a) =>
            {
                Exit();
                a.Handled = true;
            };
            btnLogout.Click += (o, a) =>
            {
                Logout();
                a.Handled = true;
            };

            btCalc.Click += (o, a) =>
            {
                ShowCalc();
                a.Handled = true;
            };

            rbRedactPsw.Click += (o, a) =>
            {
                RedactPsw();
                a.Handled = true;
            };


            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });
            ViewOnClick.OnClickDown(gHandoverHistory, (sender, e) =>
            {
                ShowHandoverHistoryList();
                e.Handled = true;
            });
            this.gTopTitle.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Grid_MouseLeftButtonDown);
            this.gTopTitle.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(Grid_MouseLeftButtonUp);
            this.gTopTitle.PreviewMouseMove += new MouseEventHandler(Grid_MouseMove);

            HandOverShotCut shotCut = HandOverShotCut.Get();
            btCalc.Content = "点钞器(" + shotCut.ShowCalc + ")";
            rbRedactPsw.Content = "修改密码(" + shotCut.RedactPsw + ")";
        }

        protected override void AfterInit()
        {
            // Skipped when Debug.debug is set, so the product table is left unchanged.
            if (Debug.debug)
            {
                return;
            }
            // The work runs on a new thread. Because string literals are interned, any other lock
            // on the same "Save2db" literal in the process uses the same lock object.
            Thread threadSaveProSelect = new Thread(delegate ()
            {
                lock ("Save2db")
                {
                    IsSyncStock = true;
                    List<Product> list = ProPool.Get().MapPro.Values.ToList();
                    // Products are serialized in pages of 2000. For example, 4500 products give
                    // ceil(4500/2000) = 3 JSON strings holding 2000, 2000 and 500 products. A pool
                    // of 2000 or fewer, even an empty one, gives a single string.
                    int pageSize = 2000;
                    List<string> jsonList = new List<string> { };
                    if (list != null && list.Count > pageSize)
                    {
                        double totalPage = Math.Ceiling((double)list.Count / pageSize);
                        for (int page = 0; page < totalPage; page++)
                        {
                            List<Product> li = list.Skip(page * pageSize).Take(pageSize).ToList();
                            jsonList.Add(JsonUtils.ToJson(li));
                        }
                    }
                    else
                    {
                        jsonList.Add(JsonUtils.ToJson(list));
                    }
                    // The table is cleared before the insert, so stored rows mirror only the
                    // current pool.
                    DaoManager.Get().ProductDao().DeleteAll();
                    DaoManager.Get().ProductDao().Insert(jsonList);
                    IsSyncStock = false;
                }

            });
            threadSaveProSelect.Start();
        }

        public void ShowCalc()
        {
            // Both shift times are null when no report has loaded yet.
            new ShowCalcDialog(mHandoverReport?.begin_time, mHandoverReport?.end_time, this).ShowDialog();
        }

        public void RedactPsw()
        {
            new ChangeStaffPasswordDialog(null).ShowDialog();
        }

        /// <summary>
        /// Handover and logout. The checks run in order: offline mode, a running sync, a missing
        /// report, then pending offline orders. A missing report triggers a reload and asks the
        /// user to retry. Pending offline orders produce an offer to sync instead of logging out.
        /// </summary>
        public void Logout()
        {
            if (@global.Global.sOfflineMode)
            {
                ToastWaring("离线登录禁止交接班退出,请正式登陆后再进行该操作");
                return;
            }
            if (mSyncing)
            {
                ToastWaring("等待离线订单同步后再继续操作");
                return;
            }
            if (mHandoverReport == null)
            {
                LoadHandoverReport();
                ToastWaring("请先刷新交接班数据");
                return;
            }
            // Only offline orders count here; early-refund orders do not block logout.
            int count = DaoManager.Get().OfflineOrderDao().QueryAll().Count; // 离线订单数
            if (count > 0)
            {
                AlertDialog("有" + count + "笔离线订单，是否同步", new Action(this.SyncOfflineOrder), null, "同步", "取消");
                return;
            }
            var map = Map("report_no", mHandoverReport.report_no);
            string real_cash = "";
            // In blind mode the counted cash is requested. Cancelling the input leaves real_cash
            // empty, and logout is abandoned.
            if (mHandOver)
            {
                InputDialog.InputPriceDialog inputDialog = new InputDialog.InputPriceDialog(this);
                inputDialog.SetLimit(1000000.0f);
                inputDialog.tvTitle.Text = "请输入交接班交款现金金额";
                inputDialog.tvHint.Text = "请输入现金金额";
                inputDialog.SetAction((s) =>
                {
                    // Rejects empty input, or a value below zero after DecimalUtils.Trim(s, 2).
                    if (StringExtensions.IsEmpty(s) || DecimalUtils.Trim(s, 2) < 0)
                    {
                        ToastWaring("输入有误，请重新输入!");
                        return false;
                    }
                    real_cash = s;
                    return true;
                });
                inputDialog.ShowDialog();
                if (StringExtensions.IsEmpty(real_cash))
                {
                    return;
                }

                map.Put("real_cash", real_cash);
                try
                {
                    // The report is requested again synchronously with the cash included. If the
                    // request throws, the earlier report is kept and logout continues.
                    mHandoverReport = HttpRequester.PostSync<HandoverReportResult>(ApiClient.HAND_OVER_REPORT, map, 10);
                }
                catch (Exception e)
                {
                    LogHelper.Warn(e, "请求盲交打印数据异常");
                }
            }

            // The same map is posted, so the logout request carries report_no and, in blind mode,
            // real_cash.
            HttpRequester.Post<BaseResult>(ApiClient.LOGOUT, map, (BaseResult suc) =>
            {
                if (suc.IsSucceed())
                {
                    CashBoxUtils.OpenCashBox();
                    // The ticket prints from mHandoverReport, which in blind mode is the report
                    // returned after the cash was sent.
                    if (ShopConfigUtils.Get().GetIsPrintHandTrick())
                        PrintManager.Get().PrintHandoverTicket(mHandoverReport.print_data);
                    Toast.SuccessGlobal(suc.errmsg);
                    LogHelper.OpRecord("交接班并退出");
                    Reporter.Get().handoverAndLogout();
                    OsdContentMarker.Get().logout(true);
                    Close();
                    ActionExit?.Invoke();
                }
                else
                {
                    ToastWaring(suc.errmsg);
                }
            });
        }

        public void ShowHandoverHistoryList()
        {
            // The popup cannot open while the list is empty, for example before the history
            // request has returned.
            if (!lvHandoverHistoryList.HasItems)
            {
                ToastWaring("未查询到交接班数据，请稍后重试");
                return;
            }
            // Opening the popup focuses the list and selects the first record, so Enter, Up and
            // Down act on it straight away.
            HandoverHistoryPopup.IsOpen = !HandoverHistoryPopup.IsOpen;
            if (HandoverHistoryPopup.IsOpen)
            {
                lvHandoverHistoryList.Focus();
                lvHandoverHistoryList.SelectedIndex = 0;
                OnAutoScrollToCurrentItem(lvHandoverHistoryList, 0);
            }
        }

        private void OnEnter()
        {
            if (!HandoverHistoryPopup.IsOpen) return;
            object item = lvHandoverHistoryList.SelectedItem;
            if (item is HandoverHistory his)
            {
                // print_data is stored as JSON and parsed into a list of string lists before
                // printing.
                List<List<string>> splitList = JsonUtils.FromJson<List<List<string>>>(his.print_data);
                PrintManager.Get().PrintHandoverTicket(splitList);
            }
            // The popup closes whether or not a record was selected.
            HandoverHistoryPopup.IsOpen = false;
        }

        private void Up()
        {
            if (!HandoverHistoryPopup.IsOpen) return;
            lvHandoverHistoryList.Focus();
            int index = lvHandoverHistoryList.SelectedIndex;
            // Stops at the first row; an index of -1 (no selection) also stays unchanged.
            if (index <= 0)
            {
                return;
            }
            index -= 1;
            lvHandoverHistoryList.SelectedIndex = index;
            OnAutoScrollToCurrentItem(lvHandoverHistoryList, index);
        }

        private void Down()
        {
            if (!HandoverHistoryPopup.IsOpen) return;
            if (!lvHandoverHistoryList.HasItems) return;

            lvHandoverHistoryList.Focus();
            int index = lvHandoverHistoryList.SelectedIndex;
            int size = lvHandoverHistoryList.Items.Count;
            // Stops at the last row. With no selection the index goes from -1 to 0.
            if (index >= size - 1)
            {
                return;
            }
            if (index < size)
            {
                index += 1;
            }
            lvHandoverHistoryList.SelectedIndex = index;
            OnAutoScrollToCurrentItem(lvHandoverHistoryList, index);
        }

        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            // Scrolls only for an index inside the item range; -1 or an index past the end does
            // nothing.
            if (listBox?.Items != null && listBox.Items.Count > index && index >= 0)
                listBox.ScrollIntoView(listBox.Items[index]);
        }

        /// <summary>
        /// Both buttons close the dialog. Only confirming posts the direct logout without waiting
        /// for its result, records the exit and invokes ActionExit.
        /// </summary>
        public void Exit()
        {
            if (mSyncing)
            {
                ToastWaring("等待离线订单同步后再继续操作");
                return;
            }

            AlertDialog("确定退出", () =>
            {
                Close();
                HttpRequester.Post<BaseResult>(ApiClient.LOGOUT_DIRECT);
                LogHelper.OpRecord("直接退出");
                OsdContentMarker.Get().logout(false);
                Reporter.Get().logout();
                ActionExit?.Invoke();
            }, () =>
            {
                Close();
            }, "确定", "取消");
        }

        /// <summary>
        /// Returns early if a sync is already running or no offline or refund orders are stored.
        /// Only the offline order list is passed to the task.
        /// </summary>
        private void SyncOfflineOrder()
        {
            if (mSyncing)
            {
                return;
            }

            OfflineOrderDao dao = DaoManager.Get().OfflineOrderDao();
            List<OffLineOrder> list = dao.QueryAll();
            int refundCount = DaoManager.Get().TqRefundOrderDao().QueryAll().Count;
            int size = list.Count + refundCount;
            if (size <= 0)
            {
                return;
            }

            // Progress reaches the bar through RunOnUiThread and is skipped once the dialog has
            // closed. For example, cur 3 of total 12 gives (3/12)*100 = 25.
            mTaskSyncOfflineOrder = new SyncOfflineOrderTask(list) { ProgressAction = (int cur, int total) =>
            {
                mSyncing = true;
                if (!isClosed)
                {
                    RunOnUiThread(() =>
                    {
                        ProgressBar.Value = ((float) cur / total) * 100;
                        ProgressBar.Text = cur.ToString();
                    });
                }
            } };
            mTaskSyncOfflineOrder.SetDoneAction((TaskResult<int[]> res) =>
            {
                if (res.IsSucceed)
                {
                    // Data holds the succeeded count at index 0 and the failed count at index 1.
                    // The report reloads only if at least one order succeeded.
                    int[] result = res.Data;
                    int succeedCount = result[0];
                    int errorCount = result[1];
                    string msg = string.Format("订单同步完成：成功{0}笔，失败{1}笔", succeedCount, errorCount);
                    if (succeedCount > 0) LoadHandoverReport();
                    if (errorCount == 0)
                    {
                        ToastSuccess(msg);
                    }
                    else
                    {
                        ToastWaring(msg);
                    }

                    RunOnUiThread(() =>
                    {
                        if (isClosed) return;
                        ProgressBar.Value = 100;
                        ProgressBar.Text = (succeedCount + errorCount).ToString();
                    });
                }
                else
                {
                    ToastWaring(res.ErrMsg);
                }

                // Cleared on success and on failure, which lets logout and exit work again.
                mSyncing = false;
            });
            // Set before the task starts, so a second call returns early even before the first
            // progress callback.
            mSyncing = true;
            ToastInfo("正在同步离线订单..");
            ProgressBar.Visibility = Visibility.Visible;
            mTaskSyncOfflineOrder.ExecAsync();
        }

        private void LoadHandoverReport()
        {
            // Both callbacks also check isClosed, so a response that arrives after closing is
            // dropped.
            if (isClosed) return;

            HttpRequester.Post<HandoverReportResult>(ApiClient.HAND_OVER_REPORT, Map(), (HandoverReportResult res) =>
            {
                if (isClosed)
                {
                    return;
                }

                if (res.IsSucceed())
                {
                    OnLoadHandOverDataSucceed(res);
                }
                else
                {
                    ToastWaring(res.errmsg);
                }
            }, (string error) =>
            {
                if (isClosed)
                {
                    return;
                }
                ToastWaring(error);
            });
        }

        private void SetHandoverHistoryList()
        {
            ParamsMap paramsMap = new ParamsMap();
            // Requests the first page with size 10, which is sent as a float.
            paramsMap.Put("page", "1");
            paramsMap.Put("size", 10f);
            HttpRequester.Post<HandoverHistoryListResult>(ApiClient.HAND_OVER_HISTORY_LIST, paramsMap, (HandoverHistoryListResult res) =>
            {
                if (isClosed) return;
                if (res.IsSucceed())
                {
                    lvHandoverHistoryList.ItemsSource = res.list;
                    // Refresh re-renders the rows after the ItemsSource swap.
                    lvHandoverHistoryList.Items.Refresh();
                }
                else
                {
                    ToastWaring(res.errmsg);
                }
            }, delegate (string error)
            {
                if (isClosed) return;
                ToastWaring(error);
            });
        }

        private void OnLoadHandOverDataSucceed(HandoverReportResult data)
        {
            if (data == null)
            {
                return;
            }
            mHandoverReport = data;
            tvStaffName.Text = data.staff;
            Staff staff = ShopConfigUtils.Get().GetCurStaff();
            // The staff number is shown only when the report's staff name matches the logged-in
            // staff member's name.
            if (staff.name.Equals(data.staff))
            {
                tvStaffNo.Visibility = Visibility.Visible;
                tvStaffNo.Text = "工号:" + staff.no;
            }
            else
            {
                tvStaffNo.Visibility = Visibility.Collapsed;
            }
            // Totals are masked first. In blind mode they stay masked and the stat list is left
            // unfilled.
            tvOrderCount.Text = "***";
            tvTotalPrice.Text = "***";
            tvWorkTime.Text = "班次时间：" + data.begin_time + " 至 " + data.end_time;
            if (mHandOver)
            {
                return;
            }
            lvStat.ItemsSource = data.stat_list;
            TotalStat totalStat = data.stat;
            tvOrderCount.Text = totalStat.order_count;
            // A price that already contains "*" is shown as is; any other value is formatted.
            tvTotalPrice.Text = totalStat.original_price.Contains("*") ? totalStat.original_price : DecimalUtils.Format(totalStat.original_price);
        }

        protected override bool OnEscKeyDown()
        {
            Exit();
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }
            // Shortcut keys from HandOverShotCut are tried only when base handling has not marked
            // the event handled.
            HotKeyManager.Get().Handle(HandOverShotCut.Get(), e, true);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Growl toasts go to this dialog's panel while it is active and are released on
            // deactivation.
            HandyControl.Controls.Growl.SetGrowlParent(this.GrowlPanel, true);
            // Shortcuts attach on each activation and detach when the dialog closes.
            HandOverShotCut.Get().Attach(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            HandOverShotCut.Get().Detach();
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(this.GrowlPanel, false);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!mSyncing) return;

            // While a sync is running, closing shows this warning.
            ToastWaring("等待离线订单同步后再继续操作");
            e.Cancel = false;
        }

        /// <summary>
        /// State for dragging the window by its top title grid.
        /// </summary>
        private Point startPoint;
        private bool isDragging = false;
        
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;
            isDragging = true;
            startPoint = e.GetPosition(this);
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isDragging) return;
            Point currentPoint = e.GetPosition(this);
            double deltaX = currentPoint.X - startPoint.X;
            double deltaY = currentPoint.Y - startPoint.Y;

            // startPoint is never updated because the window moves by the same delta the mouse
            // did. For example, a press at x 10 and a move to x 15 shifts the window 5, which puts
            // the mouse back near x 10 relative to the window.
            this.Left += deltaX;
            this.Top += deltaY;
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isDragging = false;
        }

        public void OnClickPrintHandoverHistory(object sender, MouseButtonEventArgs e)
        {
            // Finds the row under the click. A click outside any row returns without marking the
            // event handled.
            var item = ItemsControl.ContainerFromElement(lvHandoverHistoryList, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null)
            {
                return;
            }
            if (item.DataContext is HandoverHistory his)
            {
                List<List<string>> splitList = JsonUtils.FromJson<List<List<string>>>(his.print_data);
                PrintManager.Get().PrintHandoverTicket(splitList);
                HandoverHistoryPopup.IsOpen = false;
            }
            e.Handled = true;
        }
    }
}
