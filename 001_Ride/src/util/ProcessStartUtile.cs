/*
 * Launches the setup executable bundled under extend\webruntime in the program's base directory,
 * and reports a failure to the log and in a dialog.
 */
using Ride.module.shop;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.net;
using Microsoft.Win32;
using Ride.view.dialog;
using System;
using System.Windows;
using Ride.module.order.model;
using System.Diagnostics;
using HandyControl.Controls;
using System.Net.Http;

namespace Ride.util
{
    public class ProcessStartUtile
    {
        public static void ProcessStart()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory; // 程序运行文件目录
            string FilePath = path + "extend\\webruntime\\MicrosoftEdgeWebview2Setup.exe";

            try
            {
                // 启动安装进程
                Process.Start(FilePath);
            }
            catch (Exception ex)
            {
                string error = "安装失败，却查看安装路径下extend\\webruntime\\MicrosoftEdgeWebview2Setup.exe文件是否存在";
                // When Process.Start throws, for example because the file is missing, the hint is
                // logged with the exception message and then shown in a HintDialog.
                LogHelper.Warn(error + ex.Message);
                HintDialog dialog = new HintDialog(null, true);
                dialog.SetHint(error);
                dialog.ShowDialog();
            }
        }
    }
}
