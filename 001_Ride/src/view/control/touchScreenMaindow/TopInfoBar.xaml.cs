/*
 * Provides the top status bar of the touch-screen main window. It shows the shop, the staff
 * member, the app version, the product-library state and a clock that ticks each minute. InitData
 * reads the display settings and ties timer cleanup to Unloaded. InitView fills the labels and
 * schedules a clock timer aligned to the next minute boundary. It also attaches hidden click
 * actions to the shop name and logo, and picks the logo image from Debug flags. Outside callers
 * report product-loading progress and tab selection through the public On... methods, which only
 * change text, colour and visibility.
 */
using System;
using System.Windows;
using Ride.module.setting;
using Ride.util;
using Ride.net.util;
using System.Speech.Synthesis;
using System.Speech.AudioFormat;
using Ride.view.dialog;
using System.Windows.Media;
using Ride.module.order.model;
using System.Data.SQLite;
using Ride.module.order;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.shop;
using Ride.hardware;
using Ride.module.setting.model;
using Ride.module.hotkey;
using Ride.view.window;
using Timer = System.Timers.Timer;
using System.Windows.Controls;
using Ride.module.shop.model;
using System.Windows.Interop;
using Ride.module.member;
using Ride.view.dialog.InputDialog;





namespace Ride.view.control.touchScreenMaindow
{
    /// <summary>
    /// DesktopTitleFragment.xaml 的交互逻辑
    /// </summary>
    public partial class TopInfoBar : BaseUserControl
    {

        /// <summary>
        /// A System.Timers.Timer, whose Elapsed event runs off the UI thread. It is created lazily
        /// in InitView and disposed through ReleaseTimer.
        /// </summary>
        private Timer _mTimer;
        private Boolean IsHideFuncMode = false;
       
        public TopInfoBar()
        {
            InitializeComponent();
        }
        

        protected override void InitData()
        {
            // Stops the minute timer whenever the control is unloaded, so no callback touches a
            // removed view.
            Unloaded += (sender, args) =>
            {
                ReleaseTimer();
            };
            //这里设置全屏
            if (GlobalSetting.Get().CommonSetting.FullScreen)
                this.Width = SystemParameters.PrimaryScreenWidth;


            //获取触屏设置
            var touch = GlobalSetting.Get().TouchMainSetting;
            this.IsHideFuncMode = touch.IsHideFuncMode;
            IsHideFuncMode = true;
        }

        //释放定时器
        private void ReleaseTimer()
        {
            // Stop, close and null out the timer. Safe to call repeatedly, since each step
            // tolerates a null timer.
            _mTimer?.Stop();
            _mTimer?.Close();
            _mTimer = null;
        }

        protected override void InitView()
        {
            // The three mode grids are made visible only when function hiding is off. Otherwise
            // they keep their XAML visibility.
            if (!IsHideFuncMode)
            {
                gProSelect.Visibility = gProsetMode.Visibility = gEnteringPro.Visibility = Visibility.Visible;
            }
            

            bool orderIsPrint = GlobalSetting.Get().DeviceSetting.OrderFinishIsPrintReceive;
            // Half opacity signals that printing on order finish is turned off in the device
            // settings.
            this.bdPrintLastOrder.Opacity = orderIsPrint ? 1 : 0.5;
           
            tvShopName.Text = ShopConfigUtils.Get().GetShop().name + "(" + ShopConfigUtils.Get().GetShop().id + ")";


            Ride.module.shop.model.Staff staff = ShopConfigUtils.Get().GetStaffByNo(LoginWindow.staffid);
            // If no staff matches the id, the name part is empty but the id is still shown in
            // parentheses.
            this.tbStaffNo.Text = staff?.name + "(" + LoginWindow.staffid + ")";


            this.tvVersion.Text = "v" + AppInfo.getVerNo();
            this.tvProVerId.Text = "商品库版本：" + LocalData.Get("PRO_VER_ID_TEMP", "");
            ViewOnClick.OnClickDown(this.tvShopName, (sender, args) =>
            {
                // The server-URL input is available only for a fixed list of shop ids. Any other
                // shop ignores the click.
                if (!ShopConfigUtils.Get().GetShop().id.EqualsAnyOne("155766", "88040", "156633"))
                    return;
                InputUrlDialog url = new InputUrlDialog();
                url.SetAction((s) =>
                {
                    // The entered value replaces the host directly, with no checking in this
                    // handler.
                    DomainUtils.HOST_TP5 = s;
                });
                url.ShowDialog();

            });

            DateTime now = DateTime.Now;
            // The number of seconds until the next whole minute. For example, at 10:15:45 this
            // gives 15, so the first timed refresh lands at 10:16:00.
            int refreshSecond = (60 - now.Second);

            // 先取一次现在的时间, 因为可能秒数之间误差, 为防止程序运行很流畅导致误差, 所以先取一次时间
            this.RefreshTime();
            // After the alignment delay, the clock is refreshed once and then every 60 s. Closing
            // the view first cancels this setup.
            base.PostDelay(() =>
            {
                if (this.isClosed)
                {
                    return;
                }

                this.RefreshTime();
                // Releasing any existing timer before creating one keeps a single timer ticking.
                this.ReleaseTimer();

                this._mTimer = new Timer(60 * 1000);
                this._mTimer.Elapsed += (sender, args) =>
                {
                    if (this.isClosed)
                    {
                        this.ReleaseTimer();
                    }
                    else
                    {
                        // Elapsed fires on a worker thread, so the text update is marshalled to
                        // the UI thread.
                        RunOnUiThread(RefreshTime);
                    }
                };
                this._mTimer.Start();
            }, refreshSecond * 1000);


            //隐藏的切换服务器入口，只有我们自己人知道的
            if (DeviceUtils.getSN().EqualsAnyOne("WDS2E47B11152B7", "WDS7AF3D5313494", "WDS4827BD91C230", "WDS341B58564E4A") || ShopConfigUtils.Get().GetShop().id.EqualsAnyOne("155766", "156334"))//开发、测试
            {

                // A hidden logo click, limited to matching device serials or shop ids, toggles
                // Debug.Is_Test after confirmation. It then switches all three host URLs between
                // the two fixed sets.
                ViewOnClick.OnClickDown(this.CompanyLogo, (sender, args) =>
                {
                    AlertDialog($"当前服务器环境，是否为测试环境：{Debug.Is_Test},是否切换", () =>
                    {
                        Debug.Is_Test = !Debug.Is_Test;
                        if (Debug.Is_Test)
                        {
                            DomainUtils.HOST_WWJ = "http://192.168.0.200:8104";
                            DomainUtils.HOST_TP5 = "http://192.168.0.201:9701";  
                            DomainUtils.HOST_LORSALIA = "http://192.168.0.200:8080";
                        }
                        else
                        {
                            DomainUtils.HOST_WWJ = "http://api.posvendor.example";
                            DomainUtils.HOST_TP5 = Debug.debug ? "http://pre.tpapi.posvendor.example" : "http://tpapi.posvendor.example";
                            DomainUtils.HOST_LORSALIA = "https://kapi.posvendor.example";

                        }



                    }, null, "确定", "取消");
                    args.Handled = true;

                });


            }
            // Each of these flags replaces the logo image. If more than one is set, the last
            // matching block wins. This block also adds a second logo click handler, which shows
            // shop and staff login hints.
            if (Debug.isSolteVo)
            {
                //获取exe应用程序所在目录 如:c:\application 
                string app = System.IO.Directory.GetCurrentDirectory();
                // The path is resolved against the process's current working directory.
                string path_root = System.IO.Path.Combine(app, "extend/logo/zalverix_logo.png");

                this.CompanyLogo.Source = ConvertPathToImageSource(path_root);
                ViewOnClick.OnClickDown(this.CompanyLogo, (sender, args) =>
                {
                    string message = "店铺编号：" + ShopConfigUtils.Get().GetShopId() + "\n登录员工编号：" + LoginWindow.staffid + "\n员工密码：默认密码";
                    AlertDialog(message, null, null, "确定", "取消");

                    args.Handled = true;

                });
            }

            if (Debug.isBelveRio)
            {
                //获取exe应用程序所在目录 如:c:\application 
                string app = System.IO.Directory.GetCurrentDirectory();
                string path_root = System.IO.Path.Combine(app, "extend/logo/belverio_logo.png");

                this.CompanyLogo.Source = ConvertPathToImageSource(path_root);
            }

            if (Debug.isSyviRio)
            {
                //获取exe应用程序所在目录 如:c:\application 
                string app = System.IO.Directory.GetCurrentDirectory();
                string path_root = System.IO.Path.Combine(app, "extend/logo/syvirio_logo.png");

                this.CompanyLogo.Source = ConvertPathToImageSource(path_root);
            }
        }

        /// <summary>
        /// Builds the bitmap from an absolute file URI. A relative path would throw when the Uri is
        /// constructed.
        /// </summary>
        public System.Windows.Media.ImageSource ConvertPathToImageSource(string path)
        {
            System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(path, UriKind.Absolute);
            image.EndInit();
            return image;
        }

        private void RefreshTime()
        {
            // Shows minutes only, which matches the minute-aligned timer.
            this.tvNewTime.Text = DateUtils.FormatDate(DateTime.Now, "yyyy-MM-dd HH:mm");
        }

        public void OnLoadProSucceed(string proVerId, string latestUpdateTime)
        {
            this.tvProVerId.Text = "商品库版本：" + proVerId;
            this.tvProVerId.FontSize = 12;
            this.tvProVerId.Visibility = Visibility.Visible;
        }

        public void OnLoadProProcess(int cur, int total)
        {
            // Casting to float avoids integer division. For example, cur 3 and total 8 give 0.375
            // × 100 = 37.5, truncated to 37 %.
            int percent = (int)((float)cur / total * 100);
            this.tvProVerId.Text = "正在加载商品... " + percent + "%";
        }

        public void OnLoadProError(string errMsg)
        {
            this.tvProVerId.Visibility = Visibility.Visible;
            this.tvProVerId.FontSize = 14;
            this.tvProVerId.Foreground = System.Windows.Media.Brushes.Red;
            // Shows the error in red, together with the shortcut label for reloading product data.
            this.tvProVerId.Text = errMsg + "(" + MainShotCut.Get().UpdateProData + ")";
        }

        public void OnClickModel(string modelName)
        {
            // Highlights the chosen tab in green and shows its indicator, resetting the other two
            // to black and collapsed. An unknown name changes nothing.
            switch (modelName)
            {
                case "商品选择":
                    //商品选择
                    bProSelect.Visibility = Visibility.Visible;
                    tbProSelect.Foreground = new SolidColorBrush(Color.FromRgb(80, 187, 123));
                    bProsetMode.Visibility = bEnteringPro.Visibility = Visibility.Collapsed;
                    tbProsetMode.Foreground = tbEnteringPro.Foreground = System.Windows.Media.Brushes.Black;
                    break;
                case "预设模式":
                    //预设模式
                    bProsetMode.Visibility = Visibility.Visible;
                    tbProsetMode.Foreground = new SolidColorBrush(Color.FromRgb(80, 187, 123));
                    bProSelect.Visibility = bEnteringPro.Visibility = Visibility.Collapsed;
                    tbProSelect.Foreground = tbEnteringPro.Foreground = System.Windows.Media.Brushes.Black;
                    break;
                case "录入商品":
                    //录入商品
                    bEnteringPro.Visibility = Visibility.Visible;
                    tbEnteringPro.Foreground = new SolidColorBrush(Color.FromRgb(80, 187, 123));
                    bProsetMode.Visibility = bProSelect.Visibility = Visibility.Collapsed;
                    tbProsetMode.Foreground = tbProSelect.Foreground = System.Windows.Media.Brushes.Black;
                    break;
                default:
                    break;
            }
        }
        

    }
}
