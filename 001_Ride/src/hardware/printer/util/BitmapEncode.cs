/*
 * Declares conversion of a URL or barcode string into a Bitmap.
 */
using System;

using System.Drawing;

namespace Ride.hardware.printer.util
{
    public interface BitmapEncode
    {
        Bitmap url2Bitmap(String url);
        Bitmap barcode2Bitmap(String barcode, bool showHri);
    }
}
