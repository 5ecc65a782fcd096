/*
 * Starts the WPF app, allowing only one running instance unless a restart is in progress, and sets
 * up logging and handlers for uncaught exceptions. A named kernel mutex detects a second instance.
 * The "restartFlag" entry in the "app" config section lets a process started by Restart, or by the
 * exception dialog, get past that check. The flag is then reset at startup. Uncaught UI-thread
 * exceptions are logged, marked handled, and either posted to the server or shown in a dialog,
 * depending on Debug.debug. Background-thread crashes are only logged.
 */
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using log4net.Config;
using Ride.module.runnable;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view.dialog;
using Application = System.Windows.Forms.Application;

namespace Ride;

/// <summary>
/// App.xaml 的交互逻辑
/// </summary>
public partial class App : System.Windows.Application
{
    private const Int32 ERROR_ALREADY_EXISTS = 0xb7;
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr CreateMutex(int lpSecurityAttributes, bool bInitialOwner, string lpName);
    [DllImport("kernel32.dll")]
    public static extern int GetLastError();

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        EnableTouchMode();
        var productName = "Ride";
        // Creating an existing named mutex still returns a handle but sets the last error to
        // ERROR_ALREADY_EXISTS, and that error is what marks a second instance.
        IntPtr ptr = CreateMutex(0, true, productName);
        int lastError = GetLastError();
        if (lastError == ERROR_ALREADY_EXISTS)
        {
            // A second instance exits unless the previous process set restartFlag to "true" just
            // before relaunching.
            if (!Config.get("restartFlag", "false", "app").Equals("true"))
            {
                Current.Shutdown();
                return;
            }
        }

        // The flag is cleared right away, so only the one launch that follows a restart can bypass
        // the instance check.
        Config.set("restartFlag", "false", "app");

        // log4net is configured only when IsWriteLog is "1". Its config path is the application
        // base directory joined to the "log4net" setting.
        var isWriteLog = ConfigurationSettings.AppSettings["IsWriteLog"];
        if (isWriteLog == "1")
        {
            string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase +
                          ConfigurationSettings.AppSettings["log4net"];
            FileInfo configFile = new FileInfo(path);
            //指定配置文件路径
            XmlConfigurator.Configure(configFile);
        }

        //程序异常捕获入口.能捕获绝大多数(未捕获)异常
        DispatcherUnhandledException += (sender, args) =>
        {
            Exception exception = args.Exception;
            LogHelper.Error(exception, "程序未处理异常");
            // Marking the exception handled keeps the dispatcher, and with it the app, running
            // after the error.
            args.Handled = true;
            HandlerException(exception);
        };
        //子线程 代码异常捕获入口
        //用try{}catch{}包裹的代码或者被完整捕获的异常，这个监听是获取不到的。
        AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
        {
            // This handler only logs the exception object as JSON and doesn't mark anything
            // handled.
            LogHelper.Warn(JsonUtils.ToJson(args.ExceptionObject), "子线程序崩溃异常");
        };
    }

    /// 触摸模式  兼容触摸屏没有点击操作
    public static void EnableTouchMode()
    {
        // An empty TouchDown handler is attached only when a tablet device exists and MainWindow
        // is already set. Otherwise nothing is attached.
        if (Tablet.TabletDevices.Count > 0)
        {
            if (Current.MainWindow != null)
                Current.MainWindow.TouchDown += (sender, args) =>
                {
                };
        }
    }

    private static void HandlerException(Exception exception)
    {
        // When Debug.debug is false, the exception details are posted to COMMIT_LOG. Otherwise the
        // user gets a dialog on the UI thread.
        if (!Debug.debug)
        {
            Map<string, string> paramsMap = new Map<string, string>();
            paramsMap.Put("msg", $"pos代码异常");
            paramsMap.Put("data", JsonUtils.ToJson(new Map<string, object>()
            {
                { "exception", exception.Message },
                { "source", exception.Source },
                { "className", exception.GetType().FullName },
                { "data", exception.Data },
                { "stackTrace", exception.StackTrace },
            }));
            HttpRequester.Post<LorsaliaResult<object>>(ApiClient.COMMIT_LOG, paramsMap);
        }
        else
        {
            //应用程序进入异常状态
            TaskManager.RunOnUiThread(() =>
            {
                AlertDialog alertDialog = new AlertDialog();
                // The first listener only closes the dialog. The second sets reLoginFlag and
                // restartFlag, then relaunches and shuts down the current process.
                alertDialog.SetClickListener(() => { alertDialog.Close(); }, () =>
                {
                    Config.set("reLoginFlag", "true", "app");
                    Config.set("restartFlag", "true", "app");
                    Application.Restart();
                    Current.Shutdown();
                });
                alertDialog.SetHint("发生异常：" + exception.Message).SetText("继续使用(Enter)", "重新登录(ESC)");
                alertDialog.ShowDialog();
            });
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        base.OnExit(e);
    }

    protected override void OnActivated(EventArgs e)
    {
        base.OnActivated(e);
    }

    public static void Restart()
    {
        // restartFlag must be set before Application.Restart so the new process passes the mutex
        // check while this one is still shutting down.
        Config.set("restartFlag", "true", "app");
        Application.Restart();
        Current.Shutdown();
    }
}
