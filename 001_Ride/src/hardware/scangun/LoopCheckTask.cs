/*
 * Collects scanner keystrokes into one string and returns it once input stops. Reset marks the
 * task active and starts Go asynchronously. Append adds trimmed text under the same lock that Go
 * reads under, and text containing a newline or carriage return ends the loop. Go checks every 50
 * ms, restarts its idle timer whenever the buffer changes, and ends once the buffer has not
 * changed for longer than mInterval. It then clears the buffer and returns the last text it read.
 */
using Newtonsoft.Json;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.util;
using System;
using System.Text;

namespace Ride.hardware.scangun
{
    public class LoopCheckTask : BaseTask<String>
    {
        public Boolean Canceled;
        private Boolean mIsActive {get;set;}
        private Int32 mInterval = 300;

        private readonly StringBuilder mStringBuilder;
        public LoopCheckTask()
        {
            mStringBuilder = new StringBuilder();
        }

        protected override String Go()
        {
            String lastData = "";
            DateTime dateTime = DateTime.Now;
            
            while (mIsActive)
            {
                if (Canceled)
                {
                    Error("键盘轮询已取消", "1");
                }
                // Example: with mInterval 300, the loop ends about 300 ms after the last change,
                // observed in 50 ms steps.
                if (dateTime.AddMilliseconds(mInterval) < DateTime.Now)
                {
                    //停止超时
                    break;
                }
                Sleep(50);
                lock (this)
                {
                    String newData = mStringBuilder.ToString();
                    if (!newData.Equals(lastData))
                    {
                        dateTime = DateTime.Now;
                        lastData = newData;
                    }
                }
            }
            mIsActive = false;
            mStringBuilder?.Clear();
            return lastData;
        }

        public void Append(String code)
        {
            if (code.Contains("\n") || code.Contains("\r"))
            {
                mIsActive = false;
            }
            lock (this)
            {
                mStringBuilder.Append(code.Trim());
            }
        }

        public Boolean Active()
        {
            return mIsActive;
        }

        public void Reset()
        {
            mIsActive=true;
            ExecAsync();
        }

        public void SetInterval(Int32 interval)
        {
            mInterval = interval;
        }

    }
}
