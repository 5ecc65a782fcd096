/*
 * Drives the customer-facing secondary screen, showing the shop name, a rolling title, a banner of
 * ad images and the current order with member details. InitData loads the ads once and starts a
 * timer that reloads them every five minutes. Each successful load picks the half-screen,
 * full-screen or poster images according to the configured display mode, and sets isFullScreen,
 * which RefreshOrder later reads to decide whether an empty order hides the order panel.
 * ReplaceAdList leaves the banner alone when the new list matches the one already shown, and the
 * timer is stopped when the window closes.
 */
using HandyControl.Controls;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.util;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;
using Timer = System.Timers.Timer;

namespace Ride.view.window.vice
{
    /// <summary>
    /// ViceMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ViceMainWindow : BaseViceWindow
    {

        /// <summary>
        /// Holds the list now shown in the banner. It is null until the first replacement and is
        /// compared against each new list so identical reloads are skipped.
        /// </summary>
        private List<string> mListPic; //轮播图图片资源

        private Timer mTimer;//轮播图定时器

        /// <summary>
        /// 5 * 60 * 1000 = 300000 ms, which is five minutes, passed as the Timer interval in
        /// milliseconds.
        /// </summary>
        private const long MIntervalLoadAd = 5 * 60 * 1000;//轮播图刷新间隔

        public ViceMainWindow()
        {
            InitializeComponent();
            //该窗口不能为激活窗口(会导致输入框获取焦点异常)
            ShowActivated = false;
        }

        protected override void InitData()
        {
            LoadAdList();

            //初始化店铺名称
            tbShopName.Text = ShopConfigUtils.Get().GetShop().name;
            string title = GlobalSetting.Get().SecondaryScreenSetting.RollTitles;
            // Uses the default welcome text when the configured rolling title is empty.
            tbRollText.Text = title.IsEmpty() ? "欢迎光临!" : title;

            // The timer only exists after InitData has run, which is why OnClosed stops it through
            // a null-conditional call.
            mTimer = new Timer(MIntervalLoadAd);
            mTimer.Elapsed += (object o, ElapsedEventArgs e) =>
            {
                LoadAdList();
            };
            mTimer.Start();
        }

        /// <summary>
        /// Starts as false, so until an ad load succeeds, RefreshOrder never hides the order panel.
        /// </summary>
        private bool isFullScreen = false;//是否全屏播放

        /// <summary>
        /// 加载副屏广告列表
        /// </summary>
        private void LoadAdList()
        {
            // In offline mode no request is sent, so the banner and isFullScreen keep their
            // previous values.
            if (@global.Global.sOfflineMode) return;
            HttpRequester.Post<GetAdListResult>(ApiClient.GET_AD_LIST, Map(),
            (res) =>
            {
                if (res.IsSucceed())
                {
                    string pilotModei = GlobalSetting.Get().SecondaryScreenSetting.PilotModei;
                    // Any mode other than these three leaves both the banner and isFullScreen
                    // unchanged.
                    switch (pilotModei)
                    {
                        case "半屏":
                            {
                                isFullScreen = false;
                                ReplaceAdList(res.result.half_screen_pic);
                                break;
                            }
                        case "全屏":
                            {
                                isFullScreen = true;
                                ReplaceAdList(res.result.pic);
                                break;
                            }
                        case "电子海报":
                            {
                                isFullScreen = true;
                                ReplaceAdList(res.result.poster);
                                break;
                            }
                    }
                }
                else
                {
                    ToastWaring(res.errmsg);
                }
            },
            (err) =>
            {
                ToastWaring(err);
            });
        }

        public override void InitView()
        {
            base.InitView();
            // The banner's interval is ten seconds: TimeSpan(0, 0, 10) is 0 hours, 0 minutes, 10
            // seconds.
            Banner.Interval = new System.TimeSpan(0, 0, 10);
        }



        /// <summary>
        /// 刷新订单
        /// </summary> 
        public void RefreshOrder(Order order)
        {
            // A null order changes nothing on screen.
            if (order == null) return;
            if (order.pro_list.Count <= 0)
            {
                // Only in full-screen mode does an empty order hide the panel, and the early
                // return leaves the list, total and member fields as they were. In half-screen
                // mode an empty order still shows the panel.
                if (this.isFullScreen)
                {
                    gLeftInfo.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
            }
            gLeftInfo.Visibility = System.Windows.Visibility.Visible;
            //刷新菜品列表信息
            lvPro.ItemsSource = order.pro_list;
            // Scrolls so the most recently added item is visible. This is skipped when there are
            // no items, because then there is nothing to scroll to.
            if (lvPro.HasItems)
                ScrollToBottom();
            lvPro.Items.Refresh(); //刷新界面

            //合计
            tvTotalRealPrice.Text = "￥" + DecimalUtils.Format(order.getUnpaidPrice());

            //会员
            Member member = order.member;
            // With no member, the alternative panel crlMemberInfoV2 takes the place of the member
            // details.
            if (member == null)
            {
                crlMemberInfo.Visibility = System.Windows.Visibility.Hidden;
                crlMemberInfoV2.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                crlMemberInfo.Visibility = System.Windows.Visibility.Visible;
                crlMemberInfoV2.Visibility = System.Windows.Visibility.Hidden;
                tvMemberWallet.Text = "￥" + DecimalUtils.Format(member.wallet);
                tvMemberBonus.Text = DecimalUtils.Trim2Str(member.bonus, 2);
                tvMemberNo.Text = member.getCardNo();

                string tel = member.tel;
                // Masks the middle digits of the phone number, for example "13812345678" becomes
                // "138****5678" (characters 0-2, four stars, characters 7-10). A null or shorter
                // number falls back to vip_no.
                if (tel != null && tel.Length >= 11)
                {
                    tel = tel.Substring(0, 3) + "****" + tel.Substring(7, 4);
                }
                else
                {
                    tel = member.vip_no;
                }
                tvMemberTel.Text = tel;
            }
        }

        //滚动到底部函数
        private void ScrollToBottom()
        {
            System.Windows.DependencyObject scrollViewer = null;
            System.Windows.Controls.ScrollViewer sv = null;
            try
            {
                // Reaches the ScrollViewer as the first child of the ListView's first visual
                // child. If that child is missing or of another type, the exception is swallowed,
                // so refreshing the order carries on.
                scrollViewer = VisualTreeHelper.GetChild(lvPro, 0);
                sv = (System.Windows.Controls.ScrollViewer)VisualTreeHelper.GetChild(scrollViewer, 0);
                sv.ScrollToBottom();
            }
            catch (System.Exception)
            {

            }
            finally
            {
                scrollViewer = null;
                sv = null;
            }
        }

        /// <summary>
        /// 加载活动图列表
        /// </summary>
        private void ReplaceAdList(List<string> picList)
        {
            // A null or empty list is replaced by a single default image, so the banner always has
            // at least one picture.
            if (picList is not { Count: > 0 })
                picList = new List<string> { "https://assets.example/software/windows/img_second_screen.png" };
            if (this.mListPic != null)
                if(JsonUtils.ToJson(this.mListPic).Equals(JsonUtils.ToJson(picList))) return;
            try
            {
                this.mListPic = picList;
                Banner?.Items?.Clear();
                // Each URL becomes an Image sized to the banner's current rendered size and
                // stretched to fill it. A malformed URL makes new Uri throw, which is logged
                // below.
                foreach (var image in picList.Select((string url) => new Image
                {
                    Height = Banner.ActualHeight,
                    Width = Banner.ActualWidth,
                    Stretch = Stretch.Fill,
                    Source = new BitmapImage(new System.Uri(url))
                }))
                {
                    Banner?.Items?.Add(image);
                }
                if (Banner == null) return;
                // Returns to the first page after the images are replaced, then updates the page
                // buttons to match the new image count.
                Banner.PageIndex = 0;
                Banner?.UpdatePageButtons();
            }
            catch (System.Exception ex)
            {
                LogHelper.Warn("加载副屏广告异常：" + ex.Message);
            }
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);

            // Stopping the timer ends the five-minute ad reloads once the window is closed.
            mTimer?.Stop();
        }

    }
}
