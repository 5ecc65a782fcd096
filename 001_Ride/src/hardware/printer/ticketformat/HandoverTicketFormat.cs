/*
 * Turns an order into printer commands for a handover ticket. The text comes from
 * TicketFormat.Format using printer.spe, with a newline added. A barcode of the order's
 * shoppe_code follows when it is not empty, then extra feed lines from the device settings when
 * that count is above zero. The command list collected in PrintData is returned.
 */
using System.Collections.Generic;
using Ride.util;
using Ride.module.order.model;
using Ride.module.setting;
using Ride.hardware.printer.model;
using Ride.hardware.printer.util;


namespace Ride.hardware.printer.ticketformat
{
    public static class HandoverTicketFormat
    {
        public static List<string[]> Format(Order order, Printer printer)
        {
            string handover_sound = TicketFormat.Format(order, printer.spe, null);
            PrintData printData = new PrintData();
            handover_sound += System.Environment.NewLine;
            printData.print(handover_sound, true);
            string shoppe_code = order.shoppe_code;
            if (shoppe_code.NotEmpty())
            {
                printData.printBarcode(shoppe_code, true);
            }
            int extraFeedLineCount = GlobalSetting.Get().DeviceSetting.ExtraFeedLineCount;
            // A count of zero or below adds no feed lines.
            if (extraFeedLineCount > 0)
            {
                printData.feedLine(extraFeedLineCount);
            }
            return printData.getPrintData();
        }
    }
}
