/*
 * Declares printer output of text or raw bytes, each returning bool.
 */
namespace Ride.hardware.printer.writer
{
    public interface PrinterWriter
    {
        bool Write(string text);
		bool Write(byte[] bytes);
    }
}
