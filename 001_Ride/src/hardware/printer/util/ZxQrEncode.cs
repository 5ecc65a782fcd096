using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ZXing;
using ZXing.Common;

namespace Ride.hardware.printer.util;

public class ZxQrEncode : BitmapEncode
{
    public Bitmap url2Bitmap(string text)
    {
        // Fixed at 250x250 pixels, wider than the 380-dot drawable width is not an issue.
        var bw = new BarcodeWriter
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new EncodingOptions { Height = 250, Width = 250 }
        };

        return bw.Write(text);
    }

    public Bitmap barcode2Bitmap(string content, bool showHri)
    {
        var bw = new BarcodeWriter
        {
            Format = BarcodeFormat.CODE_128,
            Options = new EncodingOptions { Height = 80, PureBarcode = showHri, Width = 360, Margin = 4 }
        };

        return bw.Write(content);
    }

    /// <summary>
    /// 图片压缩
    /// </summary>
    /// <param name="bitmap">原图</param>
    /// <param name="quality">压缩图质量0-100</param>
    /// <returns>压缩后的图片</returns>
    public static Bitmap CompressBitmap(Bitmap bitmap, long quality)
    {
        // 获取JPEG编码器信息
        var codecInfo = GetEncoderInfo(ImageFormat.Jpeg);
        var parameters = new EncoderParameters(1);
        parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
        // 创建一个内存流来保存压缩后的图片
        using var memoryStream = new MemoryStream();
        bitmap.Save(memoryStream, codecInfo, parameters);

        // 从内存流中读取压缩后的图片
        memoryStream.Position = 0;
        // The stream is disposed when the method returns, so the returned Bitmap is a copy
        // that does not depend on it under GDI+.
        using var decodedBitmap = new Bitmap(memoryStream);
        return new Bitmap(decodedBitmap);
    }
    /// <summary>
    ///  获取编码器信息
    /// </summary>
    /// <param name="format"></param>
    /// <returns></returns>
    private static ImageCodecInfo GetEncoderInfo(ImageFormat format)
    {
        // Searches the decoder list by format GUID. If none matches, null is passed to Save.
        var codecs = ImageCodecInfo.GetImageDecoders();
        return codecs.FirstOrDefault(codec => codec.FormatID == format.Guid);
    }
}
