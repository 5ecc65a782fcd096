/*
 * Queues every kind of receipt print job as a task for TaskManager. Most methods pick a task key
 * from DeviceSetting.PrintType and push a ticket task with Add2Stack, always passing 50. A
 * positive PrintType selects a named key; otherwise the key is "lpt". The online-order, map-based
 * and bonus methods instead Enqueue a task whose done action shows a warning toast when the task
 * fails. PrintHandoverTicket converts its rows to printer bytes before queuing, and PrintZkyt
 * prints directly through ZkytPrintDll without any task. PrintManager is a lazily created
 * singleton reached through Get().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.@global;
using Ride.module.database.dbhelper;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.order.model.hanguporder;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.util;
using Ride.view;
using Ride.module.shop;
using MessageBox = System.Windows.MessageBox;
using Ride.hardware.printer.model;
using System.IO.Ports;
using System.Net.Sockets;
using RestSharp.Extensions;
using Ride.module.product.model;
using Ride.hardware.printer.util;

namespace Ride.hardware.printer
{
    public class PrintManager
    {
        /// <summary>
        /// 打印机也是缓冲池
        /// 打印机分usb，串口，网口，本地tcp(数据由本机处理)
        /// 按打印任务打印
        /// 打印任务中如果指定了打印机的话则用指定打印机打印，
        /// 如果未指定打印机的话则使用默认打印机打印
        /// </summary>

        private static PrintManager sInstance;
        private LPTControls lc;

        private PrintManager() { }

        /// <summary>
        /// Creates the single instance on the first call; later calls return that same object.
        /// </summary>
        public static PrintManager Get()
        {
            return sInstance ?? (sInstance = new PrintManager());
        }

        /// <summary>
        /// Holds no DAO of its own, so each call fetches the printer DAO through DaoManager.Get().
        /// </summary>
        public PrinterDao Dao()
        {
            return DaoManager.Get().PrinterDao();
        }
        /// <summary>
        /// 打印商城数据
        /// </summary>
        /// <param name="order"></param>
        public static void PrintMallDataTicket(ThirdOrDelivery order)
        {
            // A positive PrintType selects the "Printlpt" task key, and zero or a negative value
            // falls back to "lpt". The sibling methods repeat this rule and differ only in the key
            // used for the positive case.
            var printer = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "Printlpt" : "lpt";
            TaskManager.Get().Add2Stack(new PrintMallDataTask(order), printer, 50);
        }
        
        /// <summary>
        /// Online-order overload: it uses the same key choice as the ThirdOrDelivery version but
        /// wraps the order in PrintMallDataTaskOnline.
        /// </summary>
        public static void PrintMallDataTicket(OnlineOrder order)
        {
            var printer = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "Printlpt" : "lpt";
            TaskManager.Get().Add2Stack(new PrintMallDataTaskOnline(order), printer, 50);
        }

        /// <summary>
        /// 打印挂单小票
        /// </summary>
        /// <param name="order"></param>
        public static void PrintHangingDataTicket(HangupOrder order, string type = "挂单")
        {
            // type is handed to PrintHangingOrderTask together with the order and defaults to
            // "挂单".
            string printer = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "Printlpt" : "lpt";
            TaskManager.Get().Add2Stack(new PrintHangingOrderTask(order, type), printer, 50);
        }


        /// <summary>
        /// 清空订单
        /// </summary>
        /// <param name="list"></param>
        public static void PrintClearOrderDataTicket(List<OrderPro> list)
        {
            // A null or empty cart queues nothing, so no empty clear-cart ticket is printed.
            if (list == null || list.Count <= 0)
                return;
            string printer = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "Printlpt" : "lpt";
            TaskManager.Get().Add2Stack(new PrintClearOrderTask(list), printer, 50);
        }

        /// <summary>
        /// 收银员交款详情
        /// </summary>
        /// <param name="map"></param>
        public void PrintOrderPayMoneyTicket(Map<string, string> map)
        {
            // Uses the "printTicketByOrder" key for a positive PrintType, like PrintOrderTicket
            // and PrintHandoverTicket, rather than "Printlpt".
            var printer = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "printTicketByOrder" : "lpt";
            TaskManager.Get().Add2Stack(new PrintStaffPayMoneryTask(map), printer, 50);
        }

        /// <summary>
        /// 打印小票
        /// </summary>
        /// <param name="order"></param>
        public void PrintOrderTicket(Order order)
        {
            var printer = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "printTicketByOrder" : "lpt";
            TaskManager.Get().Add2Stack(new PrintTicketByOrderTask(order), printer, 50);
        }
        /// <summary>
        /// 会员退款单
        /// </summary>
        /// <param name="map"></param>
        public void PrintMemberRefundTicket(ParamsMap map)
        {
            // The member refund ticket is the only job here that uses the "printTicket" key for a
            // positive PrintType.
            string printer = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "printTicket" : "lpt";
            TaskManager.Get().Add2Stack(new PrintMemberRefundTask(map), printer, 50);
        }
        /// <summary>
        /// 格式化文本打印
        /// </summary>
        /// <param name="text"></param>
        public void PrintFormatText(string text)
        {
            string printerName = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "Printlpt" : "lpt";
            TaskManager.Get().Add2Stack(new PrintTicketByFormatTextTask(text), printerName, 50);
        }
        /// <summary>
        /// 打印组合数据
        /// </summary>
        /// <param name="pd"></param>
        /// <param name="mIsReprint"></param>
        public void PrintPrintData(List<string[]> pd, bool mIsReprint = false)
        {
            string printerName = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "Printlpt" : "lpt";
            // mIsReprint is set on the task through an object initializer, so the row data and the
            // reprint flag travel together in one task.
            TaskManager.Get().Add2Stack(new PrintTicketByPrintDataTask(pd) { mIsReprint = mIsReprint }, printerName, 50);
        }

        public void PrintLabel(PrePackPrintData printData)
        {
            var command = new LabelCommand();
            command.PrintLabel("", "", "");
        }

        /// <summary>
        /// 打印交班单
        /// </summary>
        /// <param name="pd"></param>
        public void PrintHandoverTicket(List<List<String>> pd)
        {
            // Each inner list becomes one row array, which is the row form that
            // PrintDataConverter.ConvertCustom takes.
            List<string[]> stringsList = pd.Select(strings => strings.ToArray()).ToList();
            // Feed padding: with ExtraFeedLineCount 2, two rows of {" ", " ", "True"} are appended
            // after the handover data. A count of zero or less adds none.
            int count = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    stringsList.Add(new string[] { " ", " ",true.ToString() });
                }
            }
            var printerName = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "printTicketByOrder" : "lpt";
            // The cut marker row is added after the feed rows, so it is always the last row in the
            // list.
            if (GlobalSetting.Get().DeviceSetting.CutPaper)
                stringsList.Add(new string[] { "TAG_PAPERCUT" });
            // Rows are converted to raw bytes here for Printer.getInnerPrinter(), so the queued
            // task carries only those bytes.
            var bytes = PrintDataConverter.Get().ConvertCustom(stringsList, Printer.getInnerPrinter());
            TaskManager.Get().Add2Stack(new PrintTicketByBytesTask(bytes), printerName, 50);
        }


        public void PrintOnlineOrderByNo(string no, bool isReprint = false, bool isRefund = false, string remark = "")
        {
            // Unlike the stacked jobs, this task goes onto TaskManager's queue through Enqueue and
            // is built from the order number and remark.
            PrintOnlineOrderTask task = new PrintOnlineOrderTask(no,remark);
            task.isRefundOrder = isRefund;
            task.isReprint = isReprint;
            // Only failures are reported: the done action shows the task's ErrMsg as a warning
            // toast, and a success is silent.
            task.SetDoneAction((result) =>
            {
                if (!result.IsSucceed)
                {
                    Toast.Waring(result.ErrMsg);
                }
            });
            TaskManager.Get().Enqueue(task);
        }

        public void PrintTQrderByMap(Map<string, string> map, bool isReprint = false, bool isRefund = false)
        {
            // Same flow as PrintOnlineOrderByNo, but the task is built from a key/value map
            // instead of an order number.
            PrintTOrderTask task = new PrintTOrderTask(map);
            task.isRefundOrder = isRefund;
            task.isReprint = isReprint;
            task.SetDoneAction((result) =>
            {
                if (!result.IsSucceed)
                {
                    Toast.Waring(result.ErrMsg);
                }
            });
            TaskManager.Get().Enqueue(task);
        }

        public void PrintOnlineOrder(OnlineOrder order, bool isReprint = false, bool isRefund = false)
        {
            // Builds the task from an already loaded OnlineOrder rather than from its number.
            PrintOnlineOrderTask task = new PrintOnlineOrderTask(order);
            task.isReprint = isReprint;
            task.isRefundOrder = isRefund;
            task.SetDoneAction((result) =>
            {
                if (!result.IsSucceed)
                {
                    Toast.Waring(result.ErrMsg);
                }
            });
            TaskManager.Get().Enqueue(task);
        }

        public void PrintZkyt(OnlineOrder order, bool isReprint = false, bool isRefund = false)
        {
            // Formats the order to text with TicketFormat and hands it straight to ZkytPrintDll on
            // the caller's thread, with no task or queue involved.
            var report = TicketFormat.FormatOnlineOrder(order, isReprint);
            ZkytPrintDll.ZkytPrint(report);
        }

        public void MemberBounsAddAndSubtract(Member member, string remark, string changeBouns)
        {
            // The member, remark and bonus change are set as fields on the task, and changeBouns
            // is kept as the string received.
            var task = new PrintBounsAddAndSubtractTask
            {
                _Member = member,
                _Remark = remark,
                _Bouns = changeBouns
            };
            task.SetDoneAction(result =>
            {
                if (!result.IsSucceed)
                {
                    Toast.Waring(result.ErrMsg);
                }
            });
            TaskManager.Get().Enqueue(task);
        }
    }
}
