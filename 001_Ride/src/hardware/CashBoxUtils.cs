/*
 * Queues an OpenCashBoxTask to open the cash drawer, routed through the ticket-printer exchange
 * when PrintType is positive and through the parallel-port exchange otherwise.
 */
using System;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;

namespace Ride.hardware
{
    public static class CashBoxUtils
    {
        public static void OpenCashBox()
        {

            String exchangeName = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "printTicketByOrder" : "lpt";
            TaskManager.Get().Add2Stack(new OpenCashBoxTask(null), exchangeName, 50);
        }
    }
}
