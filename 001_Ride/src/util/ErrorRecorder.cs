/*
 * Holds one lazily created ErrorRecorder, returned by Get, through which callers pass a cause and
 * arguments to Commit.
 */
namespace Ride.util
{
    public class ErrorRecorder
    {
        private static ErrorRecorder sInstance;

        public static ErrorRecorder Get()
        {
            return sInstance ?? (sInstance = new ErrorRecorder());
        }

        public void Commit(string cause, params object[] objs)
        {
        }
    }
}
