/*
 * Sends raw bytes to a named Windows printer through the winspool spooler API. Each public send
 * method copies its bytes into memory from AllocCoTaskMem, passes them to SendBytesToPrinter and
 * frees that memory afterwards. SendBytesToPrinter opens the printer, starts a document and a
 * page, writes the whole block in one WritePrinter call, then ends the page and the document and
 * closes the printer. Each call is its own spool job, and the caller gets only a bool back.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Ride.global;

namespace Ride.hardware.printer.util;

public class RawPrinterHelper
{
    // Structure and API declarations:
    [StructLayout(LayoutKind.Sequential)]
    public class DOCINFOA
    {
        /// <summary>
        ///     document name
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string pDocName;

        /// <summary>
        ///     outputfile
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string pOutputFile;

        /// <summary>
        ///     data type
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string pDataType;
    }

    #region SDK接口

    #region DLL

    /// <summary>
    ///     Open printer
    /// </summary>
    /// <param name="szPrinter"></param>
    /// <param name="hPrinter"></param>
    /// <param name="pd"></param>
    /// <returns></returns>
    [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi,
        ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter,
        IntPtr pd);

    /// <summary>
    ///     Close printer
    /// </summary>
    /// <param name="hPrinter"></param>
    /// <returns></returns>
    [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
    public static extern bool ClosePrinter(IntPtr hPrinter);

    /// <summary>
    ///     Start document
    /// </summary>
    /// <param name="hPrinter"></param>
    /// <param name="level"></param>
    /// <param name="di"></param>
    /// <returns></returns>
    [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi,
        ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
    public static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] [MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

    /// <summary>
    ///     End document
    /// </summary>
    /// <param name="hPrinter"></param>
    /// <returns></returns>
    [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
    public static extern bool EndDocPrinter(IntPtr hPrinter);

    /// <summary>
    ///     Start page
    /// </summary>
    /// <param name="hPrinter"></param>
    /// <returns></returns>
    [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
    public static extern bool StartPagePrinter(IntPtr hPrinter);

    /// <summary>
    ///     End page
    /// </summary>
    /// <param name="hPrinter"></param>
    /// <returns></returns>
    [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
    public static extern bool EndPagePrinter(IntPtr hPrinter);

    /// <summary>
    ///     Input data.
    /// </summary>
    /// <param name="hPrinter"></param>
    /// <param name="pBytes"></param>
    /// <param name="dwCount"></param>
    /// <param name="dwWritten"></param>
    /// <returns></returns>
    [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
    public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, int dwCount, out int dwWritten);

    /// <summary>
    ///     SendBytesToPrinter Method.
    /// </summary>
    /// <param name="szPrinterName"></param>
    /// <param name="pBytes"></param>
    /// <param name="dwCount"></param>
    /// <returns></returns>
    public static bool SendBytesToPrinter(string szPrinterName, IntPtr pBytes, int dwCount)
    {
        var dwError = 0;
        var dwWritten = 0;
        var hPrinter = new IntPtr(0);
        // Only pDataType is set; the document name and output file stay null.
        var di = new DOCINFOA();
        var bSuccess = false;

        // The "RAW" data type tells the spooler to pass the bytes to the device as they are, so
        // printer commands reach the printer unchanged.
        di.pDataType = "RAW";

        // The calls are nested so that each later step runs only if the one before it succeeded,
        // and each successful open or start gets its matching end or close.
        if (OpenPrinter(szPrinterName, out hPrinter, IntPtr.Zero))
        {
            if (StartDocPrinter(hPrinter, 1, di))
            {
                if (StartPagePrinter(hPrinter))
                {
                    // The result is WritePrinter's return value alone. A failure in OpenPrinter,
                    // StartDocPrinter or StartPagePrinter leaves it false.
                    bSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                    EndPagePrinter(hPrinter);
                }

                EndDocPrinter(hPrinter);
            }

            ClosePrinter(hPrinter);
        }

        if (!bSuccess) dwError = Marshal.GetLastWin32Error();

        return bSuccess;
    }

    public static bool SendFileToPrinter(string szPrinterName, string szFileName)
    {
        // FileMode.Open throws if the file does not exist; the whole file is then read into
        // memory.
        using var fs = new FileStream(szFileName, FileMode.Open);
        using var br = new BinaryReader(fs);
        var bytes = new byte[fs.Length];
        var success = false;
        var unmanagedBytes = new IntPtr(0);
        // Convert.ToInt32 throws OverflowException for files longer than int.MaxValue bytes.
        var nLength = Convert.ToInt32(fs.Length);
        bytes = br.ReadBytes(nLength);
        unmanagedBytes = Marshal.AllocCoTaskMem(nLength);
        Marshal.Copy(bytes, 0, unmanagedBytes, nLength);
        success = SendBytesToPrinter(szPrinterName, unmanagedBytes, nLength);
        // The unmanaged copy is freed only after SendBytesToPrinter has returned.
        Marshal.FreeCoTaskMem(unmanagedBytes);
        return success;
    }

    public static bool SendStringToPrinter(string szPrinterName, string szString)
    {
        var dwCount = szString.Length;
        // The byte count sent is bytes.Length after encoding, which can differ from the character
        // count when the string has multibyte characters.
        var bytes = Global.TICKET_ENCODING.GetBytes(szString);
        var pUnmanagedBytes = Marshal.AllocCoTaskMem(bytes.Length);
        Marshal.Copy(bytes, 0, pUnmanagedBytes, bytes.Length);
        var bSuccess = SendBytesToPrinter(szPrinterName, pUnmanagedBytes, bytes.Length);
        Marshal.FreeCoTaskMem(pUnmanagedBytes);
        return bSuccess;
    }

    public static bool SendByteData(string printerName, byte[] bytes)
    {
        // Same copy, send and free steps as SendStringToPrinter, for a buffer that is already
        // encoded.
        var pUnmanagedBytes = Marshal.AllocCoTaskMem(bytes.Length);
        Marshal.Copy(bytes, 0, pUnmanagedBytes, bytes.Length);
        var bSuccess = SendBytesToPrinter(printerName, pUnmanagedBytes, bytes.Length);
        Marshal.FreeCoTaskMem(pUnmanagedBytes);
        return bSuccess;
    }

    #endregion

    #endregion

    #region 其它

    /// <summary>
    ///     通过打印机控制钱箱
    /// </summary>
    /// <param name="printerName"></param>
    public static void OpenCashBox(string printerName)
    {
        // Sent through SendStringToPrinter, so the bytes that reach the printer are these
        // characters as encoded by Global.TICKET_ENCODING. They go out at once as a separate job.
        var pram = "\x1B" + "p" + "\x00" + "<" + "\xFF";
        SendStringToPrinter(printerName, pram);
    }

    #endregion
}
