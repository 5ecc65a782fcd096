    /*
     * Turns an image location into BMP-encoded bytes. GetImageArray loads the image through
     * getQr_bitmap. That method downloads http and https addresses itself and lets WPF resolve any
     * other scheme. The image is then copied into a System.Drawing bitmap by way of an in-memory
     * PNG, and that bitmap is saved as BMP. An empty url yields null instead of bytes.
     */
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Media.Imaging;
    using System.IO;
    using System.Net;

    namespace Ride.util
    {
        public class GetImageArrayUtile
        {
            public static byte[] GetImageArray(string url)
            {
                // An empty url returns null before any Uri is built, so callers must be ready for
                // a null array rather than an empty one.
                if (url.IsEmpty()) return null;
                var getQrBitmap = getQr_bitmap(url);
                var image = ConvertBitmapImageToDrawingImage(getQrBitmap);
                return ImageToByteArray(image);
            }

            /// <summary>
            /// 生成图片
            /// </summary>
            public static BitmapImage getQr_bitmap(string link_url)
            {
                // The Uri constructor throws on relative or malformed strings, and nothing in this
                // method catches that.
                var uri = new Uri(link_url);
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                    return new BitmapImage(uri);
                using (var client = new WebClient())
                {
                    var data = client.DownloadData(uri);
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad makes EndInit decode the whole image at once, so the returned bitmap
                    // no longer reads from the MemoryStream afterwards.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = new MemoryStream(data);
                    bitmap.EndInit();
                    return bitmap;
                }
            }

            private static Image ConvertBitmapImageToDrawingImage(BitmapSource bitmapImage)
            {
                using (var ms = new MemoryStream())
                {
                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                    encoder.Save(ms);
                    // Encoder.Save leaves the position at the end of the PNG, so the stream is
                    // rewound before FromStream reads it.
                    ms.Seek(0, SeekOrigin.Begin);
                    // An Image created by FromStream needs its stream to stay open. Copying it
                    // into a new Bitmap detaches the result, so both the temporary image and the
                    // stream can be disposed when the using blocks end.
                    using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms))
                    {
                        return new Bitmap(img);
                    }
                }
            }

            private static byte[] ImageToByteArray(Image image)
            {
                using (var ms = new MemoryStream())
                {
                    // BMP is written uncompressed, so the array is much larger than the PNG used
                    // on the way here.
                    image.Save(ms, ImageFormat.Bmp);
                    return ms.ToArray();
                }
            }
        }
    }
