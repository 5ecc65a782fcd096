/*
 * Writes ticket bytes to a local parallel-port printer through LPTControls, creating a new
 * controller for each call. The string overload encodes the text with Global.TICKET_ENCODING
 * first. Failures are raised as exceptions rather than returned as false.
 */
using System;
using Ride.@global;
using Ride.util;

namespace Ride.hardware.printer.writer
{
    /// <summary>
    /// 本地并口打印机
    /// </summary>
    public class LtpPrinterWriter : PrinterWriter
    {

        private string port;
        public LtpPrinterWriter(string port)
        {
            this.port = port;
        }

        public bool Write(String formatText)
        {
            return Write(Global.TICKET_ENCODING.GetBytes(formatText));
        }

        public bool Write(byte[] bytes)
        {
            LPTControls lc = new LPTControls(port);
            try
            {
                var isOpen = lc.Open();
                if (isOpen)
                {
                    int i = 0;
                    bool isSuccess = lc.Write(bytes);
                    // After a failed first write, up to four more attempts are made (i runs 0 to 3
                    // before the break). Each attempt opens, writes and closes a fresh
                    // LPTControls, waiting 100 ms after each failed try.
                    while (!isSuccess)
                    {
                        if (i > 3) break;
                        lc = new LPTControls(port);
                        lc.Open();
                        isSuccess = lc.Write(bytes);
                        lc.Close();
                        if (!isSuccess) System.Threading.Thread.Sleep(100);
                        i++;
                    }
                    if (!isSuccess)
                    {
                        throw new Exception(" 打印失败，端口：" + port);
                    }
                }
                else
                {
                    throw new Exception(" 开启端口失败：" + port);
                }
            }

            finally
            {
                // The finally block closes whichever controller lc last refers to. A close error
                // is only logged, so it does not replace the print exception.
                try
                {
                    lc.Close();
                }
                catch (Exception e)
                {
                    LogHelper.Error(e, "LtpCloseExp");
                }
            }
            return true;

        }
    }
}
