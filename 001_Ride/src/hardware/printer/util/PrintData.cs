/*
 * Builds an ordered list of print commands that PrintDataConverter later reads through
 * getPrintData and turns into printer bytes. Each command is a string array: element 0 is one of
 * the TAG_ constants and the remaining elements are its arguments. Booleans are stored as
 * bool.ToString(), so they read "True" or "False", and the converter tests them against "True".
 * curFontSize remembers the last size queued, so print(fontSize, str) can restore it afterwards.
 * Center works out left padding from the paper width and the byte length of the text.
 */
using System.Collections.Generic;

namespace Ride.hardware.printer.util;

public class PrintData {
    public const string TAG_NORMAL = "TAG_NORMAL";
    public const string TAG_TITLE = "TAG_TITLE";
    public const string TAG_LINE = "TAG_LINE";
    public const string TAG_STAR = "TAG_STAR";
    public const string TAG_2STR = "TAG_2STR";
    public const string TAG_3STR = "TAG_3STR";
    public const string TAG_4STR = "TAG_4STR";
    public const string TAG_5STR = "TAG_5STR";
    public const string TAG_QRCODE = "TAG_QRCODE";
    public const string TAG_IMG = "TAG_IMG";
    public const string TAG_BARCODE = "TAG_BARCODE";
    public const string TAG_SETSIZE = "TAG_SETSIZE";
    public const string TAG_PALY_BUZZ = "TAG_PALY_BUZZ";
    public const string TAG_PAPERCUT = "TAG_PAPERCUT";
    public const string TAG_FEED_LINE = "TAG_FEED_LINE";
    public const string TAG_FEED_PAPERCUT = "TAG_FEED_PAPERCUT";
    public const string TAG_PRINT_ADN_FEED_LINE = "TAG_PRINT_ADN_FEED_LINE";

    /// <summary>
    /// STAR and LINE are single shared arrays, so the same instance is added each time and must not
    /// be changed after it is queued.
    /// </summary>
    private string[] STAR = new string[] { TAG_STAR };
    private string[] LINE = new string[] { TAG_LINE };
    private readonly List<string[]> printData = new List<string[]>();
    /// <summary>
    /// Starts at FONT_SIZE_MAX and changes only through setFontSize, including the calls made
    /// inside print(fontSize, str).
    /// </summary>
    public string curFontSize = FONT_SIZE_MAX;
    /// <summary>
    /// Byte width of a line, used only by Center; it starts at 32 and keeps the last recognised
    /// paper width between calls.
    /// </summary>
    private int _lineByteSize = DefaultLineByteSize;

    private const int DefaultLineByteSize = 32;
    public static string FONT_SIZE_MAX = "大号";
    public static string FONT_SIZE_MID = "中号";
    public static string FONT_SIZE_MIN = "小号";
    public static readonly int LineByteSize76 = 42;
    private const int LineByteSize80 = 48;

    public void printAstLine()
    {
        printData.Add(STAR);
    }

    public void printTitle(string title)
    {
        printData.Add(new string[] { TAG_TITLE, title });
    }

    public void printTitle(string title, string fontSize)
    {
        printData.Add(new string[] { TAG_TITLE, title, fontSize });
    }

    /// <summary>
    /// printLineFeed is stored as "True" or "False"; the converter adds a line feed only for
    /// "True".
    /// </summary>
    public void print(string str, bool printLineFeed = true)
    {
        printData.Add(new string[] { TAG_NORMAL, str, printLineFeed.ToString() });
    }

    /// <summary>
    /// Each blank line is a normal entry holding one space, so a count of zero or less queues
    /// nothing.
    /// </summary>
    public void feedLine(int count = 1)
    {
        for (int i = 0; i < count; i++)
        {
            print(" ");
        }
    }

    public void print2Str(string str1, string str2)
    {
        printData.Add(new string[] { TAG_2STR, str1, str2 });
    }

    public void print4Str(string str1, string str2, string str3, string str4)
    {
        printData.Add(new string[] { TAG_4STR, str1, str2, str3, str4 });
    }

    public void print3Str(string str1, string str2, string str3)
    {
        printData.Add(new string[] { TAG_3STR, str1, str2, str3 });
    }

    public void print5Str(string str1, string str2, string str3, string str4, string str5)
    {
        printData.Add(new string[] { TAG_5STR, str1, str2, str3, str4, str5 });
    }

    public void printQrCode(string url, string bottomText = "")
    {
        printData.Add(new string[] { TAG_QRCODE, url, bottomText });
    }

    public void printImg(string url)
    {
        printData.Add(new string[] { TAG_IMG, url });
    }

    public void printBarcode(string barcode, bool showHri = true)
    {
        printData.Add(new string[] { TAG_BARCODE, barcode, showHri.ToString() });
    }

    /// <summary>
    /// Updates curFontSize and also queues a TAG_SETSIZE entry, so the size change happens at this
    /// point in the print stream.
    /// </summary>
    public void setFontSize(string fontSize)
    {
        curFontSize = fontSize;
        printData.Add(new string[] { TAG_SETSIZE, curFontSize });
    }

    public void printLine()
    {
        printData.Add(LINE);
    }

    public void playBuzz(int printId)
    {
        printData.Add(new string[] { TAG_PALY_BUZZ, printId.ToString() });
    }

    public void paperCut()
    {
        printData.Add(new string[] { TAG_PAPERCUT });
    }

    public void printStar()
    {
        printData.Add(STAR);
    }

    /// <summary>
    /// Returns the live list, not a copy, so a caller that changes it changes this object's
    /// commands.
    /// </summary>
    public List<string[]> getPrintData()
    {
        return printData;
    }

    /// <summary>
    /// Saves the current size, switches, prints, then switches back; with curFontSize at
    /// FONT_SIZE_MAX, print(FONT_SIZE_MIN, "x") queues SETSIZE min, NORMAL "x", SETSIZE max.
    /// </summary>
    public void print(string fontSize, string str, bool printLineFeed = true)
    {
        var fontSize1 = curFontSize;
        setFontSize(fontSize);
        print(str, printLineFeed);
        setFontSize(fontSize1);
    }

    public PrintData()
    {

    }

    public void AddRange(List<string[]> pd)
    {
        printData.AddRange(pd);
    }

    /// <summary>
    /// The text width in bytes is doubled when fontSize equals the FONT_SIZE_MAX literal. Example
    /// on 58mm (32 bytes) with "Total" (5 bytes, t=1): (16 - 5/2)/1 = 14 spaces. With the large
    /// font: length 10, (16 - 5)/2 = 5 spaces. Integer division rounds down at each step, and a
    /// negative count adds no padding.
    /// </summary>
    public void Center(string input, string paperSize, string fontSize = "小号")
    {
        var t = fontSize.Equals("大号") ? 2 : 1;
        var length = System.Text.Encoding.Default.GetByteCount(input) * t;
        var retround = "";
        // An unrecognised paper size keeps whatever width the previous call set.
        _lineByteSize = paperSize switch
        {
            "58mm" => DefaultLineByteSize,
            "76mm" => LineByteSize76,
            "80mm" => LineByteSize80,
            _ => _lineByteSize,
        };
        var leftPendingCnt = (_lineByteSize / 2 - length / 2) / t;
        for (var j = 0; j < leftPendingCnt; j++)
        {
            retround += " ";
        }
        printData.Add(new string[] { TAG_NORMAL, retround + input, true.ToString() });
    }


}
