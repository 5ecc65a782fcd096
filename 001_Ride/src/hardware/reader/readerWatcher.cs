/*
 * Callback contract for a reader's data or its failure message.
 */
namespace Ride.hardware.reader
{
    public interface ReaderWatcher
    {
        void OnReadSuc(string data);
        void OnReadFail(string errMsg);
    }
}
