/*
 * Prints a staff payment ticket from a string map. The map is formatted for the inner printer and
 * sent through a PrintTicketByPrintDataTask that runs synchronously.
 */
using Ride.hardware.printer;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.util;

namespace Ride.module.runnable
{
    public class PrintStaffPayMoneryTask : BaseTask<PrintTaskResult>
    {
        public Map<string, string> map = new Map<string, string>();
        public PrintStaffPayMoneryTask(Map<string,string> map)
        {
            this.map = map;
        }
        protected override PrintTaskResult Go()
        {
            // A null map returns null. An empty map is still formatted and printed.
            if (map == null) return null;
            var list = TicketStaffPayMoneryFormat.Format(map,
                hardware.printer.model.Printer.getInnerPrinter());
            return new PrintTicketByPrintDataTask(list).Exec().Data;
        }
    }
}
