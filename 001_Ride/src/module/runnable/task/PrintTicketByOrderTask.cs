/*
 * Prints the receipt for one order on each printer from GetPrinterList. The order is formatted
 * once as text, which is logged and used by the scale-brand print paths. It is formatted again for
 * each printer as line data that PrintDataConverter turns into bytes for that printer. A writer is
 * chosen by printer type from the global device settings, and the ticket is printed
 * FinishOrderPrintCount times. An error on one printer is shown as a toast and logged, and the
 * loop goes on to the next printer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ride.hardware.printer;
using Ride.hardware.printer.model;
using Ride.hardware.printer.util;
using Ride.hardware.printer.writer;
using Ride.module.order.model;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.util;
using Ride.view;

namespace Ride.module.runnable.task
{
    public class PrintTicketByOrderTask : PrintTask
    {
        public Order mOrder;

        public PrintTicketByOrderTask(Order mOrder)
        {
            this.mOrder = mOrder;
        }

        protected override PrintTaskResult Go()
        {
            var printerlist = GetPrinterList();
            // Succeed starts true. Each default-path write overwrites it with that write's outcome
            // and an exception sets it false, so the value reflects the latest printer handled.
            var result = new PrintTaskResult()
            {
                Succeed = true
            };

            var ticketCharStr = TicketFormat.Format(mOrder);
            LogHelper.Ticket(ticketCharStr);

            foreach (var printer in printerlist)
            {
                List<string[]> ticketLineByteArrayList;

                ticketLineByteArrayList = TicketFormatV2.Format(mOrder, printer);

                var ticketByteArray = PrintDataConverter.Get().Convert(ticketLineByteArrayList, printer);

                PrinterWriter writer = null;

                // An unrecognised type leaves writer null, which becomes an exception inside the
                // try below so it is reported like any other print failure.
                switch (printer.type)
                {
                    case "usb打印机":
                        var usbPrinterName = GlobalSetting.Get().DeviceSetting.UsbPrinterName;
                        writer = new UsbPrinterWriter(usbPrinterName);
                        break;
                    case "并口打印机":
                        var ltpPrinterPort = GlobalSetting.Get().DeviceSetting.PrinterDevicePort;
                        writer = new LtpPrinterWriter(ltpPrinterPort);
                        break;
                    case "网络打印机":
                        var netPrinterIp = GlobalSetting.Get().DeviceSetting.NetPrinterIp;
                        var netPrinterPort = GlobalSetting.Get().DeviceSetting.NetPrinterPort;
                        writer = new NetPrinterWriter(netPrinterIp, netPrinterPort);
                        break;
                    case "串口打印机":
                        // The serial writer uses a fixed 9600 baud and shares PrinterDevicePort
                        // with the parallel writer.
                        int serPrinterBaud = 9600;
                        var serPrinterPort = GlobalSetting.Get().DeviceSetting.PrinterDevicePort;
                        writer = new SerPrinterWriter(serPrinterBaud, serPrinterPort);
                        break;
                }

                try
                {
                    // The writer check runs before the scale-brand switch, so an unsupported
                    // printer type fails even when the scale-brand path would not use the writer.
                    if (writer == null)
                    {
                        throw new Exception("不支持的打印机类型：" + printer.type);
                    }

                    var ScaleBrand = GlobalSetting.Get().DeviceSetting.ScaleBrand;
                    int printCount = GlobalSetting.Get().DeviceSetting.FinishOrderPrintCount;
                    // A configured count of zero or less still prints one copy.
                    if (printCount < 1) printCount = 1;
                    for (int i = printCount; i > 0; i--)
                    {
                        switch (ScaleBrand)
                        {
                            case "托利多":
                                TldPrintDll.Print(ticketCharStr, printer.spe);
                                break;
                            case "中科英泰":
                                ZkytPrintDll.ZkytPrint(ticketCharStr);
                                break;
                            default:
                                result.Succeed = writer.Write(ticketByteArray);
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    PrintErr(e.Message);
                    LogHelper.Warn("打印失败：" + e.Message);
                    result.Succeed = false;
                }
            }
            return result;
        }

        private void PrintErr(string msg)
        {
            RunOnUIThread(() =>
            {
                Toast.Waring(msg, 2);
            });
        }
    }
}
