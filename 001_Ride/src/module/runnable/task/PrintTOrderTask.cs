/*
 * Prints a purchase refund ticket from a field map. It checks that the map is present and
 * non-empty, formats it for the inner printer with the reprint flag, and passes the rows to
 * PrintTicketByPrintDataTask, whose result it returns.
 */
using Ride.hardware.printer;
using Ride.hardware.printer.util;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.util;

namespace Ride.module.runnable.task
{
    /**
 * 打印t采购退款小票
 */
    public class PrintTOrderTask : BaseTask<PrintTaskResult>
    {
        private Map<string, string> _map = new Map<string, string>();
        private string refund_no;

         public bool isRefundOrder { get; set; }
        /// <summary>
        /// Only passed to the formatter; the delegated print task is created with its own reprint
        /// flag left at false.
        /// </summary>
        public bool isReprint { get; set; }
        public PrintTOrderTask(Map<string, string> map)
        {
            _map = map;
        }
        protected override PrintTaskResult Go()
        {
            if (_map == null||_map.Count==0)
            {
                Error("打印数据异常");
            }
            var innerPrinter = Ride.hardware.printer.model.Printer.getInnerPrinter();
            var printFormattedData =
                TicketFormatV2.FormatTQRefundOrder(_map, isReprint, innerPrinter);
            return new PrintTicketByPrintDataTask(printFormattedData).Exec().Data;
        }
        
    }
}
