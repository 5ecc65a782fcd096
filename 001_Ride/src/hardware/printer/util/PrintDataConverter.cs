/*
 * Turns a PrintData command list into the byte stream for one Printer. Convert and ConvertCustom
 * each take the instance lock, set the shared TextFormatUtil to the printer's spe, and build a
 * fresh PrinterPosStream. They then walk the entries, calling stream methods for each one, and
 * return the stream's getData. On any exception they log it and return null, and FormatUtil is
 * cleared in both cases. Convert chooses the action from the tag in element 0, while ConvertCustom
 * chooses mostly by the array's length. Rendered QR and barcode bitmaps stay cached across calls
 * because the converter is a single shared instance.
 */
using Ride.hardware.printer.model;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;

namespace Ride.hardware.printer.util;

public class PrintDataConverter
{
    /// <summary>
    /// Created eagerly; the constructor is private, so Get is the only way to reach it.
    /// </summary>
    private static readonly PrintDataConverter instance = new();
    /// <summary>
    /// Static and shared by every conversion. It builds up column elements until endLine, which is
    /// why both entry points lock and clear it.
    /// </summary>
    private static readonly TextFormatUtil FormatUtil = new("");

    /// <summary>
    /// Renders QR codes and barcodes to bitmaps; both call sites check it for null before use.
    /// </summary>
    private BitmapEncode mEncode;

    public static PrintDataConverter Get()
    {
        return instance;
    }

    private CacheMap<string, Bitmap> Bitmaps = new(10);

    private PrintDataConverter()
    {
        mEncode = new ZxQrEncode();
    }

    public byte[] Convert(List<string[]> printData, Printer printer)
    {
        // Serialises conversions, since FormatUtil, Bitmaps and mEncode are shared between
        // callers.
        lock (this)
        {
            try
            {
                FormatUtil.SetSpe(printer.spe);
                var printerPosStream = new PrinterPosStream(printer.spe);
                return Convert2Byte(printData, printerPosStream);
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "Convert打印数据异常");
            }
            finally
            {
                // Clearing in finally means a conversion that failed halfway leaves no partly
                // built line behind for the next call.
                FormatUtil.Clear();
            }
            // Reached only after an exception has been logged.
            return null;
        }
    }

    public byte[] ConvertCustom(List<string[]> printData, Printer printer)
    {
        lock (this)
        {
            try
            {
                FormatUtil.SetSpe(printer.spe);
                var printerPosStream = new PrinterPosStream(printer.spe);
                return ConvertCustom2Byte(printData, printerPosStream);
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "Convert打印数据异常");
            }
            finally
            {
                FormatUtil.Clear();
            }
            return null;
        }
    }

    /// <summary>
    /// Returns null for a null list or for any empty entry, which drops the whole output. Tags with
    /// no case are skipped. Elements are indexed without length checks, so a short entry throws,
    /// and Convert then returns null.
    /// </summary>
    private byte[] Convert2Byte(List<string[]> printData, PrinterPosStream printer)
    {
        if (printData == null) return null;
        foreach (var eachPrintData in printData)
        {
            var length = eachPrintData.Length;
            if (!(length > 0)) return null;
            switch (eachPrintData[0])
            {
                case PrintData.TAG_NORMAL:
                    printer.print(eachPrintData[1]);
                    if (eachPrintData[2].Equals("True")) printer.printLineFeed(1);
                    break;
                case PrintData.TAG_FEED_LINE:
                    printer.printLineFeed(DecimalUtils.ParseInt(eachPrintData[1]));
                    break;
                case PrintData.TAG_TITLE:
                    // Three elements come from printTitle(title, fontSize); two elements fall back
                    // to the large size.
                    if (length > 2)
                    {
                        var fontSizeStr = eachPrintData[2];
                        printTitle(printer, eachPrintData[1], fontSizeStr);
                    }
                    else
                    {
                        printTitle(printer, eachPrintData[1], PrintData.FONT_SIZE_MAX);
                    }
                    break;
                case PrintData.TAG_2STR:
                    // Uses the stream's current size, so an earlier TAG_SETSIZE decides how this
                    // row is laid out.
                    print2Element(printer, eachPrintData[1], eachPrintData[2], printer.getFontSize());
                    break;
                case PrintData.TAG_3STR:
                    print3Element(printer, eachPrintData[1], eachPrintData[2], eachPrintData[3]);
                    break;
                case PrintData.TAG_4STR:
                    print4Element(printer, eachPrintData[1], eachPrintData[2], eachPrintData[3], eachPrintData[4]);
                    break;
                case PrintData.TAG_5STR:
                    print5Str(printer, eachPrintData[1], eachPrintData[2], eachPrintData[3], eachPrintData[4], eachPrintData[5]);
                    break;
                case PrintData.TAG_SETSIZE:
                    var mFontSize = eachPrintData[1];
                    // Every value other than FONT_SIZE_MAX, including FONT_SIZE_MID, maps to 1.
                    var mFontSizeInt = mFontSize.Equals(PrintData.FONT_SIZE_MAX) ? 2 : 1;
                    printer.setFontSize(mFontSizeInt);
                    break;
                case PrintData.TAG_STAR:
                    printer.printAstLine();
                    break;
                case PrintData.TAG_LINE:
                    // Draws the rule at size 0 and then restores the previous size, so a separator
                    // does not take on a large font.
                    var fontSize = printer.getFontSize();
                    printer.setFontSize(0);
                    printer.printLine();
                    printer.setFontSize(fontSize);
                    printer.printLineFeed(1);
                    break;
                case PrintData.TAG_QRCODE:
                    printer.setAlignCenter();
                    String qrUrl = eachPrintData[1];
                    // QR codes and barcodes share one 10-entry cache keyed by kind prefix plus text.
                    Bitmap qrBitmap = Bitmaps.Get("qr:" + qrUrl);
                    if (qrBitmap == null && mEncode != null)
                    {
                        qrBitmap = mEncode.url2Bitmap(qrUrl);
                        if (qrBitmap != null) Bitmaps.Put("qr:" + qrUrl, qrBitmap, KeyAlreadyExistAction.REPLACE);
                    }
                    // With no bitmap, the bottom text is skipped as well and alignment stays
                    // centred.
                    if (qrBitmap == null) break;
                    printer.printBitmap(qrBitmap);
                    if (!TextUtils.isEmpty(eachPrintData[2]))
                    {
                        printer.print(eachPrintData[2]);
                        printer.printLineFeed(1);
                    }
                    break;
                case PrintData.TAG_IMG:
                    // A failed download or image decode is swallowed: alignment goes back to left
                    // and only this entry is lost.
                    try
                    {
                        printer.setAlignCenter();
                        var imgUrl = eachPrintData[1];
                        {
                            using (var client = new WebClient())
                            {
                                var bytes = client.DownloadData(imgUrl);
                                using (var ms = new MemoryStream(bytes))
                                {
                                    var img = new Bitmap(ms);
                                    if (img == null) break;
                                    // Images are scaled to 380 for 58mm paper and to 500 for any
                                    // other paper.
                                    img = printer.scalingBitmap(img, printer.getSpe().Equals("58mm") ? 380 : 500);
                                    img = printer.ConvertToMonochrome(img);
                                    printer.printBitmap(img);
                                    printer.setAlignLeft();
                                }
                            }
                        }
                    }
                    catch (Exception) { printer.setAlignLeft(); }
                    break;
                case PrintData.TAG_BARCODE:
                    printer.setAlignLeft();
                    String barcode = eachPrintData[1];
                    bool showHRI = false;
                    if (eachPrintData.Length > 2) showHRI = eachPrintData[2].Equals("True");
                    // The key is the barcode text with no showHRI part, so a cached bitmap is reused
                    // whatever showHRI the later entry carries.
                    Bitmap barcodeBitmap = Bitmaps.Get("bar:" + barcode);
                    if (barcodeBitmap == null && mEncode != null)
                    {
                        barcodeBitmap = mEncode.barcode2Bitmap(barcode, showHRI);
                        if (barcodeBitmap != null) Bitmaps.Put("bar:" + barcode, barcodeBitmap, KeyAlreadyExistAction.REPLACE);
                    }
                    if (barcodeBitmap == null) break;
                    printer.printBitmap(barcodeBitmap);
                    printer.printLineFeed(1);
                    break;
                case PrintData.TAG_PALY_BUZZ:
                    var printId = eachPrintData[1];
                    // The buzzer sounds only when the id element is empty.
                    if (TextUtils.isEmpty(printId))
                    {
                        printer.playBuzzer();
                    }
                    break;
                case PrintData.TAG_PAPERCUT:
                    printer.feedPaperCut();
                    break;
                case PrintData.TAG_FEED_PAPERCUT:
                    printer.feedPaperCutPartial();
                    break;
                case PrintData.TAG_PRINT_ADN_FEED_LINE:
                    printer.printAndFeedLines(1);
                    break;
            }
        }
        return printer.getData();
    }

    /// <summary>
    /// The last element chooses the size: "MAX" gives 2 and anything else gives 1. The array length
    /// then chooses the layout. For example, {"Total","12.00","MAX"} has length 3 and becomes
    /// print2Element("Total","12.00",2). Lengths above 5 are ignored.
    /// </summary>
    private byte[] ConvertCustom2Byte(List<string[]> printData, PrinterPosStream printer)
    {
        if (printData == null) return null;
        foreach (var eachPrintData in printData)
        {
            var length = eachPrintData.Length;
            if (!(length > 0))
            {
                return null;
            }
            var tag = eachPrintData[0];
            // For a single-element entry the tag itself is the last element, so it is read as the
            // size marker and gives 1.
            string fontSizeStr = eachPrintData[length - 1].Equals("MAX") ? "大号" : "小号";
            int fontSize = (fontSizeStr.Equals("大号") ? 2 : 1);
            switch (length)
            {
                case 1:
                    switch (tag)
                    {
                        case PrintData.TAG_STAR: printer.printAstLine(); break;
                        case PrintData.TAG_PAPERCUT: printer.feedPaperCut(); break;
                        // Any other single-element entry, such as TAG_LINE, prints a rule and a
                        // line feed.
                        default: printer.printLine(); printer.printLineFeed(1); break;
                    }
                    break;
                // With two elements the tag slot holds the title text and element 1 only marks the
                // size.
                case 2: printTitle(printer, tag, fontSizeStr); break;
                case 3: print2Element(printer, tag, eachPrintData[1], fontSize); break;
                case 4:
                    if (tag.Equals("CENTER"))
                    {
                        printer.insertStrInMark(eachPrintData[1], eachPrintData[2], fontSize);
                    }
                    else if (tag.Equals("BAR_CODE"))
                    {
                        printer.setAlignLeft();
                        String barcode = eachPrintData[1];
                        bool showHRI = false;
                        // Element 2 holds the HRI flag and element 3 is the size marker.
                        if (eachPrintData.Length > 2) showHRI = eachPrintData[2].Equals("True");
                        Bitmap barcodeBitmap = Bitmaps.Get("bar:" + barcode);
                        if (barcodeBitmap == null && mEncode != null)
                        {
                            barcodeBitmap = mEncode.barcode2Bitmap(barcode, showHRI);
                            if (barcodeBitmap != null) Bitmaps.Put("bar:" + barcode, barcodeBitmap, KeyAlreadyExistAction.REPLACE);
                        }
                        // The break leaves the length switch, so no line feed is printed.
                        if (barcodeBitmap == null) break;
                        printer.printBitmap(barcodeBitmap);
                        printer.printLineFeed(1);
                    }
                    break;
                // Element 4 is only the size marker; print4Element forces the small font in any
                // case.
                case 5: print4Element(printer, eachPrintData[0], eachPrintData[1], eachPrintData[2], eachPrintData[3]); break;
            }
        }
        return printer.getData();
    }

    /// <summary>
    /// Sets the stream size before printInOneLine, so the layout and the printed glyphs use the
    /// same size; a null right side prints as empty.
    /// </summary>
    private void print2Element(PrinterPosStream printer, string left, string right, int fontSize)
    {
        printer.setFontSize(fontSize);
        printer.printInOneLine(left, right ?? "", fontSize);
        printer.printLineFeed(1);
    }

    /// <summary>
    /// Column weights 3.5:1:1 give the first column most of the width; no line width is set here.
    /// </summary>
    private void print3Element(PrinterPosStream printer, string str1, string str2, string str3)
    {
        FormatUtil.addLineElement(str1, 3.5f, 0);
        FormatUtil.addLineElement(str2, 1, 0);
        FormatUtil.addLineElement(str3, 1, 0);
        printer.print(FormatUtil.endLine());
    }

    /// <summary>
    /// Forces the small font and takes the four column weights from the printer, so GetFontWeight
    /// must return at least four values. The line width is 48 only for 80mm and 32 otherwise,
    /// including 76mm.
    /// </summary>
    private void print4Element(PrinterPosStream printer, string str1, string str2, string str3, string str4)
    {
        printer.setFontSize(FontSizeStr2Int("小号"));
        List<float> fontWeight = printer.GetFontWeight();
        FormatUtil.setLineByteSize(printer.getSpe().Equals("80mm") ? 48 : 32);
        FormatUtil.addLineElement(str1, fontWeight[0], 0);
        FormatUtil.addLineElement(str2, fontWeight[1], 0);
        FormatUtil.addLineElement(str3, fontWeight[2], 0);
        FormatUtil.addLineElement(str4, fontWeight[3], 0);
        printer.print(FormatUtil.endLine());
    }

    /// <summary>
    /// Weights 2.5:1:1:1:1 share the line among the five columns.
    /// </summary>
    private void print5Str(PrinterPosStream printer, string str1, string str2, string str3, string str4, string str5)
    {
        FormatUtil.addLineElement(str1, 2.5f, 0);
        FormatUtil.addLineElement(str2, 1, 0);
        FormatUtil.addLineElement(str3, 1, 0);
        FormatUtil.addLineElement(str4, 1, 0);
        FormatUtil.addLineElement(str5, 1, 0);
        printer.print(FormatUtil.endLine());
    }

    /// <summary>
    /// Afterwards the size is set to 0 rather than the earlier size, and emphasis and centring are
    /// turned off, so whatever follows a title starts at size 0 and left aligned.
    /// </summary>
    private void printTitle(PrinterPosStream printer, string title, string fontSize)
    {
        printer.setEmphasizedOn();
        printer.setAlignCenter();
        printer.setFontSize(FontSizeStr2Int(fontSize));
        printer.print(title);
        printer.printLineFeed(1);
        printer.setFontSize(0);
        printer.setEmphasizedOff();
        printer.setAlignLeft();
    }

    /// <summary>
    /// Any string other than FONT_SIZE_MAX, null excepted, gives 1.
    /// </summary>
    private int FontSizeStr2Int(string fontSizeStr)
    {
        return fontSizeStr.Equals(PrintData.FONT_SIZE_MAX) ? 2 : 1;
    }
}
