/*
 * Binds functions exported by a native print library loaded from a relative path and prints a
 * block of text through it. Print maps the spec string to a width value (80 for "80mm", 76 for
 * "76mm", 58 for anything else), sets that width, queues the text at font size 24 and then calls
 * BeginPrint. A BeginPrint result other than 240 becomes an exception whose message carries that
 * code.
 */
using System;
using System.Runtime.InteropServices;

namespace Ride.hardware.printer.util;

public class TldPrintDll
{
    /// <summary>
    /// The path is relative. The library is loaded on the first call into it, and that call throws
    /// DllNotFoundException if the file cannot be found.
    /// </summary>
    private const string DLL_PATH = "extend/scale/pos_ad_dll.dll";

    [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    public static extern int BeginPrint(int PrintType);

    [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    public static extern int PrintBitmapFile(byte[] BmpFileName, int LabelAngle);

    [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    public static extern int SetDefaultPaperWidth(int DefaultPaperWidth);

    [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    public static extern int PrintTextByPaperWidth([MarshalAs(UnmanagedType.LPStr)] string str, int FontSize,
        int PaperWidth);

    [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    public static extern int PrintTextByPaperWidth_stdcall([MarshalAs(UnmanagedType.LPStr)] string str, int FontSize,
        int PaperWidth);

    [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    public static extern int PrintText([MarshalAs(UnmanagedType.LPStr)] string str, int FontSize);

    [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
    public static extern int PrintText_stdcall([MarshalAs(UnmanagedType.LPStr)] string str, int FontSize);

    public static void Print(string text, string spe)
    {
        var width = spe switch
        {
            "80mm" => 80,
            "76mm" => 76,
            _ => 58
        };

        // The return values of SetDefaultPaperWidth and PrintText_stdcall are not checked; only
        // the BeginPrint result decides success.
        SetDefaultPaperWidth(width);
        // The text is queued once, at the default width set above, before BeginPrint runs.
        PrintText_stdcall(text, 24);
        var rect = BeginPrint(0);
        // Unlike ZkytPrintDll, this throws to the caller rather than logging.
        if (rect != 240) throw new Exception("托利多打印失败：" + rect);
    }
}
