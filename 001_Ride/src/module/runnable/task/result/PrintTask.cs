/*
 * Base class for printing tasks that return a PrintTaskResult. GetPrinterList returns a list
 * holding one entry, the inner printer.
 */
using System.Collections.Generic;
using Ride.module.database.dbhelper;
using Ride.hardware.printer;
using Ride.hardware.printer.model;
using Ride.util;
using Ride.view;

namespace Ride.module.runnable.task.result
{
    public abstract class PrintTask : BaseTask<PrintTaskResult>
    {
        public bool Save2Local = true;

        public PrinterDao Dao()
        {
            return DaoManager.Get().PrinterDao();
        }

        protected List<Printer> GetPrinterList()
        {
            var list = new List<Printer> {Printer.getInnerPrinter()};
            if (list.Count is not 0) return list;
            LogHelper.Warn("打印机查询结果为空，使用默认打印机");
            list.Add(Printer.getInnerPrinter());
            return list;
        }


        /// <summary>
        /// RunOnUIThread uses Dispatcher.Invoke, so the caller waits until the toast call has run
        /// on the UI thread.
        /// </summary>
        protected void PrintErr(string msg)
        {
            RunOnUIThread(() => { Toast.Waring(msg, 2); });
        }
    }
}
