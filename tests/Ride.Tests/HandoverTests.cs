using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ride.hardware.printer.model;
using Ride.hardware.printer.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Shift handover. HandoverDialog posts the report request (report_no, real_cash) and the
    /// logout itself through HttpRequester, whose callbacks it handles on the window; below the
    /// window is only the slip: PrintManager.PrintHandoverTicket turns the report's print_data rows
    /// into printer bytes with PrintDataConverter.ConvertCustom and queues them for the built-in
    /// printer (a parallel port through kernel32, not under Mono), so the test takes the bytes.
    /// </summary>
    public class HandoverTests
    {
        private static bool Contains(byte[] data, byte[] part) =>
            Enumerable.Range(0, data.Length - part.Length + 1).Any(i => data.Skip(i).Take(part.Length).SequenceEqual(part));

        [Fact]
        public void HandoverSlipCarriesTheReportRowsInGbkAndEndsWithACut()
        {
            // print_data as the handover report sends it: [text, size] is a title, [left, right, size] a row.
            var printData = new List<List<string>>
            {
                new List<string> { "交接班报表", "MAX" },
                new List<string> { "收银员", "张三", "MIN" },
                new List<string> { "现金", "100.00", "MIN" },
                new List<string> { "TAG_PAPERCUT" }
            };

            var bytes = PrintDataConverter.Get().ConvertCustom(printData.Select(row => row.ToArray()).ToList(), Printer.getInnerPrinter());

            var gbk = Encoding.GetEncoding("GBK");
            Assert.NotNull(bytes);
            Assert.True(Contains(bytes, gbk.GetBytes("交接班报表")));
            Assert.True(Contains(bytes, gbk.GetBytes("张三")));
            Assert.True(Contains(bytes, gbk.GetBytes("100.00")));
            Assert.True(Contains(bytes, new byte[] { 0x1D, 0x56, 0x41, 0 }));
        }
    }
}
