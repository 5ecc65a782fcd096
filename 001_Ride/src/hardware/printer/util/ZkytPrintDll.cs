/*
 * Prints a block of text through a native library loaded from a relative path under extend/zkyt.
 * ZkytPrint adds the configured number of extra CRLF line feeds, sends the text at font size 24,
 * starts printing and cuts the paper when the device setting asks for it. A BeginPrint_stdcall
 * result other than 240 is only logged as a warning. Exceptions, including a failure to load the
 * library, are caught, shown as a toast and logged, and never reach the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Ride.module.setting;
using Ride.util;
using Ride.view;

namespace Ride.hardware.printer.util;

public class ZkytPrintDll
{
    private const string DLL_PATH = "extend/zkyt/WintecScale.dll";

    [DllImport(DLL_PATH, EntryPoint = "PrintText_stdcall")]
    public static extern int PrintText_stdcall(StringBuilder str, int FontSize);

    [DllImport(DLL_PATH, EntryPoint = "BeginPrint_stdcall")]
    public static extern int BeginPrint_stdcall(int printerType);

    [DllImport(DLL_PATH, EntryPoint = "PrintBitmapFile_stdcall")]
    public static extern int PrintBitmapFile_stdcall(StringBuilder BmpFileName, int LabelAngle);

    [DllImport(DLL_PATH, EntryPoint = "CutPaper_stdcall")]
    public static extern int CutPaper_stdcall(int i);

    [DllImport(DLL_PATH, EntryPoint = "PrintHex_stdcall")]
    public static extern int PrintHex_stdcall(StringBuilder str, int nlength);
    
    [DllImport(DLL_PATH, EntryPoint = "PrintHex_stdcall")]
    public static extern int PrintHex_stdcall();
    
    public static void ZkytPrint(string data)
    {
        try
        {
            var sb = new StringBuilder(data);
            // Settings are read on each call. A count of zero or less adds no extra lines.
            var lineCount = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            if (lineCount > 0)
            {
                for (var i = 0; i < lineCount; i++)
                    sb.Append("\r\n");
            }
            

            var rc = PrintText_stdcall(sb, 24);
            var retrun = BeginPrint_stdcall(1) == 240;
            // The cut is requested whenever the setting is on, whatever BeginPrint_stdcall
            // returned.
            if (GlobalSetting.Get().DeviceSetting.CutPaper) CutPaper_stdcall(1);
            if (!retrun) LogHelper.Warn("中科英泰打印失败");
        }
        catch (Exception e)
        {
            Toast.WaringGlobal("中科英泰打印异常");
            LogHelper.Warn(e, "中科英泰打印异常");
        }
    }
}
