/*
 * Prints a sales ticket for an online order, either one passed in or one fetched by sale number.
 * When no order is given, Go fetches its detail with a synchronous POST and checks the result
 * before using it. The remark and refund flag are then applied, and the ticket goes one of two
 * ways. One scale-brand setting gets plain text through its own print library. Every other setup
 * formats rows for the inner printer and hands them to PrintTicketByPrintDataTask.
 */
using System;
using Ride.hardware.printer;
using Ride.hardware.printer.util;
using Ride.module.order.model;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;

namespace Ride.module.runnable.task
{
    /**
 * 打印商品交易小票(指定单号或指定订单)
 */
    public class PrintOnlineOrderTask : BaseTask<PrintTaskResult>
    {
        private string no;
        private string Remark;
        private OnlineOrder order;
        
        /// <summary>
        /// Copied onto the order's IsRefundOrder in Go, so set it before Exec.
        /// </summary>
        public bool isRefundOrder { get; set; }
        

        /**
     * @param no 销售单号
     * @param remark : 备注信息
     */
        public bool isReprint { get; set; }

        public PrintOnlineOrderTask(string no, string remark = "")
        {
            this.no = no;
            Remark = remark;
        }

        /**
     * 直接打印指定的订单
     * @param order 订单
     */
        public PrintOnlineOrderTask(OnlineOrder order)
        {
            this.order = order;
            Remark = order?.remark;
        }

        protected override PrintTaskResult Go()
        {
            // The sale number is used only when no order object was given to the constructor.
            if (this.order == null)
            {
                if (string.IsNullOrEmpty(no))
                {
                    Error("单号不能为空");
                }

                Sleep(300);

                var result = HttpRequester.PostSync<OrderDetailResult>(ApiClient.HISTORY_ORDER_DETAIL,
                    Map("no", no));
                CheckResult(result);
                this.order = result.order;
            }

            // Remark and refund flag overwrite the order's values; an order passed in directly
            // keeps its own remark.
            this.order.remark = Remark;
            this.order.IsRefundOrder = isRefundOrder;

            // On this branch success is reported as soon as the library call returns, with no
            // writer result to check.
            if (GlobalSetting.Get().DeviceSetting.ScaleBrand.Equals("中科英泰"))
            {
                var text = TicketFormat.FormatOnlineOrder(this.order, isReprint);
                ZkytPrintDll.ZkytPrint(text);
                return new PrintTaskResult {Succeed = true};
            }
            else
            {
                var innerPrinter = Ride.hardware.printer.model.Printer.getInnerPrinter();
                var printFormattedData =
                    TicketFormatV2.FormatOnlineOrder(this.order, isReprint, innerPrinter);
                // The layout is built once for the inner printer's width.
                // PrintTicketByPrintDataTask then sends the same rows to every configured printer,
                // and its result is returned as-is.
                return new PrintTicketByPrintDataTask(printFormattedData).Exec().Data;
            }
        }
    }
}
