/*
 * Runs work items on one shared background thread. A new thread starts only when none is alive;
 * otherwise the work runs on the calling thread. After StopThread clears the static flag, calls do
 * nothing.
 */
using System.Threading;

namespace Ride.module.runnable.thread
{
    public class ThreadManager
    {
        public delegate void ThreadWorkDelegate(object parameter);

        public static Thread _thread;
        public static bool _isRunning = true;

        public static void StartNewThread(ThreadWorkDelegate workDelegate, object parameter)
        {
            if (_isRunning)
            {
                // Only one worker thread is tracked. A new one starts only when the previous one
                // is missing or has finished.
                if (_thread == null || !_thread.IsAlive)
                {
                    _thread = new Thread(() => workDelegate.Invoke(parameter));
                    _thread.Start();
                }
                else
                {
                    // While the previous thread is still alive, the work runs synchronously on the
                    // caller instead of being queued.
                    workDelegate.Invoke(parameter);
                }
            }
        }

        public static void StopThread()
        {
            // Within this class nothing sets the flag back to true.
            _isRunning = false;
        }
    }
}
