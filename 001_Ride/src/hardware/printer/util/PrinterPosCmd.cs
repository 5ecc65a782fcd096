using System.Linq;
using System.Text;

namespace Ride.hardware.printer.util;

/// <summary>
/// ESC/POS command bytes for the receipt printer.
/// </summary>
public static class PrinterPosCmd
{
    private const byte ESC = 0x1B;
    private const byte GS = 0x1D;
    private const byte LF = 0x0A;

    //ESC @ 初始化打印机
    public static byte[] init_printer()
    {
        return new byte[] { ESC, 0x40 };
    }

    //ESC a n 对齐方式 0左 1中 2右
    public static byte[] alignLeft()
    {
        return new byte[] { ESC, 0x61, 0 };
    }

    public static byte[] alignCenter()
    {
        return new byte[] { ESC, 0x61, 1 };
    }

    public static byte[] alignRight()
    {
        return new byte[] { ESC, 0x61, 2 };
    }

    //ESC E n 加粗
    public static byte[] emphasizedOn()
    {
        return new byte[] { ESC, 0x45, 1 };
    }

    public static byte[] emphasizedOff()
    {
        return new byte[] { ESC, 0x45, 0 };
    }

    /// <summary>
    /// GS ! n. Size 2 is double width and height, so a line holds half the characters; 0 and 1 are
    /// normal print.
    /// </summary>
    public static byte[] fontSizeSetBig(int size)
    {
        return new byte[] { GS, 0x21, (byte)(size == 2 ? 0x11 : 0x00) };
    }

    //ESC 3 n 行间距
    public static byte[] printLineHeight(byte height)
    {
        return new byte[] { ESC, 0x33, height };
    }

    //换行 LF
    public static byte[] nextLine(int lineNum)
    {
        return Enumerable.Repeat(LF, lineNum).ToArray();
    }

    //ESC d n 打印并走纸n行
    public static byte[] printAndFeedLines(byte lines)
    {
        return new byte[] { ESC, 0x64, lines };
    }

    //GS V 65 n 走纸并全切
    public static byte[] feedPaperCutAll()
    {
        return new byte[] { GS, 0x56, 0x41, 0 };
    }

    //GS V 66 n 走纸并半切
    public static byte[] feedPaperCutPartial()
    {
        return new byte[] { GS, 0x56, 0x42, 0 };
    }

    //GS f n HRI字符字体
    public static byte[] select_font_hri(int n)
    {
        return new byte[] { GS, 0x66, (byte)n };
    }

    //GS H n HRI字符位置 0不打印 1上 2下 3上下
    public static byte[] select_position_hri(int n)
    {
        return new byte[] { GS, 0x48, (byte)n };
    }

    //GS h n 条码高度(点)
    public static byte[] setBarcodeHeight(byte height)
    {
        return new byte[] { GS, 0x68, height };
    }

    //GS w n 条码模块宽度
    public static byte[] setBarcodeWidth(byte width)
    {
        return new byte[] { GS, 0x77, width };
    }

    /// <summary>
    /// GS k m n d1...dn, the form with a length byte (m 65..79). CODE128 (m 73) data must start
    /// with a code set, so "{B" is put in front of it.
    /// </summary>
    public static byte[] print_bar_code2(int type, string content)
    {
        if (type == 73) content = "{B" + content;
        var data = Encoding.ASCII.GetBytes(content);
        var result = new byte[4 + data.Length];
        result[0] = GS;
        result[1] = 0x6B;
        result[2] = (byte)type;
        result[3] = (byte)data.Length;
        data.CopyTo(result, 4);
        return result;
    }
}
