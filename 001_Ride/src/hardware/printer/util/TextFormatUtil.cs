/*
 * Lays out plain-text receipt lines in a fixed number of columns, measured as the byte length of
 * the text once encoded with Global.TICKET_ENCODING. A caller chains addLineElement calls and
 * finishes with endLine, which splits the width among the elements by weight and pads or truncates
 * each one to its share. The width comes from a paper spec ("80mm" 48, "76mm" 42, empty 32) or is
 * passed in directly. The StringBuilder and the pending element list are instance state, so one
 * instance builds one line at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ride.global;

namespace Ride.hardware.printer.util;

public class TextFormatUtil
{
    private static int DEFAULT_LINE_BYTE_SIZE = 32;
    private static int LINE_BYTE_SIZE_76 = 42;
    private static int LINE_BYTE_SIZE_80 = 48;
    private static string SEPARATOR = "$";
    /// <summary>
    /// Elements waiting for endLine; endLine empties it after rendering.
    /// </summary>
    private readonly List<TextWeightBean> lineElements = new();
    /// <summary>
    /// Reused by getLineTitle and getLineTextAccordingWeight, and cleared at the start of each
    /// call.
    /// </summary>
    private readonly StringBuilder sb = new();
    private int lineByteSize = DEFAULT_LINE_BYTE_SIZE;

    public TextFormatUtil(string spe = "")
    {
        SetSpe(spe);
    }

    public TextFormatUtil(int lineByteSize)
    {
        this.lineByteSize = lineByteSize;
    }

    public string getLineTitle(string title, int multiple)
    {
        sb.Clear();
        // Example: width 48, multiple 2 and a 6-byte title give (24 - 6) / 2 = 9 spaces. A
        // multiple of 0 throws DivideByZeroException.
        for (var j = 0; j < (lineByteSize / multiple - getBytesLength(title)) / 2; j++) sb.Append(" ");

        sb.Append(title);
        // Ends with "\n", while weighted lines end with Environment.NewLine.
        sb.Append("\n");
        return sb.ToString();
    }

    public void setLineByteSize(int lineByteSize)
    {
        this.lineByteSize = lineByteSize;
    }

    /**
     * 根据权重，获取一行文本
     *
     * @param list
     * @return
     */
    public string getLineTextAccordingWeight(List<TextWeightBean> list)
    {
        lock (this)
        {
            sb.Clear();
            float weight = 0;

            var weightSum = list.Sum(t => t.getWeight());
            for (var i = 0; i < list.Count; i++)
            {
                var textWeightBean = list[i];

                var bean = textWeightBean.getText();
                var align = textWeightBean.getAlign();

                var holdSize = 0;
                // Each element except the last gets its weight's share, truncated. The last gets
                // whatever is left, so the shares always add up to lineByteSize. With 32 columns
                // and three equal weights the shares are 10, 10 and 12. An empty list produces
                // only the newline.
                if (i == list.Count - 1)
                    holdSize = (int)(lineByteSize - weight);
                else
                    holdSize = (int)(textWeightBean.getWeight() / weightSum * lineByteSize);

                weight += holdSize;

                bean = formatText(bean, holdSize, align);
                sb.Append(bean);
            }

            sb.Append(Environment.NewLine);
            return sb.ToString();
        }
    }

    public TextFormatUtil addLineElement(string element, float weight = 1, int align = 0)
    {
        lineElements.Add(new TextWeightBean(element, weight, align));
        return this;
    }

    public string endLine()
    {
        var line = getLineTextAccordingWeight(lineElements);
        lineElements.Clear();
        return line;
    }

    /**
     * @param showText
     * @param holdSize
     * @return String
     * @Title: convert
     * @Description: 根据长度格式化文本， 文本不满指定长度则按对齐方式补空格满足长度，文本超出指定长度则截取一段并加省略号。
     */
    private string formatText(string showText, int holdSize, int align)
    {
        // Text that is too long is truncated with "..". Shorter text is padded: align 0 appends
        // spaces and align 2 prepends them. Any other align value adds nothing, so that element
        // comes out shorter than its share.
        var showTextSize = getBytesLength(showText);

        if (showTextSize > holdSize)
        {
            showText = subText(showText, holdSize);
        }
        else
        {
            for (var i = 0; i < holdSize - showTextSize; i++)
                if (align == 0) //左对齐
                    showText += " ";
                else if (align == 2) //右对齐
                    showText = " " + showText;
        }

        return showText;
    }

    private string subText(string showText, int holdSize)
    {
        var len = 0;
        var idx = 0;
        var ellipsesLen = getBytesLength(".."); //..省略号
        // A share of 1 gives "." and a share of 0 or less gives an empty string.
        if (holdSize < ellipsesLen) return holdSize > 0 ? "." : "";

        for (var i = 0; i < showText.Length; i++)
        {
            var str = showText.Substring(i, 1);
            len += getBytesLength(str);
            idx = i;

            // The loop stops at the first character that would pass holdSize minus the ellipsis.
            // That character is excluded by Substring(0, idx). Example: "ABCDEFGH" with holdSize 6
            // stops at index 4, giving "ABCD..".
            if (len > holdSize - ellipsesLen) break;
        }

        showText = showText.Substring(0, idx) + "..";
        // When a multibyte character is cut, the result can be shorter than holdSize, so it is
        // padded left-aligned to fill the share.
        return formatText(showText, holdSize, 0);
    }

    /// <summary>
    ///     获取最长长度（由多个字符串组成）
    /// </summary>
    /// <param name="msgs"></param>
    /// <returns></returns>
    private static int getMaxLength(object[] msgs)
    {
        var maxLength = 0;

        foreach (var msg in msgs)
        {
            var length = getBytesLength(msg.ToString());
            if (length > maxLength) maxLength = length;
        }

        return maxLength;
    }

    public void WriteLine()
    {
        // Half as many "- " pairs as lineByteSize, so the dash string is lineByteSize bytes long.
        // It is only queued as an element with weight 1 and appears when endLine is called.
        var width = lineByteSize / 2;
        var str = "";

        while (width > 0)
        {
            str += "- ";
            width--;
        }

        addLineElement(str);
    }

    /// <summary>
    ///     获取长度（编码成字节之后长度，用来判断实际长度）
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    private static int getBytesLength(string msg)
    {
        // A null string is measured as the text "null".
        return getBytes(msg ?? "null").Length;
    }

    private static byte[] getBytes(string text)
    {
        return Global.TICKET_ENCODING.GetBytes(text);
    }

    /// <summary>
    ///     把输入的文字可以按照指定的行宽，计算出左边应加的空格数，然后输出结果
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public string Center(string input)
    {
        // Counts bytes with Encoding.Default, not the ticket encoding used by the other methods.
        // With 48 columns and a 10-byte input the left padding is 24 - 5 = 19 spaces. No newline
        // is added.
        var inputSize = Encoding.Default.GetByteCount(input); //输入的文字的长度
        var space = ""; //居中应加的空格
        var l = lineByteSize; //一行能容纳的英文字符数
        var leftSpace = l / 2 - inputSize / 2;
        for (var i = 0; i < leftSpace; i++) space += " ";

        return space + input;
    }

    public string FontSize(string input)
    {
        return input;
    }

    /**
     * 设置尺寸
     *
     * @param spe
     */
    public void SetSpe(string spe)
    {
        // Null or empty gives 32 columns. An unrecognised spec keeps the current width.
        if (string.IsNullOrEmpty(spe))
        {
            lineByteSize = DEFAULT_LINE_BYTE_SIZE;
        }
        else
        {
            lineByteSize = spe switch
            {
                "80mm" => LINE_BYTE_SIZE_80,
                "76mm" => LINE_BYTE_SIZE_76,
                _ => lineByteSize
            };
        }
    }

    public void Clear()
    {
        sb.Clear();
        lineElements.Clear();
    }
}
