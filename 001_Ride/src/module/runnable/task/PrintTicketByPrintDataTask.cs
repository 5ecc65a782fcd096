/*
 * Prints ticket rows, given as a list of string arrays, on each configured printer. Each printer
 * gets its own copy of the rows, and when mIsReprint is set a centred banner sized to that
 * printer's width goes ahead of them. The rows are then converted to bytes for that printer and
 * written by a writer chosen from its type and the device settings. Errors are caught, toasted and
 * logged per printer.
 */
using System;
using System.Collections.Generic;
using Ride.hardware.printer;
using Ride.hardware.printer.model;
using Ride.hardware.printer.util;
using Ride.hardware.printer.writer;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.util;
using Ride.view;

namespace Ride.module.runnable.task
{
    /**
 * 打印小票
 */
    public class PrintTicketByPrintDataTask : PrintTask
    {
        public PrintTicketByPrintDataTask(List<string[]> pd)
        {
            mPrintData = pd;
        }

        private readonly List<string[]> mPrintData;
        /// <summary>
        /// Public field that the constructor does not take; set it after construction and before
        /// Exec.
        /// </summary>
        public bool mIsReprint = false;

        protected override PrintTaskResult Go()
        {
            List<Printer> printerList = GetPrinterList();

            // Starts false, so an empty printer list gives failure, and each printer overwrites it
            // with its own outcome.
            var taskResult = new PrintTaskResult {Succeed = false};
            printerList.ForEach(printer =>
            {
                // A new list, so the banner added below never changes mPrintData; the string
                // arrays themselves are still shared.
                List<string[]> printData = new List<string[]>(mPrintData);

                if (mIsReprint)
                {
                    var printDataUtil = new PrintData();
                    //重打单
                    if (GlobalSetting.Get().DeviceSetting.ReceiptPayableFontsize)
                    {
                        printDataUtil.setFontSize("大号");
                        printDataUtil.Center("重打单", printer.spe,"大号");
                        printDataUtil.setFontSize("小号");
                    }
                    else
                    {
                        printDataUtil.Center("重打单", printer.spe);
                    }
                    printDataUtil.AddRange( mPrintData);
                    // The rows now run banner first, then every original row in order.
                    printData = printDataUtil.getPrintData();
                }

                var bytes = PrintDataConverter.Get().Convert(printData, printer);

                PrinterWriter printerWriter = null;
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
                    // An unknown printer type is raised here and caught below, so only this
                    // printer is skipped.
                    if (printerWriter == null) throw new Exception("不支持的打印机类型：" + printer.type);
                    taskResult.Succeed = printerWriter.Write(bytes);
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

        void PrintErr(string msg)
        {
            RunOnUIThread(() => { Toast.Waring(msg); });
        }
    }
}
