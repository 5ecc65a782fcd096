/*
 * Drives the main window's left sidebar. It lists quick-menu entries, shows the shop name and
 * version, and turns clicks on entries, the menu icon and the version label into actions. Menu
 * clicks are forwarded as entry names through ActionQuickMenuClick, which the menu dialog also
 * receives. A version check runs shortly after data setup and again on demand from the version
 * label. When the user accepts an update, one download task starts and a one-second timer animates
 * the version label; on success the installer is launched and the process exits. mTaskDownload
 * also serves as the busy flag that blocks a second download.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using HandyControl.Controls;
using Ride.global;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.net.util;
using Ride.view.dialog;
using Ride.view.model;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using MenuItem = Ride.view.model.MenuItemModel;
using System.IO;
using Ride.util;
using System.Windows.Threading;

namespace Ride.view.control.mainwindow
{
    public partial class LeftMenuListBar : BaseUserControl
    {
        /// <summary>
        /// Receives the Name of the clicked menu entry; while it is null, menu clicks do nothing.
        /// </summary>
        public Action<string?>? ActionQuickMenuClick;
        public List<MenuItem> mListMenu { get; set; }
        /// <summary>
        /// Non-null only while an update download is running; it is cleared in the done callback
        /// and used to reject a second start.
        /// </summary>
        private DownLoadTask? mTaskDownload;
        private System.Timers.Timer? mTimer;
        /// <summary>
        /// Percentage shown by the download timer; it grows by one per tick and is capped at 100,
        /// independently of the bytes actually received.
        /// </summary>
        private int percent = 1;
        
        public LeftMenuListBar()
        {
            InitializeComponent();
        }
        protected override void InitData()
        {
            mListMenu = new List<MenuItem>();
            mListMenu.AddRange(Global.GetQuickMenuList());
            // Runs the passive check (active = false) after a delay of 2000, so only a newer
            // version produces any visible result.
            PostDelay(() =>
            {
                CheckLatestVersion();
            },2000);
            // Any running download task is released when the control is unloaded.
            Unloaded += (sender, args) =>
            {
                mTaskDownload?.Release();
            };
        }
        protected override void InitView()
        {
            ListViewMenu.ItemsSource = mListMenu;
            tvShopName.Text = ShopConfigUtils.Get().GetShop().name;
            tvVersion.Text = "v" + AppInfo.getVerNo();
            ListViewMenu.PreviewMouseLeftButtonUp += delegate(object o, MouseButtonEventArgs e)
            {
                // Maps the element under the pointer back to its ListBoxItem container, so a click
                // on any child inside an entry resolves to that entry; clicks between entries
                // yield null and are ignored.
                ListBoxItem? myListBoxItem = ItemsControl.ContainerFromElement(ListViewMenu, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (myListBoxItem == null) return;
                var item = myListBoxItem.DataContext as MenuItem;
                if (item != null) OnClickMenu(item.Name);
                // Marking the preview event handled stops the bubbling MouseLeftButtonUp, so the
                // ListBox does not process the click further.
                e.Handled = true;
            };
            imgClick.OnClickDown((sender, args) =>
            {
                // Only the three listed shop ids can open the host dialog; every other shop
                // returns here.
                if(!ShopConfigUtils.Get().GetShop().id.EqualsAnyOne("155766","88040","156633"))return;
                var dialog = new Ride.view.dialog.InputDialog.InputUrlDialog();
                // The entered text replaces DomainUtils.HOST_TP5 exactly as typed; this code
                // applies no validation.
                dialog.SetAction(s=>{
                    DomainUtils.HOST_TP5 = s;
                });
                dialog.ShowDialog();
            });
            crlBottomVersion.PreviewMouseLeftButtonUp += delegate(object sender, MouseButtonEventArgs args)
            {
                CheckLatestVersion(true);
                args.Handled = true;
            };
            crlMenu.PreviewMouseLeftButtonUp += (sender, args) =>
            {
                ShowMenuDialog();
                args.Handled = true;
            };

            // Each branding flag swaps the logo for a file under extend/logo in the current
            // working directory and sets the company name text; if both flags are set, the second
            // block wins.
            if (Debug.isBelveRio)
            {
                string root_path = Directory.GetCurrentDirectory();
                string path = Path.Combine(root_path, "extend/logo/belverio_logo.png");
                imgClick.Source = ConvertPathToImageSource(path);
                tbCorName.Text = "示例商贸";
            }

            if (Debug.isSyviRio)
            {
                string root_path = Directory.GetCurrentDirectory();
                string path = Path.Combine(root_path, "extend/logo/syvirio_logo.png");
                imgClick.Source = ConvertPathToImageSource(path);
                tbCorName.Text = "示例支付";
            }
        }
        /// <summary>
        /// Loads a bitmap from an absolute file path; a relative path fails in the Uri constructor
        /// because UriKind.Absolute is required.
        /// </summary>
        public ImageSource ConvertPathToImageSource(String path)
        {
            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(path, UriKind.Absolute);
            bmp.EndInit();
            return bmp;
        }
        private void ShowMenuDialog()
        {
            new MenuDialog(System.Windows.Window.GetWindow(this),ActionQuickMenuClick).ShowDialog();
        }
        public void OnClickMenu(string name)
        {
            ActionQuickMenuClick?.Invoke(name);
        }

        /// <summary>
        /// active is true when the user clicked the version label. In that case up-to-date and
        /// error results are toasted, and the cancel button just closes. Passive checks stay silent
        /// unless a newer version exists, honour a stored ignore entry and offer a "remind later"
        /// choice instead. Offline mode or a true Debug.IsAutoUpdata() skips the check entirely.
        /// </summary>
        public void CheckLatestVersion(bool active = false)
        {
            if (Ride.global.Global.sOfflineMode || Debug.IsAutoUpdata()) return;
            ParamsMap p_ = Map("soft_key","win_ke51POS");
            var shop_id = ShopConfigUtils.Get().GetShop().id;
            var company_id = ShopConfigUtils.Get().GetShop().company_id;
            p_.Put("shop_id", shop_id);
            p_.Put("company_id", company_id);
            try
            {
                HttpRequester.Post<QueryLatestVersionResult>(ApiClient.CHECK_UPDATE, p_,
                    (r =>
                    {
                        var soft = r.result;
                        if (!r.IsSucceed() || soft == null) return;
                        string latest_version = soft.version_name;
                        // Example: with current 1.2.3, a server 1.2.4 with status "0" falls
                        // through to the prompt. A server 1.2.0 with status "-1" also reaches the
                        // prompt, because status "-1" bypasses the older-or-equal test and only an
                        // identical version string stops it.
                        if (!soft.status.Equals("-1") && new System.Version(latest_version) <= new System.Version(AppInfo.getVerNo()))
                        {
                            if (active) Toast.Success("当前已是最新版本");
                        }
                        else if (latest_version == AppInfo.getVerNo())
                        {
                            if (active) Toast.Success("当前已是最新版本");
                        }
                        else
                        {
                            if (!active)
                            {
                                // A version dismissed with the passive cancel button is skipped
                                // for as long as LocalData still holds it under
                                // IGNORE_UPDATE_VERSION.
                                if (LocalData.Get("IGNORE_UPDATE_VERSION","").Equals(latest_version)) return;
                                tvVersion.Text = "有新版本";
                            }
                            if (!soft.status.Equals("-1") && new System.Version(latest_version) <= new System.Version(AppInfo.getVerNo())) return;

                                string cancel = active ? "取消": "近期不提醒";
                                     
                                    AlertDialog("检查到新版本,是否下载更新? \r\n" + "版本号:" + latest_version, () =>
                                    {
                                        StartDownloadUpdateFile(active, soft);
                                    }, () =>
                                    {
                                        if (!active)
                                        {
                                            LocalData.Put("IGNORE_UPDATE_VERSION",latest_version,7f);//本地记录,七天内不再自动提示
                                        }
                                    },"下载" , cancel);
                        }
                    }),
                    (err =>
                    {
                        // Request errors are shown only for checks the user started.
                        if (active) Toast.Waring(err);
                    }));
            }catch(System.Exception)
            {

            }
            
        }
        
        private void StartDownloadUpdateFile(bool active, QueryLatestVersionResult.Result soft)
        {
            // A second download request while one is running only shows a toast.
            if (mTaskDownload != null)
            {
                Toast.Waring("正在下载");
                return;
            }

            mTaskDownload = new DownLoadTask(soft.soft_url)
            {
                Progress = (cur, total) =>
                {
                    // The per-chunk progress callback updates nothing; InitTimer drives the label
                    // instead.
                    RunOnUiThread(() =>
                    {
                    });
                }
            };
            mTaskDownload.SetDoneAction((res =>
            {
                // Cleared first, so a new download can start later even if the control has closed.
                mTaskDownload = null;
                // Once the control is closed, the result is dropped without touching the UI.
                if (isClosed) return;
                tvVersion.Text = "正在下载...100%";
                mTimer?.Stop();
                if (res.IsSucceed)
                {
                    tvVersion.Text = "下载完成";
                    try
                    {
                        // res.Data is the file that gets started. The application then exits after
                        // a delay of 200.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(res.Data)); 
                        PostDelay(() =>
                        {
                            System.Environment.Exit(0);
                        }, 200);
                    }
                    catch (Exception e)
                    {
                        Toast.Waring("打开文件失败:" + e.Message);
                        LogHelper.Warn("打开安装文件失败:" + e.Message);
                    }
                }
                else
                {
                    tvVersion.Text = "下载失败";
                    if (active) Toast.Waring("下载失败:" +res.ErrMsg);
                }
            }));
            Toast.Info("更新程序正在后台运行..");
            // ExecAsync starts the download, and InitTimer afterwards begins the label animation.
            mTaskDownload.ExecAsync();
            InitTimer();
        }

        private void InitTimer()
        {
            mTimer?.Stop();
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the label update is
            // wrapped in RunOnUiThread. Any previous timer is stopped first, so two timers never
            // tick together.
            mTimer = new System.Timers.Timer(1000);
            mTimer.Elapsed += (o, e) =>
            {
                RunOnUiThread(() =>
                {
                    percent++;
                    if (percent > 100) percent = 100;
                    tvVersion.Text = string.Format("正在下载... {0}%", percent);
                });
            };
            mTimer.Start();
        }
    }
}
