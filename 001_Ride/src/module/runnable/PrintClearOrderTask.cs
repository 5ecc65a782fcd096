/*
 * Prints a clear-order ticket for a list of orders. ClearOrderFormat lays the orders out for the
 * inner printer, and the print data goes to a PrintTicketByPrintDataTask that runs synchronously;
 * that task's result data becomes this task's result.
 */
using Ride.hardware.printer;
using Ride.module.order.model;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using System.Collections.Generic;

namespace Ride.module.runnable
{
    public class PrintClearOrderTask : BaseTask<PrintTaskResult>
    {
        private List<OrderPro> mList = new List<OrderPro>();

        public PrintClearOrderTask(List<OrderPro> list)
        {
            mList = list;
        }

        protected override PrintTaskResult Go()
        {
            // A null or empty list returns null, and nothing is formatted or printed.
            if (mList == null || mList.Count <= 0) return null;
            var list = TicketHangingOrderFormat.ClearOrderFormat(mList, hardware.printer.model.Printer.getInnerPrinter());
            return new PrintTicketByPrintDataTask(list).Exec().Data;
        }
    }
}
