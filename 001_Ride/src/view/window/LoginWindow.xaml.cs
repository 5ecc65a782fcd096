/*
 * Drives the cashier sign-in window. It collects a shop number, staff number and password, or,
 * under two Debug modes, a scanned login QR code. It verifies them through queued tasks, then
 * loads the product library before opening the touch-screen main dialog and closing itself. Typed
 * login first runs a same-account check and then LoginTask. The scan flows fetch a QR image, poll
 * its status every two seconds on a timer, and fetch credentials into the static shopid, staffid
 * and Psw fields that quick and offline login read. isLogining and mAllowDifPlaceLogin guard
 * re-entry and pick the next login stage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using HandyControl.Controls;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Ride.@global;
using Ride.hardware.osd;
using Ride.module.hotkey;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.net;
using Ride.net.result;
using Ride.net.result.zalverixResult;
using Ride.net.RestCsharp;
using Ride.Resources;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.dialog;
using Ride.view.dialog.InputDialog;
using File = System.IO.File;
using Keyboard = Ride.util.Keyboard;

namespace Ride.view.window {
  /// <summary>
  ///     LoginWindow.xaml 的交互逻辑
  /// </summary>
  public partial class LoginWindow : BaseWindow, KeyboardEventListener {
    /// <summary>
    ///     鼠标悬停在哪个输入框中，用于回车时判断在哪个输入框
    /// </summary>
    private Control mCurTextBox;

    /// <summary>
    ///     推荐商品，商品列表下载任务
    /// </summary>
    private LoadProListTask mTaskLoadProList;

    /// <summary>
    /// These are statics shared across the class. Login, OfflineLogin and ShowSettintDialog copy
    /// the text fields here, and both GetShopInfo overloads fill them from the server.
    /// ZalverixOrTqLogin reads them and will not run while any of them is empty.
    /// </summary>
    public static string shopid { get; set; }
    public static string staffid { get; set; }
    public static string Psw { get; set; }

    /// <summary>
    /// Login URL returned in the qrcodeUrl scan mode; QueryQRCodeStatus polls with it and returns
    /// early while it is empty.
    /// </summary>
    public string qrcodeUrl { get; set; }

    /// <summary>
    /// Holds qr_id and qr_content of the current code in the qr_id scan mode; QueryQRCodeStatus
    /// does nothing while it is null, and OnClosed clears it.
    /// </summary>
    private LoginQRCode _loginQrCode;
    /// <summary>
    /// Last status payload from the qrcodeUrl poll, kept so its success case can hand it to
    /// GetShopInfo.
    /// </summary>
    private TqInfoP mTqInfoP;

    /// <summary>
    ///     定时器
    /// </summary>
    private System.Timers.Timer mTimer;

    // 扫码登录二维码的状态
    private int status;

    /// <summary>
    /// 是否从交接班跳转
    /// </summary>
    public bool mFromHandover = false;
    /// <summary>
    ///     是否允许在不同的地点通过同款设备登录
    /// </summary>
    private bool mAllowDifPlaceLogin = false;

    /// <summary>
    /// 是否正在登录
    /// </summary>
    private bool isLogining = false;

    /// <summary>
    /// 是否触屏模式 默认为触屏模式
    /// </summary>
    public static bool IsTouchModel { get; set; } = true;

    /// <summary>
    /// 是否显示密码  默认不显示
    /// </summary>
    private bool mIsShowPsd;

    /// <summary>
    /// The constructor runs before InitializeComponent, so nothing here may touch named controls;
    /// ClearFile deletes the QR images a previous run left for the active scan mode.
    /// </summary>
    public LoginWindow() {
      SynchTimeUtils.SynchTime();
      GetDomainNameUtil.InitTimer();
      // 清空file文件中的二维码图片文件夹
      ClearFile();
      InitializeComponent();
    }

    // 创建定时器
    private void InitTimer() {
      // Stopping the old timer first keeps a single poller alive when RefreshQRCode or Activate
      // restarts polling; the 2000 ms interval polls every two seconds.
      mTimer?.Stop();
      mTimer = new System.Timers.Timer(2000);

      // Elapsed fires on a thread-pool thread, so QueryQRCodeStatus makes its network call off the
      // UI thread and must send UI work through RunOnUiThread.
      mTimer.Elapsed += delegate { QueryQRCodeStatus(); };
      mTimer.Start();
    }

    protected override void OnClosed(EventArgs e) {
      var isLoadingPro = false;
      // IS_LOADING_ALLPRO holds the date of the last full product load. If it is missing or
      // differs from today's short date, the running product task is left going and today is
      // recorded, but only when such a task exists; otherwise the task is cancelled. For example,
      // a stored date from yesterday keeps the download alive after this window closes.
      var lastLoadPro = JsonUtils.FromJson<string>(LocalData.Get("IS_LOADING_ALLPRO", ""), false) ?? "";
      var today = DateTime.Now.ToShortDateString();
      if (lastLoadPro.IsEmpty() || !lastLoadPro.Equals(today)) {
        isLoadingPro = true;
        if (mTaskLoadProList != null) LocalData.PutObj("IS_LOADING_ALLPRO", today);
      }

      if (!isLoadingPro) mTaskLoadProList?.cancel();
      // The poll timer is stopped so it cannot call QueryQRCodeStatus for a closed window.
      mTimer?.Stop();
      _loginQrCode = null;
      base.OnClosed(e);
    }

    protected override void InitData() {
      // LocalData is initialised with the configured shop id before any LocalData read below, so
      // settings come from that shop's store.
      LocalData.Init(Config.get("SHOP_ID"));
      tBtIsCheckType.IsChecked = JsonUtils.FromJson<bool>(LocalData.Get("SETTING_LOGIN", ""), false);
      // Touch mode is on when the saved SETTING_LOGIN toggle is set or a Debug flag forces it;
      // LoadProList sets it true later in any case.
      IsTouchModel = (bool)tBtIsCheckType.IsChecked || Debug.isMeiKe;
      // In either scan mode the QR code is requested at once and no hotkeys are registered.
      // Otherwise Up and Down move between fields, F1 logs in offline and F3 opens settings after
      // the account is verified.
      if (Debug.isShouQianBa || Debug.isTianQue) {
        RefreshQRCode();
      } else {
        var maps = new Map<Key, Action>();
        maps.Put(Key.Up, OnUp, KeyAlreadyExistAction.REPLACE);
        maps.Put(Key.Down, OnDown, KeyAlreadyExistAction.REPLACE);
        maps.Put(Key.F1, OfflineLogin, KeyAlreadyExistAction.REPLACE);
        maps.Put(Key.F3, ShowSettintDialog, KeyAlreadyExistAction.REPLACE);
        HotKeyManager.Get().Register(this, maps);
      }

      // 开机启动快捷方式
      var locationPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "ride.lnk");
      CreateShortcut(locationPath, "");
    }

    private void EditTextOnPreviewKeyDown(object sender, KeyEventArgs e) {
      // Keys from the three text fields go to the hotkey manager together with enableHotKeyFuse,
      // which AfterInit sets before each call.
      HotKeyManager.Get().Handle(this, e, enableHotKeyFuse);
      return;
    }

    public void OnClickConfirm() {
      // In the qr_id scan mode Enter follows the last polled status. Status 1 sends the activation
      // request, 3 and 4 run the quick login with the fetched credentials, and 0, 2 or any other
      // value do nothing.
      if (Debug.isShouQianBa) {
        switch (status) {
          // 初始状态
          case 0:
          // 扫码阶段
          case 2:
            break;
          // 请求激活
          case 1:
            Activate();
            break;
          // 请求验证
          case 3:
          //激活成功
          case 4:
            ZalverixOrTqLogin();
            break;
        }
        return;
      }

      // In typed mode Enter steps forward through the fields and only submits from the password
      // field.
      if (mCurTextBox == null) return;

      if (mCurTextBox == etShopId) {
        etStaffNo.Focus();
      } else if (mCurTextBox == etStaffNo) {
        // A simulated Tab moves from the staff field to whichever control follows it in tab order.
        Keyboard.Press(Key.Tab);
      } else if (mCurTextBox == etPsw) {
        Login();
      }
    }

    /// <summary>
    /// Moves focus downwards and wraps from the password field back to the shop field; it does
    /// nothing until some field has been touched or focused.
    /// </summary>
    private void OnDown() {
      if (mCurTextBox == null) return;

      if (mCurTextBox == etShopId) {
        etStaffNo.Focus();
      } else if (mCurTextBox == etStaffNo) {
        Keyboard.Press(Key.Tab);
      } else if (mCurTextBox == etPsw) {
        etShopId.Focus();
      }
    }

    /// <summary>
    /// Reverse of OnDown. From the shop field it wraps by focusing the staff field and simulating
    /// Tab to move one control past it.
    /// </summary>
    private void OnUp() {
      if (mCurTextBox == null) return;

      if (mCurTextBox == etPsw) {
        etStaffNo.Focus();
      } else if (mCurTextBox == etStaffNo) {
        etShopId.Focus();
      } else if (mCurTextBox == etShopId) {
        etStaffNo.Focus();
        Keyboard.Press(Key.Tab);
      }
    }

    public override void InitView() {
      // The ordinary login panel is shown and both scan-mode info panels are hidden; RefreshQRCode
      // switches the scan layouts on later.
      FullScreen(false);
      IsShouQianBaInfo.Visibility = Visibility.Collapsed;
      IsTianQueInfo.Visibility = Visibility.Collapsed;
      IsUsualInfo.Visibility = Visibility.Visible;
      // 密码文本框设置为密码型文本框
      SetPswType();
      //点击触屏模式
      bdMkTouch.OnClickDown(delegate (object sender, MouseButtonEventArgs args) {
        Debug.isTouchModel = true;
        LocalData.Put("IS_MEIKE_SCALE_TYPE", true);
        bdMkNotTouch.Background = Brushes.Transparent;
        tbMkNotTouch.Foreground = new SolidColorBrush(Color.FromRgb(165, 171, 212)); // #FFA5ABD4
        bdMkTouch.Background = new SolidColorBrush(Color.FromRgb(80, 187, 123)); // #FF50BB7B
        tbMkTouch.Foreground = Brushes.White;
        args.Handled = true;
      });
      //点击非触屏模式
      bdMkNotTouch.OnClickDown(delegate (object sender, MouseButtonEventArgs args) {
        Debug.isTouchModel = false;
        LocalData.Put("IS_MEIKE_SCALE_TYPE", false);
        bdMkTouch.Background = Brushes.Transparent;
        tbMkTouch.Foreground = new SolidColorBrush(Color.FromRgb(165, 171, 212)); // #FFA5ABD4
        bdMkNotTouch.Background = new SolidColorBrush(Color.FromRgb(80, 187, 123)); // #FF50BB7B
        tbMkNotTouch.Foreground = Brushes.White;
        args.Handled = true;
      });

      // 点击关闭按钮
      tbMkClose.OnClickDown(delegate (object sender, MouseButtonEventArgs args) {
        OnEscKeyDown();
        args.Handled = true;
      });
      // 点击缩小按钮
      tbMkMinimize.OnClickDown(delegate (object sender, MouseButtonEventArgs args) {
        WindowState = WindowState.Minimized;
        args.Handled = true;
      });

      // focus starts on the shop field and moves to the staff or password field as more stored
      // data is found; it is applied 100 ms later.
      var defaultShopId = Config.get("SHOP_ID");
      var defaultStaffNo = LocalData.Get("STAFF_NO");
      var focus = (Control)etShopId;
      // 是否显示密码
      gShowPsd.OnClickDown(delegate (object sender, MouseButtonEventArgs args) {
        // Each click flips mIsShowPsd and switches the field between masked and plain text.
        mIsShowPsd = !mIsShowPsd;
        if (mIsShowPsd) ClearPswType();
        else SetPswType();
        args.Handled = true;
      });
      etShopId.GotFocus += OnGetFocus;
      etStaffNo.GotFocus += OnGetFocus;
      etPsw.GotFocus += OnGetFocus;
      // Touching a field makes it the target of the on-screen keypad and opens the keypad popup.
      etShopId.PreviewMouseUp += delegate {
        mCurTextBox = etShopId;
        popCalculator.IsOpen = true;
      };
      etStaffNo.PreviewMouseUp += delegate {
        mCurTextBox = etStaffNo;
        popCalculator.IsOpen = true;
      };
      etPsw.PreviewMouseUp += delegate {
        mCurTextBox = etPsw;
        popCalculator.IsOpen = true;
      };
      // Only the shop and staff fields are limited to digits; the password field accepts any text.
      etShopId.PreviewTextInput += PreviewTextInput;
      etStaffNo.PreviewTextInput += PreviewTextInput;
      // A new shop number blanks every shop and staff name shown, since those belonged to the old
      // shop; a staff change only blanks the staff name.
      etShopId.TextChanged += delegate (object sender, TextChangedEventArgs args) {
        tvShopName.Text = "";
        tvStaffName.Text = "";
        tbShopName.Text = "";
        tbStaffName.Text = "";
        args.Handled = true;
      };
      etStaffNo.TextChanged += delegate (object sender, TextChangedEventArgs args) {
        tvStaffName.Text = "";
        args.Handled = true;
      };

      tvSn.Text = "SN：" + DeviceUtils.getSN();

      // 登入
      btLogin.Click += delegate (object o, RoutedEventArgs r) {
        Login();
        r.Handled = true;
      };
      // 离线登入
      btOffLineLogin.Click += delegate (object o, RoutedEventArgs r) {
        OfflineLogin();
        r.Handled = true;
      };
      // Both keyboard controls report keys back through this window's KeyboardEventListener
      // methods such as OnClickNum and OnClickBackspace.
      crlKeyboard.SetListener(this);
      crlKeyboardV2.SetListener(this);

      // 点击关闭按钮
      gExit.PreviewMouseLeftButtonUp += delegate (object sender, MouseButtonEventArgs args) {
        OnEscKeyDown();
        args.Handled = true;
      };
      // 点击缩小按钮
      gMinimize.PreviewMouseLeftButtonUp += delegate (object sender, MouseButtonEventArgs args) {
        WindowState = WindowState.Minimized;
        args.Handled = true;
      };

      // Stored shop and staff numbers prefill the form only when both are present; otherwise the
      // form stays blank and focus goes to the staff field.
      if (!string.IsNullOrEmpty(defaultShopId) && !string.IsNullOrEmpty(defaultStaffNo)) {
        etShopId.Text = defaultShopId;

        // The shop name is shown and focus advanced only when a shop config is cached locally.
        var curShop = ShopConfigUtils.Get().GetShop();
        if (curShop != null) {
          tvShopName.Text = tbShopName.Text = tbSN.Text = curShop.name;
          focus = etStaffNo;
        }

        //记住工号情况下
        if (GlobalSetting.Get().CommonSetting.SaveStaffNo) {
          etStaffNo.Focus();
          etStaffNo.Text = defaultStaffNo;
          etStaffNo.Select(etShopId.Text.Length, 0);
          var curStaff = ShopConfigUtils.Get().GetStaffByNo(defaultStaffNo);
          if (curStaff != null) {
            tvStaffName.Text = tbStaffName.Text = curStaff.name;
          }

          focus = etPsw;
        }


        //强制脚本登录
        if (Config.get("reLoginFlag", "false").Equals("true")) {
          Config.set("reLoginFlag", "false");
          var psw = LocalData.Get("PSW");
          etPsw.Text = psw;
          PostDelay(Login, 400);
        }
      } else {
        focus = etStaffNo;
      }

      // The 100 ms delay lets focus run after the window is shown; a window opened from handover
      // is not forced to the foreground.
      PostDelay(delegate {
        if (!mFromHandover) {
          ForceSetForegroundWindow();
        }

        focus.Focus();
      }, 100);

      // 记住密码
      var isRememberPsw = LocalData.Get("IS_REMEMBER_PSW").Equals("True");
      if (isRememberPsw) {
        cgRememberPsw.IsChecked = true;
        var psw = LocalData.Get("PSW");
        etPsw.Text = psw;
        etPsw.ScrollToEnd();
        etPsw.SelectionStart = etPsw.Text.Length;
      }

      // 是否触屏模式登录
      var isMkTouch = LocalData.Get("IS_MEIKE_SCALE_TYPE").Equals("True");
      if (isMkTouch) {
        Debug.isTouchModel = true;
        LocalData.Put("IS_MEIKE_SCALE_TYPE", true);
        bdMkNotTouch.Background = Brushes.Transparent;
        tbMkNotTouch.Foreground = new SolidColorBrush(Color.FromRgb(165, 171, 212)); // #FFA5ABD4
        bdMkTouch.Background = new SolidColorBrush(Color.FromRgb(80, 187, 123)); // #FF50BB7B
        tbMkTouch.Foreground = Brushes.White;
      }
      else {
        Debug.isTouchModel = false;
        LocalData.Put("IS_MEIKE_SCALE_TYPE", false);
        bdMkTouch.Background = Brushes.Transparent;
        tbMkTouch.Foreground = new SolidColorBrush(Color.FromRgb(165, 171, 212)); // #FFA5ABD4
        bdMkNotTouch.Background = new SolidColorBrush(Color.FromRgb(80, 187, 123)); // #FF50BB7B
        tbMkNotTouch.Foreground = Brushes.White;
      }

      // The PC-mode check box mirrors IsTouchModel, and Login passes its value to LoginTask.
      cgPCModel.IsChecked = IsTouchModel;
      tvVersion.Text = "V" + AppInfo.getVerNo();
    }

    /// <summary>
    /// 设置为密码文本框的方式
    /// </summary>
    public void SetPswType() {
      etPsw.SetValue(InfoElement.PlaceholderProperty, "");
      ViewUtils.SetPasswordType(etPsw);
    }

    /// <summary>
    /// 清除按密码文本框方式的设置
    /// </summary>
    public void ClearPswType() {
      etPsw.SetValue(InfoElement.PlaceholderProperty, "");
      ViewUtils.SetClearPasswordType(etPsw);
    }

    protected override void AfterInit() {
      // With Debug.auto_login a fixed password is entered and Login runs 500 ms after init.
      if (Debug.auto_login) {
        // 自动登录方便调试
        PostDelay(delegate {
          etPsw.Text = "123456";
          Login();
        }, 500);
      }

      // Each field sets the shared enableHotKeyFuse before forwarding its key; the shop and staff
      // fields set it true and the password field sets it false.
      etShopId.PreviewKeyDown += delegate (object sender, KeyEventArgs args) {
        enableHotKeyFuse = true;
        EditTextOnPreviewKeyDown(sender, args);
      };

      etStaffNo.PreviewKeyDown += delegate (object sender, KeyEventArgs args) {
        enableHotKeyFuse = true;
        EditTextOnPreviewKeyDown(sender, args);
      };

      etPsw.PreviewKeyDown += delegate (object sender, KeyEventArgs args) {
        enableHotKeyFuse = false;
        EditTextOnPreviewKeyDown(sender, args);
      };

      // 获取售后信息
      try {
        // The after-sales request is synchronous. Only a result equal to 成功 stores the data and
        // shows its image, and any exception is swallowed so the window opens anyway.
        var ret = RequesterMKPostUtils.PostSync<GetMKResult>("https://api.service-center.example/api/lorsalia", Map("cmd", "获取售后信息"));
        if (ret.result.NotEmpty() && ret.result.Equals("成功")) {
          Debug.MkResult = ret.data;

          imgLeftV1.Source = new BitmapImage(new Uri(ret.data.C_微信二维码));
        }
      }
      catch (Exception) {
        // ignored
      }

      // Free space is read from the drive that holds the application folder. 1073741824 bytes is 1
      // GiB; below that a warning appears 300 ms later.
      var di = new DriveInfo(Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory));
      var memory = di.AvailableFreeSpace;
      if (memory < 1073741824L) {
        PostDelay(delegate {
          AlertDialog("当前内存剩余小于1G,继续使用可能会造成订单丢失");
        }, 300);
      }
    }

    /// <summary>
    /// Focus gained through the keyboard or from code also sets the keypad target, so Enter, Up and
    /// Down work without a touch.
    /// </summary>
    private void OnGetFocus(object sender, RoutedEventArgs e) {
      popCalculator.IsOpen = true;
      if (sender is Control c) mCurTextBox = c;
    }

    /// <summary>
    /// Runs in two passes. With mAllowDifPlaceLogin false it only queues CheckAlreadyLoginTask. The
    /// task's callback either asks whether to take over an account signed in elsewhere, or sets the
    /// flag and calls Login again, which then queues LoginTask. The flag is not reset here, so
    /// later attempts in this window skip the check.
    /// </summary>
    private void Login() {
      if (isClosed) {
        return;
      }

      // An empty password is rejected before any UI is locked.
      if (string.IsNullOrEmpty(etPsw.Text)) {
        AlertDialog("密码不能为空");
        return;
      }

      // The button, keypad and loading panel stay locked while the tasks run; ResetLoginButton
      // undoes this on the failure paths.
      btLogin.IsEnabled = false;
      crlKeyboard.IsEnabled = false;
      btLogin.Content = "登录中...";
      isLogining = true;
      pbLoading.Visibility = Visibility.Visible;
      popCalculator.IsOpen = false;
      // The typed values are also copied into the statics that offline and quick login read.
      var shopId = etShopId.Text;
      shopid = shopId;
      var staffId = etStaffNo.Text;
      staffid = staffId;
      var psw = etPsw.Text;
      Psw = psw;
      //远程验证是否登录
      if (!mAllowDifPlaceLogin) {
        TaskManager.Get().Enqueue(new CheckAlreadyLoginTask(shopId, staffId),
          delegate (TaskResult<CheckAlreadyLoginResult> result) {
            // A null result or null data counts as not signed in elsewhere, so login goes on.
            if (result?.Data?.already() == true) {
              var loginMsg = result.Data.getLoginMsg();
              if (loginMsg.IsEmpty()) loginMsg = "此帐号已在其他处登录，是否继续登录并顶替";
              pbLoading.Visibility = Visibility.Collapsed;
              isLogining = false;
              // Confirming retries with the check skipped; cancelling unlocks the button.
              AlertDialog(loginMsg, () => {
                mAllowDifPlaceLogin = true;
                Login();
              }, () =>
              {
                ResetLoginButton();
                pbLoading.Visibility = Visibility.Collapsed;
                isLogining = false;
              }
              
              );
            }
            else {
              mAllowDifPlaceLogin = true;
              Login();
            }
          });
      }
      else {
        // LoadingBar reads 10 at the start and 30 once LoginTask succeeds; LoadProList then resets
        // it to 20 and carries it up to 100.
        LoadingBar.Value = 10;
        var loginTask = new LoginTask(shopId, staffId, psw, cgPCModel.IsChecked.GetValueOrDefault(), false);
        // Progress text from the task is shown on the UI thread.
        loginTask.SetListing(delegate(string s) {
          RunOnUiThread(delegate {
            tbLoadingHint.Text = s;
          });
        });
        loginTask.SetDoneAction(delegate (TaskResult<int> res) {
          RunOnUiThread(delegate {
            if (res.IsSucceed){
              LoadingBar.Value = 30;
              var state = res.Data;
              switch(state){
                // RESULT_OK leaves offline mode and continues to product loading. RESULT_OFFLINE
                // offers an offline login. -999 means the register is not found in the back
                // office.
                case LoginTask.RESULT_OK:
                  Global.sOfflineMode = false;
                  GotoMainWindow();
                  break;
                case LoginTask.RESULT_OFFLINE:
                  pbLoading.Visibility = Visibility.Collapsed;
                  ResetLoginButton();
                  AlertDialog("找不到可用网络，是否以离线模式登录?", OfflineLogin,
                    () => LoadingBar.Value = 0, "离线登录");
                  break;
                case -999:
                  pbLoading.Visibility = Visibility.Collapsed;
                  ResetLoginButton();
                  AlertDialog("查询不到当前收银机的信息,请前往后台收银机启用该收银机");
                  break;
              }
            }
            else {
              
              LoadingBar.Value = 0;
              pbLoading.Visibility = Visibility.Collapsed;
              ResetLoginButton();
              ToastWaring(res.ErrMsg);

            }
          });
        });
        TaskManager.Get().Enqueue(loginTask);
      }
    }

    // 快捷登录
    private void ZalverixOrTqLogin() {
      // Quick login for the scan modes uses the credentials fetched by GetShopInfo; it returns
      // silently if any is empty or a login is already running.
      if (shopid.IsEmpty() || staffid.IsEmpty() || Psw.IsEmpty()) return;
      if (isLogining) return;
      // The original button captions are saved so they can be restored after a failure.
      var tqRenterContent = btTqRenter.Content;
      var enterLoginContent = btEnterLogin.Content;
      btTqRenter.Content = btEnterLogin.Content = "登录中...";
      isLogining = true;
      btTqRenter.IsEnabled = btEnterLogin.IsEnabled = false;
      // The fourth argument is always true here, whereas Login takes it from the PC-mode check
      // box.
      var loginTask = new LoginTask(shopid, staffid, Psw, true, false);
      loginTask.SetDoneAction(delegate (TaskResult<int> res) {
        RunOnUiThread(delegate {
          if (res.IsSucceed) {
            var state = res.Data;
            switch (state) {
              case LoginTask.RESULT_OK:
                Global.sOfflineMode = false;
                // After RESULT_OK the qrcodeUrl mode goes through GotoMainWindow and the qr_id
                // mode through GotoTouchScreenMainWindowDialog.
                if (Debug.isTianQue) GotoMainWindow();
                if (Debug.isShouQianBa) GotoTouchScreenMainWindowDialog();
                break;
              case LoginTask.RESULT_OFFLINE:
                AlertDialog("找不到可用网络，是否以离线模式登录?", OfflineLogin,
                             () => LoadingBar.Value = 0, "离线登录");
                break;
              case -999:
                AlertDialog("查询不到当前收银机的信息,请前往后台收银机启用该收银机");
                break;
            }
          } else {
            btEnterLogin.Content = enterLoginContent;
            btEnterLogin.IsEnabled = true;
            ToastWaring(res.ErrMsg);
          }
          // The buttons stay disabled only when the task succeeded with Data 0; every other
          // outcome restores their captions and enables them.
          if (!res.IsSucceed || res.Data != 0) {
            btTqRenter.Content = tqRenterContent;
            btEnterLogin.Content = enterLoginContent;
            btTqRenter.IsEnabled = btEnterLogin.IsEnabled = true;
          }
          // status is reset to 0, so a later Enter in the qr_id mode does nothing until the next
          // poll updates it.
          status = 0;
          isLogining = false;
        });
      });
      TaskManager.Get().Enqueue(loginTask);
    }

    /// <summary>
    ///     离线登录客户端
    /// </summary>
    private void OfflineLogin() {
      // The remember-password choice is saved before the task runs; in the qrcodeUrl mode it
      // follows tBtIsCheckType rather than the check box.
      pbLoading.Visibility = Visibility.Visible;
      btLogin.IsEnabled = false;
      crlKeyboard.IsEnabled = false;
      isLogining = true;
      var isRemember = cgRememberPsw.IsChecked is true;
      if (Debug.isTianQue) isRemember = tBtIsCheckType.IsChecked is true;
      LocalData.Put("IS_REMEMBER_PSW", isRemember);
      btLogin.Content = "登录中...";
      string shopId, staffId, psw;
      // Scan modes log in offline with the shop id from Config and the staff number and password
      // from LocalData. Typed mode reads the form and updates the statics.
      if (Debug.isShouQianBa || Debug.isTianQue) {
        shopId = Config.get("SHOP_ID");
        staffId = LocalData.Get("STAFF_NO");
        psw = LocalData.Get("PSW");
      }
      else {
        shopId = etShopId.Text;
        shopid = shopId;
        staffId = etStaffNo.Text;
        staffid = staffId;
        psw = etPsw.Text;
        Psw = psw;
      }

      var aTask = new OfflineLoginTask(shopId, staffId, psw);
      aTask.SetDoneAction(delegate (TaskResult<bool> res) {
        RunOnUiThread(delegate {
          btLogin.IsEnabled = true;
          crlKeyboard.IsEnabled = true;
          btLogin.Content = "登录";
          // Success turns on Global.sOfflineMode before taking the main window path; failure hides
          // the loader and shows the error.
          if (res.IsSucceed) {
            Global.sOfflineMode = true;
            if (Debug.isShouQianBa) GotoTouchScreenMainWindowDialog();
            else GotoMainWindow();
          }
          else {
            pbLoading.Visibility = Visibility.Collapsed;
            isLogining = false;
            ToastWaring(res.ErrMsg);
          }
        });
      });
      TaskManager.Get().Enqueue(aTask);
    }

    private void GotoMainWindow() {
      // Both goto methods announce the staff to the OSD, clear the order on the secondary screen
      // and hand over to LoadProList, which opens the main dialog and closes this window.
      // GotoMainWindow also saves the remember-password choice.
      OsdContentMarker.Get().login(ShopConfigUtils.Get().GetCurStaff());
      ViceScreenManager.Get().ShowOrder(null);
      var isRemember = cgRememberPsw.IsChecked is true;
      LocalData.Put("IS_REMEMBER_PSW", isRemember);

      LoadProList(processCallback: true);
    }

    private void GotoTouchScreenMainWindowDialog() {
      OsdContentMarker.Get().login(ShopConfigUtils.Get().GetCurStaff());
      ViceScreenManager.Get().ShowOrder(null);
      LoadProList(processCallback: true);
    }

    /// <summary>
    /// Registers Ride.exe from the application folder under the machine-wide Run key, using its
    /// file name as the value name. Nothing is written if the exe is missing, and registry errors
    /// are ignored.
    /// </summary>
    private static void SelfRunning() {
      try {
        var path = AppDomain.CurrentDomain.BaseDirectory + "Ride.exe"; //获取本地可执行文件的路径
        if (!File.Exists(path)) return;
        var name = path.Substring(path.LastIndexOf("\\") + 1);

        var rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true) ?? // 若SOFTWARE节点存在，返回就返回，不存在则创建SOFTWARE节点并创建子节点，然后返回
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");

        rk.SetValue(name, path);
      }
      catch (Exception) {
        // ignored
      }
    }

    /// <summary>
    /// Builds a .lnk through the WScript.Shell COM object using dynamic calls. It targets the entry
    /// assembly with the given arguments and uses the application base as the working folder;
    /// errors are logged.
    /// </summary>
    private static void CreateShortcut(string lnkFilePath, string args) {
      try {
        //创建一个 Wscript.shell 对象
        var shellType = Type.GetTypeFromProgID("WScript.Shell");
        dynamic wsh = Activator.CreateInstance(shellType);
        //创建一个快捷方式对象
        dynamic shortcut = wsh.CreateShortcut(lnkFilePath);
        //指定目标路径
        shortcut.TargetPath = Assembly.GetEntryAssembly()?.Location;
        //指定目标命令的参数
        shortcut.Arguments = args;
        //设置此快捷方式的工作目录
        shortcut.WorkingDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        // 保存快捷方式
        shortcut.Save();
      }
      catch (Exception e) {
        LogHelper.Error(e, "快捷方式异常");
      }
    }

    /// <summary>
    /// Removes as many trailing characters as are selected, then appends the key. For example,
    /// "1234" with two characters selected becomes "12", then "125" after pressing 5. With
    /// everything selected the field is cleared first, and the caret then moves to the end.
    /// </summary>
    public void OnClickNum(string num) {
      if (mCurTextBox == null) return;
      var tb = (HandyControl.Controls.TextBox)mCurTextBox;
      var textLength = tb.Text.Length;
      var selectedTextLength = tb.SelectedText.Length;
      if (selectedTextLength < textLength)
        tb.Text = tb.Text.Substring(0, textLength - selectedTextLength);
      else
        tb.Clear();

      tb.AppendText(num);

      tb.ScrollToEnd();
      tb.SelectionStart = tb.Text.Length; //解决滚动条滚动时光标偏位的问题
    }

    public void OnClickDot() {
      OnClickNum(".");
    }

    /// <summary>
    /// Backspace is simulated as a real key press so the focused field handles it itself.
    /// </summary>
    public void OnClickBackspace() {
      Keyboard.Press(Key.Back);
    }

    public void OnClickFunctionButton() {
    }

    /// <summary>
    /// Returning true marks the close click as handled; the window closes only after confirmation.
    /// </summary>
    protected override bool OnClickCloseButton() {
      AlertDialog("是否确认退出?", Close);
      return true;
    }

    /// <summary>
    /// When opened from handover, the first choice opens the shutdown dialog and the second only
    /// closes the window; otherwise a plain exit confirmation is shown.
    /// </summary>
    protected override bool OnEscKeyDown() {
      if (mFromHandover) {
        AlertDialog("是否退出并且关机"
          , () => {
            new ShutdownDialog(this).ShowDialog();
          },
          Close,
            "退出并关机", "仅退出"
        );
      }
      else {
        AlertDialog("是否确认退出?", Close);
      }

      return true;
    }

    public void PreviewTextInput(object sender, TextCompositionEventArgs e) {
      // Any character outside 0-9 marks the input as handled and so blocks it; for example "a" is
      // dropped and "7" is kept.
      e.Handled = new Regex("[^0-9]").IsMatch(e.Text);
    }

    /// <summary>
    /// Cancels any running product task and starts a new one. Its done action passes success to
    /// OnLoadProSucceed and logs failures. Only when processCallback is true does it switch to
    /// touch mode, open TouchScreenMainWindowDialog, save SETTING_LOGIN as true and close this
    /// window; a failed load still reaches that step.
    /// </summary>
    private void LoadProList(
      bool active = false,
      bool forceOnlineLoad = false,
      bool processCallback = true
    ) {
      LoadingBar.Value = 20;
      mTaskLoadProList?.cancel();
      mTaskLoadProList = new LoadProListTask()
                           .setIsActive(active)
                           .setForceOnlineLoad(forceOnlineLoad)
                           .setProcessCallback(processCallback);
      mTaskLoadProList.SetProcessListener(OnLoadProProcess);
      mTaskLoadProList.SetDoneAction(delegate (TaskResult<LoadProTaskResult> res) {
        if (isClosed) return;
        tbLoadingHint.Text = "正在初始化主界面，请稍后...";
        if (res.IsSucceed) {
          var result = res.Data;
          if (result != null) OnLoadProSucceed(result);
        }
        else {
          LogHelper.Error(res.Exception, "商品加载失败：" + res.ErrMsg);
        }

        if (!processCallback) return;
        IsTouchModel = true;
        var mainWindow = new TouchScreenMainWindowDialog();
        mainWindow.Show();
        LocalData.PutObj("SETTING_LOGIN", true);
        pbLoading.Visibility = Visibility.Collapsed;
        Close();
      });
      TaskManager.Get().Enqueue(mTaskLoadProList);
      tbLoadingHint.Text = "正在加载商品库数据，请稍后...";
    }

    /// <summary>
    /// The three stage codes map straight to 80, 90 and 100. Any other value is treated as a count,
    /// so 0 to 100 percent maps to 20 to 80. For example, cur 50 of total 200 gives 25; times 0.6
    /// that is 15, plus 20 gives 35.
    /// </summary>
    private void OnLoadProProcess(int cur, int total) {
      if (isClosed) return;
      RunOnUiThread(delegate {
        LoadingBar.Value = cur switch {
          ProcessCode.FIX => 80,
          ProcessCode.ALL => 90,
          ProcessCode.INCR => 100,
          _ => (int)((float)cur / total * 100) * 0.6 + 20
        };
      });
    }

    private void OnLoadProSucceed(LoadProTaskResult result) {
      // After an incremental load a forced online reload runs with processCallback false, so it
      // only refreshes data and opens no second main dialog.
      if (!result.is_incr_loaded) return;
      LoadProList(forceOnlineLoad: true, processCallback: false);
    }

    protected override void OnActivated(EventArgs e) {
      base.OnActivated(e);
      // Growl notifications attach to this window's panel while it is active and detach when it is
      // not.
      Growl.SetGrowlParent(GrowlPanel, true);
    }

    protected override void OnDeactivated(EventArgs e) {
      base.OnDeactivated(e);
      Growl.SetGrowlParent(GrowlPanel, false);
    }

    protected override bool OnEnterKeyDown() {
      // While a login is running, Enter is left unhandled, so repeated presses cannot start
      // another.
      if (isLogining) return false;
      OnClickConfirm();
      return true;
    }

    /// <summary>
    ///     刷新二维码
    /// </summary>
    public void RefreshQRCode() {
      // The qrcodeUrl mode shows the QR panel and asks the server for a login URL using the device
      // SN and an app id chosen by tBtIsCheckType. It then renders that URL as an image; a failed
      // request shows its error after a short delay and returns.
      if (Debug.isTianQue) {
        gSuccessInfo.Visibility = gQrcCodePast.Visibility = gLoginSuccessInfo.Visibility = Visibility.Collapsed;
        gTqInfo.Visibility = spLoginType.Visibility = Visibility.Visible;
        var map = new ParamsMap().Put("deviceSn", DeviceUtils.getSN());
        var aBool = tBtIsCheckType.IsChecked is true;
        map.Put("appId", aBool ? Constant.APP_ID_LS : Constant.APP_ID_CS);
        GetQrcCodeResult res = null;
        try {
          res = RequesterPostUtils.QrcPostSync<GetQrcCodeResult>(ApiClient.APPLY_TIANQUE_QRCODE, map, true);
        }
        catch (Exception e) {
          PostDelay(delegate {
            ToastError(e.Message, 3);
          }, 3);
          return;
        }

        if (res.IsSucceed()) {//成功

            qrcodeUrl = res.data.qrcodeUrl;
            if (qrcodeUrl.IsEmpty())
            {
              ToastWaring("获取登录二维码失败，请刷新二维码重试");
              return;
            }
          //把拿到的登录地址url 生成二维码并显示给图片
          var bit = GenerateQrCodeUtlis.GenerateQrCode(qrcodeUrl);
          // The timestamp gives each image a unique file name inside tqloginpng, which ClearFile
          // empties on the next start.
          var firstStr = DateUtils.getTimeStamp().ToString();
          //图片保存到当前项目bin目录下
          var imagePath = "tqloginpng/tq_login_qrcode" + firstStr + ".png";
          var baseDirectory = Directory.GetCurrentDirectory();
          var fileName = Path.Combine(baseDirectory, imagePath);
          try {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            // Saving with the relative path and loading with the absolute one hit the same file,
            // because relative paths resolve against the current directory that fileName was built
            // from. Any failure here retries the whole refresh.
            bit.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
            imgTqQrCode.Source = imgQrcCodePast.Source = ConvertPathToImageSource(fileName);
          }
          catch (Exception) {
            RefreshQRCode();
            ToastWaring("获取二维码失败，正在重试，请稍后");
            return;
          }

          // Polling starts only once an image is shown; InitTimer stops any older timer first.
          bit.Dispose();
          InitTimer();
        }

        else {
          ToastWaring("获取登录二维码失败：" + res.getErrMsg());
        }

        return;
      }

      // The qr_id mode hides the shop panel and buttons, requests a code for this device, and
      // reads qr_id and qr_content from the JSON text in biz_response.
      gQRCode.Visibility = Visibility.Visible;
      gShopInfo.Visibility = gEnterOrEsc.Visibility = Visibility.Collapsed;
      var param = new ParamsMap().Put("client_id", DeviceUtils.getSN());
      var result = RequesterZalverixPostUtils.PostSync<GetZALVERIXResult>(ApiClient.SHOUQIANBA_GEBERATE_QR_CODE, param);
      if (result.IsSucceed()) {
        var biz_response = result.data.biz_response;
        var json = JObject.Parse(biz_response);
        var qrId = (string)json["qr_id"];
        var qrContent = (string)json["qr_content"];

        // Both values are needed: qr_id for the status and activation calls, and qr_content for
        // the image.
        if (qrId.IsEmpty() || qrContent.IsEmpty()) {
          ToastWaring("获取登录二维码失败，请刷新二维码重试");
          return;
        }

        _loginQrCode = new LoginQRCode { qr_id = qrId, qr_content = qrContent };
        //把拿到的登录地址url 生成二维码并显示给图片
        var bit = GenerateQrCodeUtlis.GenerateQrCode(qrContent);
        var firstStr = DateUtils.getTimeStamp().ToString();
        //图片保存到当前项目bin目录下
        var imagePath = "sqbloginpng/zalverix_login_qrcode" + firstStr + ".png";
        var baseDirectory = Directory.GetCurrentDirectory();
        var fileName = Path.Combine(baseDirectory, imagePath);
        try {
          Directory.CreateDirectory(Path.GetDirectoryName(fileName));
          bit.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
          imgQrCode.Source = ConvertPathToImageSource(fileName);
        }
        catch (Exception) {
          RefreshQRCode();
          ToastWaring("获取二维码失败，正在重试，请稍后");
          return;
        }

        bit.Dispose();
        InitTimer();
      }
      else {
        ToastWaring("获取登录二维码失败：" + result.getErrMsg());
      }
    }

    public ImageSource ConvertPathToImageSource(string path) {
      var bitmapImage = new BitmapImage();
      bitmapImage.BeginInit();
      bitmapImage.UriSource = new Uri(path, UriKind.Absolute);
      bitmapImage.EndInit();
      return bitmapImage;
    }

    /// <summary>
    ///     查询登录二维码状态
    /// </summary>
    private void QueryQRCodeStatus() {
      // The status request is synchronous on the timer thread, and a failed request is skipped
      // until the next tick. The status field is written here and read by OnClickConfirm.
      if (Debug.isShouQianBa) {
        if (_loginQrCode == null) return;
        var param = new ParamsMap().Put("qr_id", _loginQrCode.qr_id);
        var result = RequesterZalverixPostUtils.PostSync<GetZALVERIXResult>(ApiClient.SHOUQIANBA_QUERY_QR_CODE, param);
        if (!result.IsSucceed()) return;
        var biz_response = result.data.biz_response;
        var json = JObject.Parse(biz_response);


        // 0初始化、1已扫描、2已激活、3已验证、4已登录、5已取消、6二维码超时、7激活超时

        status = (int)json["status"];

        RunOnUiThread(delegate {

          switch (status) {
            case 0:
            case 2:
              break;
            // Scanned: polling pauses and the confirm panel names the store. Enter then calls
            // Activate, which restarts polling.
            case 1:
              mTimer?.Stop();
              var info = "是否确认激活";
              info += (string)json["store_name"];
              info += "的收银机";
              tnHintInfo.Text = info;
              gEnterOrEsc.Visibility = Visibility.Visible;
              gShopInfo.Visibility = gQRCode.Visibility = Visibility.Collapsed;
              break;
            // Verified: credentials are fetched with the external user and store ids, and the
            // store and register names are shown for confirmation.
            case 3:
              mTimer?.Stop();
              tnHintInfo.Text = "请确认登录";
              var shopUserId = (string)json["external_user_id"];
              var shopId = (string)json["external_store_id"];
              GetShopInfo(shopUserId, shopId);
              var storeName = (string)json["store_name"];
              var cashRegisterName = (string)json["cash_register_name"];
              var shopInfo = $"所属门店:{storeName}\n收银机名称:{cashRegisterName}";
              tbShopInfo.Text = shopInfo;
              gShopInfo.Visibility = Visibility.Visible;
              gEnterOrEsc.Visibility = gQRCode.Visibility = Visibility.Collapsed;
              break;
            case 4:
              mTimer?.Stop();
              tnHintInfo.Text = "激活成功,请确认登录";
              var shopUserId1 = (string)json["external_user_id"];
              var shopId1 = (string)json["external_store_id"];
              GetShopInfo(shopUserId1, shopId1);

              gShopInfo.Visibility = Visibility.Visible;
              gEnterOrEsc.Visibility = gQRCode.Visibility = Visibility.Collapsed;
              break;
            // Cases 5 and 6 request a fresh code; case 7 first sends a cancel-activation request
            // for the same qr_id.
            case 5:
              mTimer?.Stop();
              ToastWaring("二维码已失效，请重新扫描");
              RefreshQRCode();
              break;
            case 6:
              mTimer?.Stop();
              ToastWaring("激活失败，请重新扫描");
              RefreshQRCode();
              break;
            case 7:
              mTimer?.Stop();
              //取消激活操作
              RequesterZalverixPostUtils.PostSync<GetZALVERIXResult>(ApiClient.SHOUQIANBA_CANCELACTIVATE, param);
              ToastWaring("取消激活");
              RefreshQRCode();
              break;
          }
        });
      }
      // The qrcodeUrl mode polls with the stored URL. The local status string here is the server's
      // text code, separate from the int field.
      if (Debug.isTianQue) {
        if (qrcodeUrl.IsEmpty()) return;
        var map = new ParamsMap().Put("qrcodeUrl", qrcodeUrl);
        var result = RequesterPostUtils.QrcPostSync<QueryTqQreCodeStatusResult>(ApiClient.QUERY_QRCODE_STATUS, map, false);
        mTqInfoP = result.data;
        string status = mTqInfoP.qrcodeStatus ?? "";
        RunOnUiThread(delegate {
          switch (status) {
            // 登录成功
            case "00":
              mTimer?.Stop();
              gSuccessInfo.Visibility = gTqInfo.Visibility = gQrcCodePast.Visibility = spLoginType.Visibility = Visibility.Collapsed;
              gLoginSuccessInfo.Visibility = Visibility.Visible;
              //填充数据
              tbTqShopName.Text = $"商户名称：{mTqInfoP.merchantName}";
              tbTqAccountingName.Text = $"账号名称：{mTqInfoP.roleName}";
              // Login credentials and payment channel data are fetched synchronously inside this
              // UI-thread callback.
              GetShopInfo(mTqInfoP);
              break;
            // 验证失败
            case "02":
              mTimer?.Stop();
              ToastWaring("验证失败，请重新扫描");
              RefreshQRCode();
              break;
            // 二维码失效
            case "03":
              // An expired code only shows the expired panel; polling stays stopped until
              // RefreshQRCode runs again.
              mTimer?.Stop();
              ToastWaring("二维码已失效，请重新扫描");
              gLoginSuccessInfo.Visibility = gSuccessInfo.Visibility = gQrcCodePast.Visibility = gTqInfo.Visibility = spLoginType.Visibility = Visibility.Collapsed;
              gQrcCodePast.Visibility = Visibility.Visible;
              break;
            // 已扫码
            case "04":
              // Scanned: the pending panel is shown and polling goes on, since the timer is not
              // stopped in this case.
              gLoginSuccessInfo.Visibility = gTqInfo.Visibility = gQrcCodePast.Visibility = spLoginType.Visibility = Visibility.Collapsed;
              gSuccessInfo.Visibility = Visibility.Visible;
              break;
          }
        });
      }
    }

    /// <summary>
    /// Exchanges the scan's external ids for a shop id, staff number and password, stored in the
    /// statics for ZalverixOrTqLogin. If either id is empty it returns and the previous values
    /// stay.
    /// </summary>
    private void GetShopInfo(string external_user_id, string external_store_id) {
      if (external_user_id.IsEmpty() || external_store_id.IsEmpty()) return;
      var param = Map();
      param.Put("external_user_id", external_user_id);
      param.Put("external_store_id", external_store_id);
      var result = HttpRequester.PostSync<GetZalverixShopInfoResult>(ApiClient.SHOUQIANBA_GOTO_LOGIN, param, 10);
      if (result.IsSucceed()) {
        shopid = result.result.shop_id;
        staffid = result.result.no;
        Psw = result.result.pd;
      }
      else {
        ToastWaring("获取登录账号失败：" + result.getErrMsg());
      }
    }

    /// <summary>
    /// Besides the credentials, it records the terminal number and key in DirectPayChannelUtils and
    /// saves channel info for the fetched shop id. On failure a new code is requested.
    /// </summary>
    private void GetShopInfo(TqInfoP tqInfoP) {
      if (tqInfoP == null) return;
      var param = Map();
      param.Put("mno", tqInfoP.mno);
      param.Put("userId", tqInfoP.userId);
      param.Put("roleType", tqInfoP.roleType);
      var result = HttpRequester.PostSync<GetZalverixShopInfoResult>(ApiClient.TIANQUE_GOTO_LOGIN, param, 10);
      if (result.IsSucceed()) {
        shopid = result.result.shop_id;
        staffid = result.result.no;
        Psw = result.result.pd;
        DirectPayChannelUtils.Get().IsSignSuccess = true;
        DirectPayChannelUtils.Get().deviceId = tqInfoP.terminalNo;
        DirectPayChannelUtils.Get()._BusinessSignIn = tqInfoP.terminalKey;
        var info = new DirectPayChannelInfo { mno = tqInfoP.mno, serialNo = tqInfoP.terminalNo, firmNo = "333", shopid = shopid };
        DirectPayChannelUtils.Get().SetChannelInfo(info, shopid);
      }
      else {
        ToastWaring("获取登录账号失败：" + result.getErrMsg());
        RefreshQRCode();
      }
    }

    /// <summary>
    /// Copies the form into the statics, verifies the account with LoginTask using true as its last
    /// argument, and on success opens SettingWindow. When the shop uses a dynamic operator password
    /// and Debug.psw_ignore is off, the password dialog runs first and opens settings from its
    /// callback. Focus returns here when settings close.
    /// </summary>
    private void ShowSettintDialog() {
      var shopId = etShopId.Text;
      shopid = shopId;
      var staffId = etStaffNo.Text;
      staffid = staffId;
      var psw = etPsw.Text;
      Psw = psw;
      isLogining = true;
      LoadingBar.Value = 100;
      btLogin.Content = "验证中...";
      tbLoadingHint.Text = "正在验证账号信息...";
      pbLoading.Visibility = Visibility.Visible;
      var aTask = new LoginTask(shopId, staffId, psw, false, true);
      aTask.SetDoneAction(delegate (TaskResult<int> res) {
        RunOnUiThread(delegate {
          btLogin.Content = "登录";
          isLogining = false;
          pbLoading.Visibility = Visibility.Collapsed;
          if (res.IsSucceed) {
            var state = res.Data;
            switch (state) {
              case LoginTask.RESULT_OK:
                var settingWindow = new SettingWindow(this);
                settingWindow.Closed += (sender, args) => { Focus(); };
                if (ShopConfigUtils.Get().DynamicOpPassword() && !Debug.psw_ignore) {
                  new InputOpPswDialog(() => {
                    settingWindow.ShowDialog();
                  }) { tvTitle = { Text = "请输入密码验证以便打开设置中心" } }.ShowDialog();
                }
                else
                  settingWindow.ShowDialog();
                break;
              case LoginTask.RESULT_OFFLINE:
                ToastWaring("账号验证失败");
                break;
              case -999:
                AlertDialog("查询不到当前收银机的信息,请前往后台收银机启用该收银机");
                break;
            }
          }
          else {
            ToastWaring(res.ErrMsg);
          }
        });
      });
      TaskManager.Get().Enqueue(aTask);
    }

    /// <summary>
    /// 激活请求
    /// </summary>
    private void Activate() {
      // isLogining blocks a second request while this synchronous call runs. Server status 1 means
      // success: status is polled at once and the timer restarted. Any other status, or a failed
      // request, gets a fresh code. _loginQrCode must already be set.
      if (isLogining) return;
      isLogining = true;
      var param = new ParamsMap().Put("qr_id", _loginQrCode.qr_id);
      var result = RequesterZalverixPostUtils.PostSync<GetZALVERIXResult>(ApiClient.SHOUQIANBA_ACTIVATE, param);
      if (result.IsSucceed()) {
        var biz_response = result.data.biz_response;
        var json = JObject.Parse(biz_response);
        var status = (int)json["status"] == 1;
        var message = (string)json["message"];
        //  status    0=处理中 1=处理成功 2=处理失败 
        if (status) {
          QueryQRCodeStatus();
          InitTimer();
        }
        else {
          ToastWaring("激活失败,请重新扫码激活登录:" + message);
          RefreshQRCode();
        }
      }
      else {
        ToastWaring("激活失败,请重新扫码激活登录");
        RefreshQRCode();
      }

      isLogining = false;
    }

    /// <summary>
    /// 清除file文件夹下的二维码文件
    /// </summary>
    private void ClearFile() {
      // Only the folder of the active scan mode is emptied, and typed mode maps to tqloginpng. A
      // missing folder makes Directory.GetFiles throw, which is logged as a warning.
      var imageDir = Debug.isShouQianBa ? "sqbloginpng" : "tqloginpng";
      var baseDirectory = Directory.GetCurrentDirectory();
      var fileName = Path.Combine(baseDirectory, imageDir);
      try {
        // 删除文件夹下的所有文件
        string[] files = Directory.GetFiles(fileName);
        foreach (string file in files) {
          File.Delete(file);
        }

        // 删除文件夹下的所有子文件夹
        string[] directories = Directory.GetDirectories(fileName);
        foreach (string directory in directories) {
          Directory.Delete(directory, true);
        }

      }
      catch (Exception e) {
        LogHelper.Warn("清空文件夹时发生错误：" + e.Message);
      }
    }

    /// <summary>
    /// 恢复登录按钮状态
    /// </summary>
    private void ResetLoginButton() {
      // Undoes the lock set by Login and OfflineLogin; each caller hides the loading panel itself.
      btLogin.IsEnabled = true;
      crlKeyboard.IsEnabled = true;
      btLogin.Content = "登录";
      isLogining = false;
    }
  }

  /// <summary>
  ///     LoadProList处理码
  /// </summary>
  public static class ProcessCode {
    /// <summary>
    /// OnLoadProProcess turns FIX, ALL and INCR into 80, 90 and 100 on the bar; any other value,
    /// FORCE included, goes through its percentage formula.
    /// </summary>
    public const int FORCE = -10000;

    /// <summary>
    ///     后台数据是否缓存加载完成
    /// </summary>
    public const int ALL = 20000;

    /// <summary>
    ///     增量加载是否完成
    /// </summary>
    public const int INCR = 30000;

    /// <summary>
    ///     》0 》FORCE表强制（更新失败、反查全量失败、本地数据不存在）全量加载完成
    /// </summary>
    public const int FIX = 10000;
  }
}
