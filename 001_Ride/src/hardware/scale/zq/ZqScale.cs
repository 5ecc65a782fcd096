/*
 * Drives a scale through the SDK bindings. open connects on the configured port and baud,
 * defaulting to COM1 and 9600, and then polls through a 200 ms timer. Each poll queues a task on
 * TaskManager that reads the weight text. The task takes the bit with value 8 of the return as the
 * stable flag, multiplies the weight by 1000, and reports OnGet followed by OnKeep or OnFloating.
 * close stops the timer, and pause makes timer ticks skip their read.
 */
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Ride.hardware.scale.zq
{
    public class ZqScale : Scale
    {
        private bool mIsOpen = false;

        private bool mFirstExp = true;

        private bool mPause;
        private ScaleWeighListener mListener;

        private bool mIsKeep;

        private System.Timers.Timer staTimer;
        private SimpleTaskWithID loopTask;

        private List<string> mListCancelList = new List<string>();

        public void open()
        {
            string port = module.setting.GlobalSetting.Get().DeviceSetting.ScalePort;
            if (port.IsEmpty())
            {
                port = "COM1";
            }
            // Only a return of exactly 1 counts as connected.
            mIsOpen = ZqDll.EB_Connect(port, GetBaudRate()) == 1;
            LogHelper.Info(string.Format("中崎电子秤打开:{0}", mIsOpen));
            if (mIsOpen)
            {
                // Queues one read at once rather than waiting for the first timer tick.
                GetWeight();

                staTimer?.Stop();
                staTimer = new System.Timers.Timer(200);
                // The timer keeps firing while paused; each tick just skips the read.
                staTimer.Elapsed += (o, e) => { if (!mPause) GetWeight(); };
                staTimer.Start();
            }
            else
            {
                LogHelper.Warn("中崎秤打开失败");
            }
        }

        public int GetBaudRate()
        {
            string scaleRate = module.setting.GlobalSetting.Get().DeviceSetting.EleScaleRate;

            // A non-empty setting is converted with ParseInt.
            return scaleRate.IsEmpty() ? 9600 : scaleRate.ParseInt();
        }

        private void GetWeight()
        {
            // The read runs inside the queued task, so listener callbacks come from whatever
            // thread executes that task, not the timer's.
            TaskManager.Get().Add2Stack(new SimpleTask(() =>
            {
                StringBuilder pstrWeight = new StringBuilder();
                StringBuilder pstrTare = new StringBuilder();

                int weight = ZqDll.EB_GetWeight2(pstrWeight, pstrTare);
                bool isKeep = false;
                if (weight >= 0)
                {
                    // A non-negative return holds status bits, and the bit with value 8 marks
                    // stable: 9 and 8 are stable, while 1 is floating.
                    if ((weight & 8) == 8)
                        isKeep = true;

                    // Takes the first seven characters and removes newlines; Substring throws if
                    // the text is shorter than seven characters.
                    string result = pstrWeight.ToString().Substring(0, 7);
                    result = result.Replace("\n", "");
                    //千克
                    float gelResult = result.Trim(5) * 1000f;

                    mListener?.OnGet(gelResult);
                    if (isKeep)
                    {
                        //持续存
                        mIsKeep = true;
                        mListener?.OnKeep(gelResult);
                    }
                    else
                    {
                        mIsKeep = false;
                        mListener?.OnFloating();
                    }
                }
                else
                {
                    // Codes -1 to -3 get fixed texts; other negative codes are logged with their
                    // number.
                    string strError = weight switch
                    {
                        -1 => "Port Error",
                        -2 => "Read data Error",
                        -3 => "Data wrong",
                        _ => string.Format("unknow error:{0}", weight),
                    };
                    LogHelper.Warn("中崎电子秤读取数据异常：" + strError);
                }
            }), "DEF_QUEUE_TAG", 50);
        }

        public void openCashBox()
        {
        }

        public void close()
        {
            mIsOpen = false;
            // Stopping the timer ends new polls.
            staTimer?.Stop();

            if (loopTask != null)
            {
                mListCancelList.Add(loopTask.ID);
            }
        }

        public void reset()
        {
        }

        public void destroy()
        {
            close();
            mListener = null;
        }

        public void pause()
        {
            mPause = true;
        }

        public void @continue()
        {
            mPause = false;
        }

        public void setListener(ScaleWeighListener listener)
        {
            this.mListener = listener;
        }

        public void tare()
        {
            //去皮
            ZqDll.EB_ClearTare();
        }

        public void zero()
        {
            // Zeroing uses EB_SetNetWeight, which the binding's comment describes as making the
            // next weighing read as zero.
            ZqDll.EB_SetNetWeight();
        }

        public bool isWeighKeep()
        {
            return mIsKeep;
        }

        public void resetWeighKeep()
        {
        }

        public bool isRunning()
        {
            return mIsOpen;
        }
    }
}
