/*
 * Renders text as a 140 by 140 pixel QR code Bitmap with zero margin, using the ZXing
 * BarcodeWriter, and returns the image to the caller.
 */
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace Ride.util
{
    public class GenerateQrCodeUtlis
    {
        public static Bitmap GenerateQrCode(string qrContent)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions
                {
                    Height = 140,
                    Width = 140,
                    Margin = 0
                }
            };
            return writer.Write(qrContent);
        }
    }
}
