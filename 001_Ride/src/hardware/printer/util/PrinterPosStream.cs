/*
 * Builds one receipt as bytes in memory: printer commands from PrinterPosCmd and text encoded with
 * Global.TICKET_ENCODING go through a BinaryWriter into a MemoryStream. The paper spec string
 * ("80mm", "76mm", anything else) is fixed at construction and picks every width used for padding
 * and separator lines. Callers write content in print order and finish with getData. getData
 * closes the writer, so the next write starts a fresh buffer that begins with the init command
 * again. The bitmap methods turn images into one-bit column bands or packed rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using Ride.global;
using Ride.module.setting;
using Ride.util;

namespace Ride.hardware.printer.util;

public class PrinterPosStream
{
    private static readonly Encoding encoding = Global.TICKET_ENCODING;
    private BinaryWriter writer;
    private MemoryStream output;
    /// <summary>
    /// Paper spec compared by exact string; any value other than "80mm" or "76mm" falls into the
    /// narrowest widths.
    /// </summary>
    private readonly string spe;
    /// <summary>
    /// Last value given to setFontSize, read back only by getFontSize; getData sets it to 0.
    /// </summary>
    private int size = 1;
    /// <summary>
    /// One shared list: GetFontWeight clears and refills it on every call, so a list returned
    /// earlier changes under the caller.
    /// </summary>
    private readonly List<float> fontWeight = new();

    /// <summary>
    /// Always returns four weights, one set for "80mm" and another for every other spec, in the
    /// same list instance.
    /// </summary>
    public List<float> GetFontWeight()
    {
        fontWeight.Clear();
        if (spe.Equals("80mm"))
        {
            fontWeight.Add(3f);
            fontWeight.Add(2.5f);
            fontWeight.Add(1.8f);
            fontWeight.Add(2.7f);
        }
        else
        {
            fontWeight.Add(3f);
            fontWeight.Add(2.6f);
            fontWeight.Add(2.2f);
            fontWeight.Add(2.2f);
        }

        return fontWeight;
    }

    public PrinterPosStream(string spe)
    {
        this.spe = spe;
        // reset writes the init command, so a new stream never starts empty.
        reset();
    }

    public string getSpe()
    {
        return spe;
    }

    public void setAlignCenter()
    {
        write(PrinterPosCmd.alignCenter());
    }

    public void setAlignLeft()
    {
        write(PrinterPosCmd.alignLeft());
    }

    public void setAlignRight()
    {
        write(PrinterPosCmd.alignRight());
    }

    public void setEmphasizedOn()
    {
        write(PrinterPosCmd.emphasizedOn());
    }

    public void setEmphasizedOff()
    {
        write(PrinterPosCmd.emphasizedOff());
    }

    public void setFontSize(int size)
    {
        this.size = size;
        write(PrinterPosCmd.fontSizeSetBig(size));
    }

    /// <summary>
    /// The height is sent as one byte, so values outside 0–255 write nothing at all instead of
    /// being clamped.
    /// </summary>
    public void setLineHeight(int height)
    {
        if (height >= 0 && height <= 255)
            write(PrinterPosCmd.printLineHeight((byte)height));
    }

    public void printAstLine()
    {
        // getLineWidth counts two-character units, so "**" per unit gives 42 asterisks on 80mm, 36
        // on 76mm and 32 otherwise.
        var width = getLineWidth();
        var str = "";

        while (width > 0)
        {
            str += "**";
            width--;
        }

        print(str);
        printLineFeed();
    }

    public void insertStrInMark(string str, string mark, int fontSize)
    {
        var width = getLineWidth();
        // The str.Length term is counted twice when fontSize is 1. Example on 80mm with "ABC":
        // fontSize 1 gives 21 - 6 = 15 marks on each side, other sizes give 21 - 3 = 18. A string
        // long enough to make width zero or less gets no marks.
        width -= str.Length * (fontSize == 1 ? 2 : 1);
        var sb = "";

        while (width > 0)
        {
            sb += mark;
            width--;
        }

        setAlignCenter();
        setFontSize(fontSize);
        print(sb + str + sb);
        // Alignment goes back to left, but the font size stays at fontSize until the caller
        // changes it.
        setAlignLeft();
        printLineFeed();
    }

    public void print(string text)
    {
        if (text == null) return;
        write(text);
    }

    public void openMoneyBox(bool isStandard)
    {
        /**
         * p参数：指定连接器引脚(m=0为pin2,m=1为pin5)
         * 需要注意的是：值不可以为0x80,0x82,0xA0或0x8A
         * pin2 FF=100ms；pin5 FF=1000ms
         * t1，t2表示启动时间和关闭时间
         */
        if (isStandard)
        {
            write(new byte[] { 0x1B, 0x70, 0x00, 0xff, 0xff });
        }
        else
        {
            //非标准开钱箱指令
            write(new byte[] { 0x10, 0x14, 0x00, 0x00 });
        }
    }

    /// <summary>
    ///     打印标题居中
    /// </summary>
    /// <param name="title"></param>
    public void printTitle(string title, int textSize)
    {
        // A null title writes nothing. No line feed follows the title, so the caller ends the
        // line.
        if (title == null) return;

        var etail = new StringBuilder();
        // Width is counted in encoded bytes of the title, not characters. At 80mm, size 0 and a
        // 10-byte title: (40 - 10 + 1) / 2 = 15 leading spaces.
        var center = getLineStringWidth(textSize) - title.GetBytesLenght(encoding) + 1; //保证取整是一样的
        center = center / 2;
        // A title wider than the line makes center zero or negative, so no spaces are added.
        for (var j = 0; j < center; j++) etail.Append(" ");

        etail.Append(title);
        write(etail.ToString());
    }

    public void printLine()
    {
        // Same unit count as printAstLine, written as "- " pairs and with no line feed after them.
        var width = getLineWidth();
        var str = "";

        while (width > 0)
        {
            str += "- ";
            width--;
        }

        print(str);
    }

    private int getLineWidth()
    {
        return spe switch
        {
            "80mm" => 21, //80mm的纸张二合一小票使用
            "76mm" => 18,
            _ => 16
        };
    }

    /// <summary>
    ///     第一行打印字符向左，字符串2向右
    /// </summary>
    /// <param name="str1"></param>
    /// <param name="str2"></param>
    public void printInOneLine(string str1, string str2, int textSize = 0)
    {
        // getStringWidth counts CJK characters as two columns.
        var width = getLineStringWidth(textSize);
        // The gap is the room left on the last width-sized stretch. On 80mm at size 0 (40
        // columns), "Total" and "12.50" give 40 - 10 = 30. The loop stops at 1, so 29 spaces are
        // added and the line is 39 columns. Combined widths of 45 give 40 - 45 % 40 = 35, which
        // adds 34 spaces.
        var wordWidth = width - (getStringWidth(str1) + getStringWidth(str2)) % width;
        var sb = "";

        while (wordWidth > 1)
        {
            sb += " ";
            wordWidth--;
        }

        print(str1 + sb + str2);
    }

    /// <summary>
    /// Character columns per line. Only fontSize 2 halves the count; every other size uses the full
    /// count.
    /// </summary>
    protected int getLineStringWidth(int fontSize)
    {
        return spe switch
        {
            "80mm" => fontSize != 2 ? 40 : 20,
            "76mm" => fontSize != 2 ? 36 : 18,
            _ => fontSize != 2 ? 30 : 15
        };
    }

    private int getStringWidth(string str)
    {
        // Unlike printTitle, which measures encoded bytes, this counts columns: two for characters
        // that pass isChinese and one for every other character.
        return str.ToCharArray().Sum(c => isChinese(c) ? 2 : 1);
    }

    private int getDrawableMaxWidth()
    {
        return spe switch
        {
            "80mm" => 500,
            "76mm" => 460,
            _ => 380
        };
    }

    /// <summary>
    ///     缩放
    /// </summary>
    /// <param name="maxWidth"></param>
    /// <returns></returns>
    private Bitmap scalingBitmap(int maxWidth)
    {
        return null;
    }

    /// <summary>
    ///     旧版本
    /// </summary>
    /// <param name="maxWidth"></param>
    /// <returns></returns>
    private Bitmap scalingBitmap2(int maxWidth)
    {
        return null;
    }

    public void printBitmap(Bitmap bmp)
    {
        // This three-character prefix is written once, before any band.
        var mode = "\x1B\x33\x00";
        var bytes = new byte[mode.Length];

        // Each character of mode is below 0x100, so the cast to byte keeps its value.
        for (var i = 0; i < mode.Length; i++) bytes[i] = (byte)mode[i];

        write(bytes);
        // The same three-byte array is reused as the column buffer. It must be zeroed first
        // because bits are added with += rather than set.
        bytes[0] = 0;
        bytes[1] = 0;
        bytes[2] = 0;

        var data = new byte[] { 0x1B, 0x2A, 0x00, 0x00, 0x00 };
        data[2] = 33;
        data[3] = (byte)(bmp.Width % 256);
        // The width is split into low and high bytes, so 300 pixels gives 44 and 1.
        data[4] = (byte)(bmp.Width / 256);

        // Bands are 24 rows tall and the count is Height / 24 + 1. A height of 50 gives 3 bands,
        // and rows past the bottom are skipped, so their bits stay 0.
        for (var k = 0; k < bmp.Height / 24 + 1; k++)
        {
            write(data);
            for (var x = 0; x < bmp.Width; x++)
            {
                for (var j = 0; j < 24; j++)
                {
                    if (k * 24 + j >= bmp.Height)
                        break;

                    // Only the red channel is tested, and only a value of exactly 0 sets a dot.
                    if (bmp.GetPixel(x, k * 24 + j).R == 0)
                        bytes[j / 8] += (byte)(128 >> (j % 8));
                }

                write(bytes);
                bytes[0] = 0;
                bytes[1] = 0;
                bytes[2] = 0;
            }

            var newLineData = new byte[] { 10 };
            write(newLineData);
        }

        write("\n\n");
    }

    public void PrintImage(Bitmap bitmap, int printerWidth = 500)
    {
        // Aspect ratio is kept: a 1000×600 image at the default 500 becomes 500×300.
        var ratio = (double)printerWidth / bitmap.Width;
        var newHeight = (int)(bitmap.Height * ratio);
        var newBitmap = new Bitmap(bitmap, new Size(printerWidth, newHeight));

        var imageData = new List<byte>();

        try
        {
            // Eight-row bands, rounded up: a height of 300 gives (300 + 7) / 8 = 38 bands.
            for (var y = 0; y < (newBitmap.Height + 7) / 8; y++)
            {
                imageData.Add(0x1B); // Command
                imageData.Add(0x2A); // '*'
                imageData.Add(0x00); // Print mode
                imageData.Add(Convert.ToByte(printerWidth % 256)); // Number of dots across the page
                imageData.Add(Convert.ToByte(printerWidth / 256)); // High byte

                for (var x = 0; x < newBitmap.Width; x++)
                {
                    byte column = 0;
                    for (byte k = 0; k < 8; k++)
                    {
                        if (y * 8 + k >= newBitmap.Height)
                            continue;

                        var pixel = newBitmap.GetPixel(x, y * 8 + k).R;
                        // Pixels with red below 127 become dots. Row k = 0 lands in bit 0x80, row
                        // 7 in bit 0x01.
                        column |= (byte)((pixel < 127 ? 1 : 0) << (7 - k));
                    }
                    imageData.Add(column);

                    // Data is flushed only every eighth band; bytes left over are written once the
                    // loops finish.
                    if (y % 8 != 7) continue;

                    write(imageData.ToArray());
                    imageData.Clear();
                }

                // The line feed goes after each band's columns, so the bytes of every band end
                // with it.
                imageData.Add(0x0A); // Line feed
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }

        // Writes whatever the periodic flush left in the list.
        write(imageData.ToArray());
        newBitmap.Dispose();
        // The caller's bitmap is disposed too, so it must not be used after this call.
        bitmap.Dispose();
    }

    /// <summary>
    /// Packs each row left to right into bytes of eight pixels, most significant bit first, with 1
    /// for pixels whose brightness is below 0.5. A width of 20 gives 3 bytes per row, and the last
    /// four bits of each row stay 0. Only the pixel bytes are written, with no command in front of
    /// them.
    /// </summary>
    public void ConvertBitmapToMonochrome(Bitmap bitmap)
    {
        var monochromeData = new List<byte>();

        for (var y = 0; y < bitmap.Height; y++)
        {
            for (var x = 0; x < bitmap.Width; x += 8)
            {
                byte b = 0;

                for (var bit = 0; bit < 8; bit++)
                {
                    if (x + bit >= bitmap.Width) continue;

                    var pixel = bitmap.GetPixel(x + bit, y);

                    if (pixel.GetBrightness() < 0.5) b |= (byte)(1 << (7 - bit)); //计算一个像素的的亮度是否小于0.5
                }

                monochromeData.Add(b);
            }
        }

        write(monochromeData.ToArray());
    }

    public Bitmap scalingBitmap(Bitmap bitmap, int maxWidth)
    {
        // A null or zero-sized bitmap returns null.
        if (bitmap == null || bitmap.Width == 0 || bitmap.Height == 0) return null;

        try
        {
            // Keeps the aspect ratio and can enlarge as well as shrink: 800×400 at maxWidth 400
            // gives 400×200.
            var scaleFactor = (float)maxWidth / bitmap.Width;
            var newWidth = (int)(bitmap.Width * scaleFactor);
            var newHeight = (int)(bitmap.Height * scaleFactor);

            var scaledImage = new Bitmap(newWidth, newHeight);
            using (var g = Graphics.FromImage(scaledImage))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(bitmap, 0, 0, newWidth, newHeight);

                return scaledImage;
            }
        }
        catch (Exception)
        {
            // On any failure the input bitmap itself comes back, so the caller may get either a
            // new bitmap or its own.
            return bitmap;
        }
    }

    /// <summary>
    /// Returns a new bitmap of the same size holding only pure black or white pixels, and leaves
    /// the original untouched.
    /// </summary>
    public Bitmap ConvertToMonochrome(Bitmap originalImage)
    {
        var monochromeImage = new Bitmap(originalImage.Width, originalImage.Height);
        for (var x = 0; x < originalImage.Width; x++)
            for (var y = 0; y < originalImage.Height; y++)
            {
                var pixelColor = originalImage.GetPixel(x, y);
                var average =
                    (int)((pixelColor.R * 0.3) + (pixelColor.G * 0.59) +
                          (pixelColor.B * 0.11)); //人类眼睛对于红 0.3     绿 0.59   蓝 0.11  的敏感度不同
                // Example: RGB (200, 100, 50) gives 60 + 59 + 5.5 = 124.5, which truncates to 124
                // and turns black. Only values above 127 turn white.
                var finalPixelValue = average > 127 ? 255 : 0;

                var monochromePixel = Color.FromArgb(255, finalPixelValue, finalPixelValue, finalPixelValue);
                monochromeImage.SetPixel(x, y, monochromePixel);
            }

        return monochromeImage;
    }

    public void printLineFeed(int count = 1)
    {
        write(PrinterPosCmd.nextLine(count));
    }

    public void feedPaperCut()
    {
        write(PrinterPosCmd.feedPaperCutAll());
    }

    public void feedPaperCutPartial()
    {
        write(PrinterPosCmd.feedPaperCutPartial());
    }

    public void printAndFeedLines(int line = 1)
    {
        // The cast to byte keeps only the low 8 bits, so 256 becomes 0.
        write(PrinterPosCmd.printAndFeedLines((byte)line));
    }

    public static bool isChinese(char c)
    {
        // Only code points from 0x4E00 to 0x9FBB count. Full-width punctuation and other CJK
        // blocks return false.
        return c >= 0x4E00 && c <= 0x9FBB;
    }

    public void reset()
    {
        // Closing the BinaryWriter also closes its MemoryStream, and any bytes not yet taken by
        // getData are discarded.
        writer?.Flush();
        writer?.Close();

        output = new MemoryStream();
        writer = new BinaryWriter(output, Global.TICKET_ENCODING);
        write(PrinterPosCmd.init_printer());
    }

    public byte[] getData()
    {
        //删除最后一次打印设置的大小值，并且设置初始大小
        setFontSize(0);
        // Flushing before ToArray makes sure the font-size command just written is in the result.
        writer.Flush();
        var data = output.ToArray();
        writer.Close();
        // With writer null, the next write calls reset, which starts a new buffer with the init
        // command.
        writer = null;
        return data;
    }

    public void write(byte[] data)
    {
        // This lazy reset lets the same instance build another receipt after getData.
        if (writer == null) reset();

        writer.Write(data);
    }

    public void write(string text)
    {
        write(Global.TICKET_ENCODING.GetBytes(text));
    }


    public int getFontSize()
    {
        return size;
    }

    public void playBuzzer()
    {
    }

    public void PrintBarCode(string barCode, int width = 1, bool showHri = false)
    {
        if (showHri)
        {
            write(PrinterPosCmd.select_font_hri(2));
            write(PrinterPosCmd.select_position_hri(2));
        }

        write(PrinterPosCmd.setBarcodeHeight(80));
        write(PrinterPosCmd.setBarcodeWidth((byte)width));
        // Barcode height is always 80, and width is cast to a byte. The HRI commands are written
        // only when showHri is true.
        write(PrinterPosCmd.print_bar_code2(73, barCode));
    }
}
