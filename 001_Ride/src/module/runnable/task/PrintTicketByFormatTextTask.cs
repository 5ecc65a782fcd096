/*
 * Prints a plain-text ticket on each configured printer. For every printer it wraps the text in
 * PrintData and adds extra feed lines and a paper cut as the device settings ask. It then converts
 * the rows to bytes for that printer and writes them through a writer picked from the printer
 * type. One scale-brand setting bypasses the writer and sends the raw text to that brand's library
 * instead. Errors are caught per printer, toasted and logged, and the loop carries on.
 */
using System;
using System.Text;
using Ride.hardware.printer;
using Ride.hardware.printer.util;
using Ride.hardware.printer.writer;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.util;
using Ride.view;

namespace Ride.module.runnable.task
{
    public class PrintTicketByFormatTextTask : PrintTask
    {
        public PrintTicketByFormatTextTask(string formatText)
        {
            mFormatText = formatText;
        }

        private String mFormatText;
        private bool mIsReprint;

        protected override PrintTaskResult Go()
        {
            var printerList = GetPrinterList();

            // Starts false, so no printers means failure. Each printer overwrites it, leaving the
            // last printer's outcome.
            var taskResult = new PrintTaskResult {Succeed = false};
            printerList.ForEach(printer =>
            {
                // A per-printer copy, so text prepended for one printer does not carry into the
                // next.
                var formatText = mFormatText;
                //重打单
                if (mIsReprint)
                {
                    var textFormatUtil = new TextFormatUtil(printer.spe);
                    var sb = new StringBuilder();
                    sb.AppendLine(textFormatUtil.Center("重打单"));
                    sb.Append(formatText);
                    formatText = sb.ToString();
                }

                PrinterWriter printerWriter = null;
                // An unknown type leaves printerWriter null, and the check inside the try block
                // turns that into an error. This also stops the scale-brand branch for that
                // printer, even though that branch never uses the writer.
                switch (printer.type)
                {
                    case "usb打印机":
                        var usbDevicePath = GlobalSetting.Get().DeviceSetting.UsbPrinterName;
                        printerWriter = new UsbPrinterWriter(usbDevicePath);
                        break;
                    case "并口打印机":
                        var lptDevicePath = GlobalSetting.Get().DeviceSetting.PrinterDevicePort;
                        printerWriter = new LtpPrinterWriter(lptDevicePath);
                        break;
                    case "网络打印机":
                        var ip = GlobalSetting.Get().DeviceSetting.NetPrinterIp;
                        var port = GlobalSetting.Get().DeviceSetting.NetPrinterPort;
                        printerWriter = new NetPrinterWriter(ip, port);
                        break;
                    case "串口打印机":
                        var comDevicePath = GlobalSetting.Get().DeviceSetting.PrinterDevicePort;
                        printerWriter = new SerPrinterWriter(9600, comDevicePath);
                        break;
                }


                try
                {
                    if (printerWriter == null)
                    {
                        throw new Exception("不支持的打印机类型：" + printer.type);
                    }

                    var printData = new PrintData();
                    printData.print(formatText,true); //要求打印缺省行，兼容各种格式
                    // A count of zero or below adds nothing; a count of 3 adds three feed lines
                    // after the text.
                    var extraFeedLineCount = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
                    if (extraFeedLineCount > 0)
                    {
                        printData.feedLine(extraFeedLineCount);
                    }
                    if (GlobalSetting.Get().DeviceSetting.CutPaper)
                    {
                        printData.paperCut();
                    }
                    // With this scale brand the raw text goes to its own library, so the extra
                    // feed and cut built above are not sent, and Succeed is set once that library
                    // returns without an error.
                    if (GlobalSetting.Get().DeviceSetting.ScaleBrand.Equals("托利多"))
                    {
                        TldPrintDll.Print(formatText, printer.spe);
                        taskResult.Succeed = true;
                    }
                    else
                    {
                        // Conversion takes the printer as input, so the same rows can produce
                        // different bytes for each printer.
                        var bytes = PrintDataConverter.Get().Convert(printData.getPrintData(), printer);
                        taskResult.Succeed = printerWriter.Write(bytes);
                    }
                }
                catch (Exception e)
                {
                    PrintErr(e.Message);
                    LogHelper.Warn("打印失败：" + e.Message);
                    taskResult.Succeed = false;
                }
            });
            return taskResult;
        }
    }
}
