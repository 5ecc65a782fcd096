/*
 * Separates scanner input from keyboard typing in WPF text-composition events and hands each
 * complete scan to a listener. Events whose device's ToString is "Win32KeyboardDevice", or whose
 * text is empty, are dropped. Other text goes to one lazily created LoopCheckTask, which is
 * restarted whenever it is inactive. When that task succeeds, its collected string is passed to
 * the listener together with true.
 */
using Ride.module.runnable.task.result;
using Ride.util;
using System;
using System.Windows.Input;

namespace Ride.hardware.scangun
{
    public class ScanGunHelper
    {

        private Action<String, Boolean> mListener;
        private LoopCheckTask mTaskLoopCheck;
        private Boolean Canceled;
        private Int32 _interval = 300;
        public ScanGunHelper() {}

        public void Analysis(TextCompositionEventArgs eventArgs)
        {

            lock (this)
            {
                if (Canceled)
                {
                    return;
                }
                InputDevice inputDevice = eventArgs.Device;
                if (inputDevice.ToString().Equals("Win32KeyboardDevice")) return;
                String text = eventArgs.Text;
                if (String.IsNullOrEmpty(text)) return;
                if (mTaskLoopCheck == null)
                {
                    mTaskLoopCheck = new LoopCheckTask();
                    mTaskLoopCheck.SetInterval(_interval);
                    mTaskLoopCheck.SetDoneAction(res => {
                        if (res.IsSucceed)
                        {
                                
                            mListener?.Invoke(res.Data, true);

                        }
                    });
                }
                // Reset runs before Append, so the first characters of a new scan start a fresh
                // collection instead of being added to a finished one.
                if (!mTaskLoopCheck.Active()) mTaskLoopCheck.Reset();
                mTaskLoopCheck.Append(text);
                
            }
        }


        public void Cancel()
        {
            Canceled = true;
            if (mTaskLoopCheck != null)
            {
                mTaskLoopCheck.Canceled = true;
            }
        }

        public void SetInterval(Int32 interval)
        {
            _interval = interval;
            mTaskLoopCheck?.SetInterval(interval);
        }

        public void SetListener(Action<String, Boolean> listener)
        {
            mListener = listener;
        }
             
    }
}
