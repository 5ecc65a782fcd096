/*
 * Sends one ready-made byte array to each configured printer with no further formatting. For each
 * printer from GetPrinterList it builds a writer from the printer type and the device settings,
 * then writes the bytes. Errors are caught so the loop goes on, and each failure is toasted
 * through the UI thread and logged.
 */
using System;
using System.Collections.Generic;
using Ride.hardware.printer;
using Ride.hardware.printer.model;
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
    public class PrintTicketByBytesTask : PrintTask
    {
        /// <summary>
        /// The same buffer goes to every printer, so the bytes must already suit all of them.
        /// </summary>
        private readonly byte[] bytes;

        public PrintTicketByBytesTask(byte[] bytes)
        {
            this.bytes = bytes;
        }

        protected override PrintTaskResult Go()
        {
            List<Printer> printerList = GetPrinterList();

            // Starts false, so an empty printer list reports failure. Each printer overwrites the
            // value: with two printers where the first fails and the second writes, Succeed ends
            // true.
            var taskResult = new PrintTaskResult {Succeed = false};
            printerList.ForEach(printer =>
            {
                PrinterWriter printerWriter = null;
                // An unknown type leaves printerWriter null, and the check inside the try block
                // turns that into a caught error for this printer.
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
                    // Write's boolean return becomes Succeed, so a writer can report failure
                    // without throwing.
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
