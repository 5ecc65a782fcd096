/*
 * Prints a third-party or delivery order on every printer from GetPrinterList. For each printer,
 * the order is formatted, converted to that printer's bytes, and written through a writer chosen
 * by the printer's type string. A failure shows a warning toast and is logged.
 */
using Ride.hardware.printer;
using Ride.hardware.printer.util;
using Ride.module.order.model;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.util;
using Ride.view;
using System;

namespace Ride.module.runnable.task
{
    public class PrintMallDataTask : PrintTask
    {
        public ThirdOrDelivery mOrder;

        public PrintMallDataTask(ThirdOrDelivery mOrder)
        {
            this.mOrder = mOrder;
        }

        protected override PrintTaskResult Go()
        {
            var printerList = GetPrinterList();
            // Starts as succeeded, so an empty printer list returns success without printing.
            var res = new PrintTaskResult {Succeed = true};

            foreach (var printer in printerList)
            {
                var sort_orders = SuspenseOrderPrintData.Format(mOrder, printer);
                byte[] bytes = PrintDataConverter.Get().Convert(sort_orders, printer);

                hardware.printer.writer.PrinterWriter writer = null;
                // The four recognised types map to the USB, parallel, network and serial writers.
                // Connection settings come from the global device settings, and the parallel and
                // serial writers share PrinterDevicePort.
                switch (printer.type)
                {
                    case "usb打印机":
                        string portname = GlobalSetting.Get().DeviceSetting.UsbPrinterName;
                        writer = new hardware.printer.writer.UsbPrinterWriter(portname);
                        break;
                    case "并口打印机":
                        string port = GlobalSetting.Get().DeviceSetting.PrinterDevicePort;
                        writer = new hardware.printer.writer.LtpPrinterWriter(port);
                        break;
                    case "网络打印机":
                        string ip = GlobalSetting.Get().DeviceSetting.NetPrinterIp;
                        int p = GlobalSetting.Get().DeviceSetting.NetPrinterPort;
                        writer = new hardware.printer.writer.NetPrinterWriter(ip, p);
                        break;
                    case "串口打印机":
                        string p2 = GlobalSetting.Get().DeviceSetting.PrinterDevicePort;
                        writer = new hardware.printer.writer.SerPrinterWriter(9600, p2);
                        break;
                }
                try
                {
                    // Any other type leaves writer null and goes through the same catch as a write
                    // error.
                    if (writer == null)
                    {
                        throw new Exception("不支持的打印机类型：" + printer.type);
                    }
                    // Each printer's outcome replaces the previous one, so the final Succeed is
                    // the last printer's.
                    res.Succeed = writer.Write(bytes);
                }
                catch (Exception e)
                {
                    PrintErr(e.Message);
                    LogHelper.Warn("打印失败：" + e.Message);
                    res.Succeed = false;
                }
            }

            return res;
        }

        /// <summary>
        /// Shows the toast through RunOnUIThread, so it is displayed from the UI thread whichever
        /// thread Go runs on.
        /// </summary>
        private void PrintErr(string msg)
        {
            RunOnUIThread(() =>
            {
                Toast.Waring(msg);
            });
        }
    }
}
