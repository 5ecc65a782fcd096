/*
 * Formats one hung-up order for the inner printer and prints it by running a
 * PrintTicketByPrintDataTask synchronously inside this task. That task's result data is returned.
 */
using Ride.hardware.printer;
using Ride.module.order.model.hanguporder;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.util;

namespace Ride.module.runnable
{
    public class PrintHangingOrderTask : BaseTask<PrintTaskResult>
    {
        private HangupOrder mOrder;
        private string mType;

        /// <summary>
        /// The type string goes to the formatter unchanged. It defaults to the hang-order label.
        /// </summary>
        public PrintHangingOrderTask(HangupOrder order, string type = "挂单")
        {
            mOrder = order;
            mType = type;
        }

        protected override PrintTaskResult Go()
        {
            // A null order returns null without printing anything.
            if (mOrder == null) return null;
            var list = TicketHangingOrderFormat.Format(mOrder,
                hardware.printer.model.Printer.getInnerPrinter(), mType);
            return new PrintTicketByPrintDataTask(list).Exec().Data;
        }
    }
}
