/*
 * Sets up the touch-screen checkout window: the constructor hooks a single application-wide
 * left-button-up handler and, when a scale brand is configured, registers the window as a scale
 * watcher. InitData then copies many flags from GlobalSetting and ShopConfigUtils into fields and
 * binds the current order's product lines to lvOrderPro through MOrderPros. It also connects the
 * scan gun to FindProByCode, schedules a version check and registers hot keys and the WebSocket
 * watcher. Outside offline mode it starts three repeating two-minute timers for version queries,
 * order auto-accept and offline-order sync, plus an optional time-sync timer. SetWarningHint
 * resets daily payment counters kept in LocalData.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Ride.view.dialog;
using Ride.view.model;
using Ride.module.runnable.task;
using System.Windows.Shapes;
using Microsoft.Win32;
using Ride.hardware.led;
using Ride.module.order;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.module.setting.model;
using Ride.module.shop;
using Ride.view.control.keyboard;
using HandyControl.Controls;
using HandyControl.Data;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Ride.module.product;
using Ride.module.runnable;
using Ride.hardware.scale;
using Window = System.Windows.Window;
using Ride.module.other;
using Ride.module.order.model;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using Growl = HandyControl.Controls.Growl;
using System.Windows.Media.TextFormatting;
using System.Windows.Media;
using System.Windows.Threading;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

using Path = System.Windows.Shapes.Path;

using Ride.@base.route.annotation;
using Ride.view.control.touchScreenMaindow;
using System.Windows.Media.Animation;
using log4net.Repository.Hierarchy;
using System.Windows.Input;
using System.Windows;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using Key = System.Windows.Input.Key;
using SelectionMode = System.Windows.Controls.SelectionMode;
using System.Security.AccessControl;
using System.Windows.Shell;
using Ride.util;
using Ride.@global;
using Ride.net.websocket;

namespace Ride.view.window
{
    [Route("TouchScreenMainWindowDialog", "触屏收银主页面", "TouchScreenMainWindow.xaml")]
    public partial class TouchScreenMainWindowDialog : BaseWindow, WebSocketWatcher, ScaleWeighListener, KeyboardEventListener, INotifyPropertyChanged
    {
        private int widthCount = 0;
        private double IXPoint = 0.0;
        private double IIXPoint = 0.0;
        private bool forceLogoutFlag;
        private string forceLogoutMsg;
        private Point startPoint;
        /// <summary>
        /// ProSortMode takes 0 to 3, set from TouchMainSetting.ProSort in InitData.
        /// </summary>
        private int WNumber = 6, HNumber = 5, ProSortMode = 0;
        private double productWidth = 116, productHeight = 98, KeyBordHeight = 230;

        private Ride.module.runnable.task.LoadProListTask mTaskLoadProList;
        private Ride.hardware.scangun.ScanGunHelper mScaGunHelper;
        private OrderManager mOrderMng;
        private Order mOrder;
        private List<OrderPro> mListPro;
        private PayWindow mWindowPay;
        private System.Timers.Timer mTimer;
        private System.Timers.Timer mSyncTimeTimer;
        private System.Timers.Timer mPressureTimer;
        private System.Timers.Timer mAutomaticOrderQueryIntervalTimer;
        private System.Timers.Timer mAutoQuerySyncOfflineOrderTimer;
        private QuickMenuEventHandler mQuickMenuEventHandler;
        private QueryAndReportVerIdTask mQueryAndReportVerIdTask;
        public Action<string> ActionQuickMenuClick;
        private bool IClassIsDown = false;
        private bool IIClassIsDown = false;
        private bool IsNumberKeyboard = false;
        public string folderPath = AppDomain.CurrentDomain.BaseDirectory;

        private List<NewMenuItemModel> mListNewMenuItem;
        private SetMenuSort sInstance;
        private string mScaleBrand = "";
        public Pair<Key, string> mStashCommand = new Pair<Key, string>();
        private float ContinuousWeight { get; set; } = 0;
        private bool _firstRecognize = true;
        private bool isRecognizing = false;
        private AIRecognitionDialog mAIRecognitionDialog = null;
        private Ride.module.runnable.task.DownLoadTask mTaskDownload;
        
        public bool isHandInputPsw { get; set; } = true;

        //二次确认
        public bool secondaryConfirmation { get; set; } = false;
        //是否覆盖
        public bool overlay { get; set; } = false;
        public bool isImpower { get; set; } = false;

        //是否允许录入无更多信息商品
        public bool AllowBarcodeLessPro { get; set; } = true;
        //是否开启AI识别
        public bool SetOpenAI { get; set; } = false;
        //是否上报AI识别商品名称
        public bool IsReportAIProName { get; set; } = false;

        //是否是自动支付
        public static bool IsShoppingCartAutoPay { get; set; } = false;
        //是否以扫码模式出售商品
        public string SellProMode { get; set; }
        //显示的结果窗体
        public bool ResultIsShowDialog { get; set; } = true;
        //是否开启自动称重
        public bool AutoTakeWeight { get; set; } = false;
        //是否开启连续称重
        public bool ContinuousTakeWeight { get; set; } = false;
        //是否开启自动同步时间
        public bool IsAutoSyncTime { get; set; } = false;
        //是否开启顺序匹配
        public static bool orderProMatcha { get; set; }

        //抹零去三
        public static bool LooseProRemoveThree { get; set; }
        //放弃匹配
        public static bool giveUpMatcha { get; set; }
        private string SearchMode { get; set; }
        //上次一次点击分类的图片
        public int mCateCount = 0;
        public bool IsAllowFuzzyQuery = false;

        //当前请求Id
        private string requestId { get; set; } = "";

        private bool SquareScreen = false;
        //导航，当前操作模式
        private string NewModel = "商品选择";
        private string mCateId { get; set; }
        //记录购物车上次商品数量，用于触发购物车无操作10秒后的语音播报事件
        private int ShoppingCarNumber { get; set; }
        //是否停止自动添加商品
        private bool OnlyOneAutoJoin { get; set; }
        //是否禁止库存悖论销售
        private bool NegativeInventorySales { get; set; }
        //允许销售单位不一样商品
        private bool JointVentureSales { get; set; }
        //是否显示商品轮播图片
        public static bool IsShowProPic { get; set; }
        //是商品否自动填充规格
        public static bool IsShowProSpe { get; set; }

        //是否称重模式
        private bool IsOpenScale = false;
        //初始化AI
        private bool IsInitAi = false;
        //测试列表
        private List<Product> mListProduct = null;
        /// <summary>
        /// 2 * 60 * 1000 = 120000 ms, so the version-query timer fires every two minutes; the next
        /// two constants give the auto-accept and offline-sync timers the same period.
        /// </summary>
        private const int mIntervalQueryProVer = 2 * 60 * 1000;
        private const int mAutomaticOrderQueryInterval = 2 * 60 * 1000;
        private const int mAutoQuerySyncOfflineOrder = 2 * 60 * 1000;
        private int nowFirstClassPage = 1;
        private int nowSecondClassPage = 1;
        private int nowPage = 0;
        /// <summary>
        /// Static backing field for MOrderPros, so every instance of this window reads and replaces
        /// one shared collection; each InitData run swaps in a new one.
        /// </summary>
        public static ObservableCollection<OrderPro> mOrderPros;
        private const int ZERO = 0;
        //是否显示搜索商品首字母
        private bool _isSearchMnemonicCode = true;
        //批量选择模式下连续称重状态
        private bool isSeceltLastItem = true;
        public static bool IsSelectAllPro { get; set; }
        public static bool IsShowLoosePro { get; set; }
        //是否初始化快捷键
        public static bool IsInitiateShortcutKey { get; set; }

        //购物车是否包含服务商品标识
        public bool isShoppingCashPay = false;

        private bool mLock = false;
        private List<Product> mPresetProducts;
        //商品通用名称
        private List<ProGeneralities> _MProGeneralitiesTypeNameList;
        //商品分类名称列表
        private List<Cate> _MProTypeNameList;
        public string mProCode = "";
        //ai本品映射
        public Ride.util.Map<string, Product> mAIProMap;
        //第一次输入进行判断
        private bool isFirstInputTime = true;
        //时间临时间记录
        private long firstInputTime = 0;

        //是否是触摸
        private bool touchUsed = false;
        private bool isReportProName = false;
        private bool isDragging = false;
        //全局鼠标抬起事件的当前接收窗口
        private static TouchScreenMainWindowDialog sMouseUpTarget;
        /// <summary>
        /// Guards the class-handler registration below so it happens at most once per process,
        /// however many windows are constructed.
        /// </summary>
        private static bool sMouseUpHandlerRegistered = false;

    /// <summary>
    /// Wires the shared mouse-up forwarding first, then tries to enable scale mode; any exception
    /// while reading the scale brand is logged as a warning and leaves IsOpenScale false.
    /// </summary>
    public TouchScreenMainWindowDialog()
        {
            InitializeComponent();
            // The handler is registered for every UIElement in the application, not only this
            // window, and handledEventsToo is true, so it runs even for events already marked
            // handled. Class handlers cannot be unregistered, so it is registered once and forwards
            // to the most recently loaded window until that window closes.
            if (!sMouseUpHandlerRegistered)
            {
                sMouseUpHandlerRegistered = true;
                // The lambda reads sMouseUpTarget at event time, so the registered handler always
                // forwards to whichever window was loaded last, and does nothing while no window
                // is loaded.
                EventManager.RegisterClassHandler(typeof(UIElement), PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler((s, e) => sMouseUpTarget?.GlobalPreviewMouseLeftButtonDown(s, e)), true);
            }
            // Clears the target only if it still points at this window, so closing an older window
            // does not cut off a newer one that has since loaded.
            this.Closed += (s, e) => { if (sMouseUpTarget == this) sMouseUpTarget = null; };
            this.Loaded += (sender, args) =>
            {
                sMouseUpTarget = this;
                crlSearch.Focus();
                args.Handled = true;
            };

            try
            {
                mScaleBrand = GlobalSetting.Get().DeviceSetting.ScaleBrand;
                // Scale mode turns on only for a non-empty brand other than the literal "无";
                // otherwise IsOpenScale stays false and no scale watcher is registered.
                if (mScaleBrand.NotEmpty() && !mScaleBrand.Equals("无"))
                {
                    IsOpenScale = true;
                    ScaleManager.Get().RegisterWatcher(this, true);
                }
            }
            catch (Exception e)
            {
                LogHelper.Warn("初始化称失败", e.Message);
            }
        }

        /// <summary>
        /// Reads settings into fields before building order state, then starts background work; the
        /// flags set here are plain snapshots and do not follow later setting changes unless
        /// InitData runs again.
        /// </summary>
        protected override void InitData()
        {
            // isImpower is true whenever a shopping-cart edit password is configured, i.e. the
            // configured value is anything but an empty string.
            isImpower = !ShopConfigUtils.Get().EditShoppingCartPsw().Equals("");
            AllowBarcodeLessPro = ShopConfigUtils.Get().AllowBarcodeLessPro();
            isHandInputPsw = ShopConfigUtils.Get().GetIsHandInputPsw();
            secondaryConfirmation = GlobalSetting.Get().CommonSetting.IsSecondaryConfirmation;
            //是否覆盖
            overlay = !GlobalSetting.Get().ShoppingCartSetting.Overlay;//true覆盖
            //是否开启顺序匹配
            orderProMatcha = GlobalSetting.Get().ShoppingCartSetting.OrderProMatcha;
            // giveUpMatcha is true only when DefMatch is exactly the literal "直接抹掉"; any other
            // value, including an empty one, leaves it false.
            giveUpMatcha = GlobalSetting.Get().ShoppingCartSetting.DefMatch.Equals("直接抹掉");//true抹掉
            LooseProRemoveThree = GlobalSetting.Get().ShoppingCartSetting.LooseProRemoveThree;

            SetOpenAI = GlobalSetting.Get().AiSetting.SetOpenAI;
            IsReportAIProName = GlobalSetting.Get().AiSetting.IsReportAIProName;
            IsShoppingCartAutoPay = GlobalSetting.Get().CashierSetting.IsShoppingCartAutoPay;
            SellProMode = GlobalSetting.Get().CashierSetting.SellProMode;
            ResultIsShowDialog = GlobalSetting.Get().AiSetting.ResultIsShowDialog;
            //称重模式
            AutoTakeWeight = GlobalSetting.Get().CommonSetting.AutoTakeWeight;
            ContinuousTakeWeight = GlobalSetting.Get().CommonSetting.ContinuousTakeWeight;
            //同步时间开关
            IsAutoSyncTime = GlobalSetting.Get().CommonSetting.IsAutoSyncTime;
            //商品轮播图片开关
            IsShowProPic = GlobalSetting.Get().TouchMainSetting.IsShowProPic;
            //商品图片自动填充规格开关
            IsShowProSpe = GlobalSetting.Get().TouchMainSetting.IsShowProSpe;
            //是否全选商品
            IsSelectAllPro = GlobalSetting.Get().TouchMainSetting.IsSelectAllPro;
            //是否显示散称商品
            IsShowLoosePro = GlobalSetting.Get().TouchMainSetting.IsShowLoosePro;
            //快捷键
            IsInitiateShortcutKey = GlobalSetting.Get().TouchMainSetting.IsInitiateShortcutKey;
            //是否停止自动添加商品
            OnlyOneAutoJoin = GlobalSetting.Get().AiSetting.OnlyOneAutoJoin;
            NegativeInventorySales = ShopConfigUtils.Get().GetShopConfigList().negativeInventorySales();//禁止库存为0的商品销售
            JointVentureSales = ShopConfigUtils.Get().GetShopConfigList().jointVentureSales();

            _MProGeneralitiesTypeNameList = new List<ProGeneralities>();//商品通用名称列表
            _MProTypeNameList = new List<Cate>();//商品分类名称列表
            mListNewMenuItem = new List<NewMenuItemModel>();

            mOrderMng = OrderManager.Get();
            mPresetProducts = new List<Product>();
            mAIProMap = new Ride.util.Map<string, Product>();
            mOrder = mOrderMng.GetOrder();
            // mListPro refers to the order's own pro_list list rather than to a copy of it.
            mListPro = mOrder.pro_list;
            // The ObservableCollection constructor copies the list's items, so later adds or
            // removes through MOrderPros are not seen in pro_list, and the reverse also holds.
            MOrderPros = new ObservableCollection<OrderPro>(mListPro);
            lvOrderPro.ItemsSource = MOrderPros;

            mScaGunHelper = new Ride.hardware.scangun.ScanGunHelper();
            // Each code the scan gun reports is passed to FindProByCode.
            mScaGunHelper.SetListener(FindProByCode);

            //默认改为不在开启时检测强制更新
            PostDelay(()=> { CheckLatestVersion(false); }, 2000, true);
          
            // The download task may never have been created, so the null-conditional call skips
            // Release in that case.
            this.Unloaded += (sender, args) => { mTaskDownload?.Release(); };
            RegisterHetKeyEvent();
            WebSocketManager.Get().RegisterWatcher(this);

            // In offline mode none of the three server-polling timers are created.
            if (!Global.sOfflineMode)
            {
                InitTimer();
                AutomaticOrder();
                AutoSyncOfflineOrder();
            }
            //开启自动同步时间
            if (IsAutoSyncTime)
            {
                // Maps the interval text to milliseconds. For example, "3分" gives 1000 * 180 =
                // 180000 ms and "不同步" gives 0, so no timer starts; any text not listed keeps 1000,
                // which starts a one-second timer.
                int num = 1000;
                switch (GlobalSetting.Get().CommonSetting.IsAutoSyncTimeInterval)
                {
                    case "不同步": num = 0; break; 
                    case "5秒": num *= 5; break;
                    case "10秒": num *= 10; break;
                    case "30秒": num *= 30; break;
                    case "1分": num *= 60; break;
                    case "3分": num *= 180; break;
                    case "5分": num *= 300; break;
                    case "10分": num *= 600; break;
                    case "30分": num *= 1800; break;
                }
                if (num > 0) AutoSyncTime(num);
            }
            // A ProSort value not listed here leaves ProSortMode unchanged, which is 0 on the
            // first run.
            switch (GlobalSetting.Get().TouchMainSetting.ProSort)
            {
                case "默认": ProSortMode = 0; break;
                case "售价正序": ProSortMode = 1; break;
                case "售价倒序": ProSortMode = 2; break;
                case "创建时间": ProSortMode = 3; break;
            }
        }
        private int percent = 1;
        /// <summary>
        /// The setter writes the static field and raises PropertyChanged with the name
        /// "MOrderPros", so bindings to this instance refresh; other window instances see the new
        /// collection but get no notification.
        /// </summary>
        public ObservableCollection<OrderPro> MOrderPros
        {
            get { return mOrderPros; }
            set
            {
                mOrderPros = value;
                OnPropertyChanged("MOrderPros");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stops any earlier timer before replacing it, so repeated calls do not leave two
        /// version-query timers running. System.Timers.Timer repeats by default and raises Elapsed
        /// on a thread-pool thread, so QueryProAndPromotionVer runs off the UI thread.
        /// </summary>
        private void InitTimer()
        {
            mTimer?.Stop();
            mTimer = new System.Timers.Timer(mIntervalQueryProVer);
            mTimer.Elapsed += (o, e) =>
            {
                QueryProAndPromotionVer(false);
            };
            mTimer.Start();
        }

        /// <summary>
        /// Same replace-then-start pattern as InitTimer. Every two minutes AutoAcceptOrder is
        /// called with two empty strings, on a thread-pool thread.
        /// </summary>
        private void AutomaticOrder()
        {
            mAutomaticOrderQueryIntervalTimer?.Stop();
            mAutomaticOrderQueryIntervalTimer = new System.Timers.Timer(mAutomaticOrderQueryInterval);
            mAutomaticOrderQueryIntervalTimer.Elapsed += (o, e) =>
            {
                //自动接单
                Ride.util.WaitDealOrderUtils.AutoAcceptOrder("", "");
            };
            mAutomaticOrderQueryIntervalTimer.Start();
        }

        /// <summary>
        /// Same pattern again: every two minutes SyncOfflineOrder runs on a thread-pool thread
        /// through the shared SyncOfflineOrderUtils instance.
        /// </summary>
        private void AutoSyncOfflineOrder()
        {
            mAutoQuerySyncOfflineOrderTimer?.Stop();
            mAutoQuerySyncOfflineOrderTimer = new System.Timers.Timer(mAutoQuerySyncOfflineOrder);
            mAutoQuerySyncOfflineOrderTimer.Elapsed += (o, e) =>
            {
                SyncOfflineOrderUtils.Get().SyncOfflineOrder();
            };
            mAutoQuerySyncOfflineOrderTimer.Start();
        }
        /// <summary>
        /// A zero or negative interval, including the default, does nothing and leaves any running
        /// time-sync timer in place; a positive interval replaces it.
        /// </summary>
        private void AutoSyncTime(int interval = 0)
        {
            if (interval > 0)
            {
                mSyncTimeTimer?.Stop();
                mSyncTimeTimer = new System.Timers.Timer(interval);
                mSyncTimeTimer.Elapsed += (o, e) =>
                {
                    SynchTimeUtils.SynchTime();
                };
                mSyncTimeTimer.Start();
            }
        }

        /// <summary>
        /// Resets the payment counters once per calendar day. It compares the stored
        /// TODAY_NOW_DATETIME string with today's short date string, which depends on the current
        /// culture. If the stored value is empty or differs, it stores today's date,
        /// MONITOR_DATETIME = now + 3600000 (one hour), and zeros TOTAL_MICRO_PAY_COUNT and
        /// TOTAL_PAY_COUNT. A second call on the same day changes nothing.
        /// </summary>
        public void SetWarningHint()
        {
            //今日的日期
            string mTodayStamp = JsonUtils.FromJson<string>(LocalData.Get("TODAY_NOW_DATETIME", ""), false);
            //获取现在的时间并加上一小时
            string timeData = DateTime.Now.ToShortDateString();
            // The stamp is computed on every call but is stored only when the day has changed.
            long timeStamp = DateUtils.getTimeStamp() + 3600000;
            if (!(mTodayStamp.NotEmpty() && mTodayStamp.Equals(timeData)))
            {
                LocalData.PutObj("MONITOR_DATETIME", timeStamp);
                LocalData.PutObj("TODAY_NOW_DATETIME", timeData);
                LocalData.PutObj("TOTAL_MICRO_PAY_COUNT", 0);
                LocalData.PutObj("TOTAL_PAY_COUNT", 0);
            }
        }
    }
}
