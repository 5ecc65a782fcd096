using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ride.hardware.printer.model;
using Ride.hardware.printer.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Receipt bytes checked against the Epson ESC/POS command set: ESC @ init, ESC a n align,
    /// ESC E n emphasis, GS ! n character size, ESC d n feed, ESC 3 n line spacing, GS V m n cut,
    /// GS f / GS H / GS h / GS w / GS k barcode. Text goes out in GBK.
    /// </summary>
    public class ReceiptPrinterTests
    {
        private static readonly Encoding Gbk = Encoding.GetEncoding("GBK");

        private static byte[] Bytes(params object[] parts)
        {
            var all = new List<byte>();
            foreach (var part in parts)
                all.AddRange(part is string text ? Gbk.GetBytes(text) : ((int[])part).Select(b => (byte)b));
            return all.ToArray();
        }

        [Fact]
        public void ReceiptFromPrintDataBecomesEscPosBytes()
        {
            // As the ticket tasks do: a PrintData list turned into bytes for the configured printer.
            var receipt = new PrintData();
            receipt.printTitle("小票");
            receipt.setFontSize(PrintData.FONT_SIZE_MIN);
            receipt.print("水 x1");
            receipt.printLine();
            receipt.paperCut();

            var bytes = PrintDataConverter.Get().Convert(receipt.getPrintData(), new Printer { spe = "80mm" });

            Assert.Equal(Bytes(
                new[] { 0x1B, 0x40 },                                   // ESC @ init
                new[] { 0x1B, 0x45, 1, 0x1B, 0x61, 1, 0x1D, 0x21, 0x11 }, // bold, centre, double width+height
                "小票", new[] { 0x0A },
                new[] { 0x1D, 0x21, 0, 0x1B, 0x45, 0, 0x1B, 0x61, 0 },  // normal size, bold off, left
                new[] { 0x1D, 0x21, 0 },                                // small font is normal size
                "水 x1", new[] { 0x0A },
                new[] { 0x1D, 0x21, 0 }, string.Concat(Enumerable.Repeat("- ", 21)), new[] { 0x1D, 0x21, 0, 0x0A },
                new[] { 0x1D, 0x56, 0x41, 0 },                          // GS V 65 0: feed and full cut
                new[] { 0x1D, 0x21, 0 }), bytes);                        // size reset at the end
        }

        [Fact]
        public void StreamCommandsAndBarcodeFollowEscPosAndEachReceiptStartsFresh()
        {
            var stream = new PrinterPosStream("58mm");
            stream.setAlignRight();
            stream.setEmphasizedOn();
            stream.setFontSize(2);
            stream.print("合计");
            stream.setEmphasizedOff();
            stream.printAndFeedLines(3);
            stream.setLineHeight(30);
            stream.setLineHeight(300); // out of range for ESC 3 n: dropped
            stream.PrintBarCode("6901234567892", 2, true);
            stream.feedPaperCutPartial();

            Assert.Equal(Bytes(
                new[] { 0x1B, 0x40, 0x1B, 0x61, 2, 0x1B, 0x45, 1, 0x1D, 0x21, 0x11 },
                "合计",
                new[] { 0x1B, 0x45, 0, 0x1B, 0x64, 3, 0x1B, 0x33, 30 },
                new[] { 0x1D, 0x66, 2, 0x1D, 0x48, 2 },                   // HRI font, HRI below
                new[] { 0x1D, 0x68, 80, 0x1D, 0x77, 2 },                  // height 80 dots, module width 2
                new[] { 0x1D, 0x6B, 73, 15 }, "{B6901234567892",          // GS k 73 n: CODE128, code set B
                new[] { 0x1D, 0x56, 0x42, 0 },                            // GS V 66 0: feed and partial cut
                new[] { 0x1D, 0x21, 0 }), stream.getData());

            stream.print("x");
            Assert.Equal(Bytes(new[] { 0x1B, 0x40 }, "x", new[] { 0x1D, 0x21, 0 }), stream.getData());
        }
    }
}
