/*
 * Settings dialog that finds scales on the local network, imports data to a chosen one, and
 * manages a local Toledo helper service. A refresh pings every host in the machine's /24 subnet on
 * a background task and shows the responders in lvSyncScale. mSyncScale holds the full scan
 * result, which the debug-only filter box narrows by IP substring. Clicking a list item runs
 * SycnScaleApi.Imort on a background task and reports the counts it returns. The install/restart
 * button acts according to mToledoServiceStatus, which CheckToledoServiceStatus refreshes from the
 * registry and the process list.
 */
using HandyControl.Controls;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.sync_scale;
using Ride.util;
using Ride.view.dialog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Window = System.Windows.Window;

namespace Ride.view.control.settingwindow
{
    public partial class SyncScaleSettingFragment : BaseDialog
    {
        /// <summary>
        /// The unfiltered result of the last scan. It is replaced wholesale by GetOtherDevice, and
        /// the filter always starts from it.
        /// </summary>
        private List<SyncScale> mSyncScale;

        /// <summary>
        /// Starts with the same text CheckToledoServiceStatus uses for a missing registry key, so
        /// the button opens the installer until a check says otherwise.
        /// </summary>
        private string mToledoServiceStatus = "未安装";

        public SyncScaleSettingFragment(Window window) : base(window)
        {
            this.InitializeComponent();
        }

        protected override void InitData()
        {
            mSyncScale = new List<SyncScale>();
            CheckToledoServiceStatus();
        }

        public override void InitView()
        {
            // The handler below is attached even when the box is hidden, but only a visible box
            // can receive input.
            if (Debug.debug) tbInput.Visibility = Visibility.Visible;
            tbInput.TextChanged += (object sender, TextChangedEventArgs args) => {
                List<SyncScale> syncScalesFilter = new List<SyncScale>();
                string inputText = tbInput.Text;
                if (inputText.IsEmpty())
                {
                    lvSyncScale.ItemsSource = mSyncScale;
                    lvSyncScale.Items.Refresh();
                }
                else
                {
                    syncScalesFilter.AddRange(mSyncScale.Where((SyncScale scale) => { return scale.ip.Contains(inputText); }));
                    lvSyncScale.ItemsSource = syncScalesFilter;
                    lvSyncScale.Items.Refresh();
                }
                args.Handled = true;
            };
            crlBack.OnClickDown((object sender, MouseButtonEventArgs args) => {
                Close();
                args.Handled = true;
            });
            bdRefreSync.OnClickDown((object sender, MouseButtonEventArgs args) => {
                GetOtherDevice();
                args.Handled = true;
            });
            btInstallToledoService.Click += (sender, args) => {
                var actionName = mToledoServiceStatus;
                // This is the not-installed state, so the installer executable is launched from
                // the application's working directory.
                if (actionName.Equals("未安装"))
                {
                    var filePath = Directory.GetCurrentDirectory() + "\\sync_scale\\extend\\toledo\\ScaleKey.exe";
                    FileUtils.OpenFile(filePath, (err) =>
                    {
                        Toast.Waring(err);
                    });
                    // Status is checked again after 3000 ms so that the button label follows the
                    // install or restart. A change taking longer than that is not picked up until
                    // the next check.
                    PostDelay(CheckToledoServiceStatus, 3000);
                }
                else
                {
                    var task = new RestartToledoServiceTask();
                    task.SetDoneAction((TaskResult<bool> result) =>
                    {
                        // The task's done action may run off the UI thread, so the toast is
                        // marshalled back.
                        RunOnUiThread(() =>
                        {
                            if (result.IsSucceed) Toast.Success("已重启托利多插件");
                            else Toast.Waring(result.ErrMsg);
                        });
                    });
                    task.ExecAsync();
                    PostDelay(CheckToledoServiceStatus, 3000);
                    args.Handled = true;
                }
            };
        }

        private void GetOtherDevice()
        {
            var localIP = GetLocalIPAddress();
            var subnet = localIP.Substring(0, localIP.LastIndexOf('.') + 1);
            pbLoading.Visibility = Visibility.Visible;
            tbLoadingHint.Text = "正在扫描中，大约需要十几秒";
            List<SyncScale> ipList = new List<SyncScale>();
            module.runnable.TaskManager.Get().Add2Stack(new SimpleTask(() =>
            {
                // Parallel.For excludes the upper bound, so hosts .1 to .254 are pinged, each with
                // a 100 ms timeout. The exclusion skips .0 and .255.
                Parallel.For(1, 255, (i) =>
                {
                    string ip = subnet + i.ToString();
                    Ping ping = new Ping();
                    try
                    {
                        PingReply reply = ping.Send(ip, 100);
                        if (reply?.Status == IPStatus.Success)
                            lock (ipList) ipList.Add(new SyncScale(ip));
                    }
                    catch { }
                });
                RunOnUiThread(() =>
                {
                    // The list is swapped and the loader hidden on the UI thread only after every
                    // ping has finished.
                    mSyncScale = ipList;
                    lvSyncScale.ItemsSource = ipList;
                    lvSyncScale.Items.Refresh();
                    pbLoading.Visibility = Visibility.Collapsed;
                });
            }));
        }

        private string GetLocalIPAddress()
        {
            // This returns the first IPv4 address in the DNS host entry. On a machine with several
            // adapters it may pick a subnet that does not contain the scales.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        private void OnClickSyncScale(object sender, MouseButtonEventArgs e)
        {
            // The clicked element is walked up to its ListBoxItem, so clicks on padding or empty
            // list space return without acting.
            var item = ItemsControl.ContainerFromElement(lvSyncScale, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null) return;
            var obj = item.DataContext;
            SyncScale scale = obj as SyncScale;
            if (scale!=null)
            {
                pbLoading.Visibility = Visibility.Visible;
                tbLoadingHint.Text = scale.type+"正在传称中";
                module.runnable.TaskManager.Get().Add2Stack(new SimpleTask(() => {
                    ImportResult importResult = null;
                    try
                    {
                        importResult = SycnScaleApi.Imort(scale);
                        RunOnUiThread(() => {
                            pbLoading.Visibility = Visibility.Collapsed;
                        });
                        // The loader is hidden before logging, and the catch hides it too, so it
                        // is cleared whether Imort succeeds or throws.
                        LogHelper.Info(scale.type+"传称结果："+ JsonUtils.ToJson(importResult));
                    }
                    catch(Exception ex)
                    {
                        RunOnUiThread(() => {
                            Toast.Waring(ex.Message);
                            pbLoading.Visibility = Visibility.Collapsed;
                        });
                    }
                    if (importResult != null)
                    {
                        // Any failure (a count, a -1 marker or a failed scale) takes precedence
                        // over successes and is shown with the failure details.
                        if (importResult.failCount != 0 || importResult.fail_scale_map.Count > 0)
                        {
                            RunOnUiThread(() => {
                                AlertDialog("传称失败：" + importResult.failInfo + string.Join(" ", importResult.fail_scale_map.Values), null, null, "确定", "取消", "");
                            });
                        }else if (importResult.succCount > 0)
                        {
                            Toast.Success("传称成功");
                        }
                    }
                }));
            }
            e.Handled = true;
        }

        void CheckToledoServiceStatus()
        {
            bool isInstall = ProcessUtils.CheckRegIsExist("SOFTWARE\\Mettler Toledo\\MTScaleKey");
            // These are three states: no registry key means not installed, key present means not
            // running, and key present with an MTScaleKey process means running.
            var status = isInstall? "未运行": "未安装";
            bool isRunning = ProcessUtils.isRunning("MTScaleKey");
            var btnContent = "安装托利多插件";
            // The label switches to restart whenever the key exists, whether or not the process is
            // running.
            if (isInstall)
            {
                btnContent = "重启托利多插件";
                if(isRunning)
                    status = "运行中";
            }
            mToledoServiceStatus = status;
            btInstallToledoService.Content = btnContent;
        }


        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Growl notifications go to this dialog's panel while it is active and are released on
            // deactivation, so toasts show in whichever window has focus.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
