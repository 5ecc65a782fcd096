/*
 * Prints a member-card top-up refund ticket on each configured printer. For each printer from
 * GetPrinterList, Go formats mMap with TicketFormatV2 for that printer, converts the result to
 * bytes, and picks a writer from the printer's type and the device settings in GlobalSetting.
 * Errors are caught per printer, so one failing printer does not stop the rest. Each failure is
 * shown as a toast through the UI thread and logged.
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
 * 打印会员卡充值退款小票任务，兼容多打印机
 */
    public class PrintMemberRefundTask : PrintTask
    {
        /// <summary>
        /// Ticket fields handed to the formatter; they are read once for each printer in the loop.
        /// </summary>
        public ParamsMap mMap;

        public PrintMemberRefundTask(ParamsMap map)
        {
            this.mMap = map;
        }

        protected override PrintTaskResult Go()
        {
            List<Printer> printerList = GetPrinterList();
            // Succeed starts true, so an empty printer list returns success. Each printer then
            // overwrites it, so the result is the outcome of the last printer in the list.
            var taskResult = new PrintTaskResult {Succeed = true};
            printerList.ForEach(printer =>
            {
                var printFormattedData = TicketFormatV2.Format(mMap, printer);
                var bytes = PrintDataConverter.Get().Convert(printFormattedData, printer);

                PrinterWriter printerWriter = null;
                // A type outside these four cases leaves printerWriter null, and the try block
                // below turns that into an error for this printer only. The parallel and serial
                // cases both read PrinterDevicePort.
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

        /// <summary>
        /// Wraps the warning toast in RunOnUIThread, so it is raised through the UI thread rather
        /// than from inside the printer loop.
        /// </summary>
        void PrintErr(string msg)
        {
            RunOnUIThread(() => { Toast.Waring(msg); });
        }
    }
}
