/*
 * Drives a scale through the native bindings by polling on a background task. open logs the
 * device's base info, then queues a loop that reads a reply about every 150 ms while mIsOpen is
 * set. The loop decodes the sign and weight text, scales the value by 1000, and reports OnGet
 * followed by either OnKeep or OnFloating. close clears the flag and puts the loop's ID on a
 * cancel list. pause makes the loop idle in 2-second sleeps instead of reading.
 */
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ride.hardware.scale.tld
{
    public class TldScale : Scale
    {
        /// <summary>
        /// Loop-run flag; close clears it, which ends the polling loop at its next check.
        /// </summary>
        private bool mIsOpen = false;

        /// <summary>
        /// Limits exception logging to the first failure in this instance's lifetime.
        /// </summary>
        private bool mFirstExp = true;

        /// <summary>
        /// IDs of loop tasks told to stop; the loop returns as soon as it finds its own ID here.
        /// </summary>
        private List<string> mListCancelList = new List<string>();

        private bool mPause;
        private ScaleWeighListener mListener;
        private bool mIsKeep;
        private SimpleTaskWithID loopTask;

        public void open()
        {
            LogHelper.Info("托利多开启取重");
            mIsOpen = true;

            byte[] strReadBaseInfo = new byte[128];

            int rtResult = 0;

            // An exception from the native call is swallowed and leaves rtResult at 0, which then
            // triggers the warning below.
            try
            {
                rtResult = TldDll.read_baseinfo(strReadBaseInfo);
            }
            catch (Exception)
            {
            }

            LogHelper.Info(string.Format("托利多read_baseinfo:{0} ，", rtResult) + Encoding.Default.GetString(strReadBaseInfo).Trim());

            // This is only a warning: the polling loop still starts when the base-info read does
            // not return 0xF0.
            if (rtResult != 0xF0)
            {
                LogHelper.Warn("托利多开启可能失败：" + rtResult);
            }

            // Each open creates a new loop task. ScaleManager calls open only while isRunning is
            // false, so through it only one loop polls at a time.
            loopTask = new SimpleTaskWithID((id) =>
            {
                while (mIsOpen)
                {
                    // Pause is checked before the cancel list. The while condition still ends a
                    // paused loop once close clears mIsOpen.
                    if (mPause)
                    {
                        System.Threading.Thread.Sleep(2000);
                        continue;
                    }
                    if (mListCancelList.Contains(id))
                    {
                        LogHelper.Info("托利多取消取重量");
                        return;
                    }
                    System.Threading.Thread.Sleep(150);
                    int rt = 0;
                    // A fresh 32-byte buffer on each pass keeps bytes from an earlier reply out of
                    // this parse.
                    byte[] byRcvData = new byte[32];
                    string strErr = "";
                    try
                    {
                        rt = TldDll.read_standard_stdcall(byRcvData);
                        switch (rt)
                        {
                            case -2:
                                {
                                    strErr = "过载";
                                    break;
                                }
                            case -1:
                                {
                                    strErr = "欠载";
                                    break;
                                }
                            case 0xF0:
                                {
                                    bool isZero = false;
                                    bool isHold = false;
                                    bool isStable = false;
                                    // Byte 0 holds status flags; the stable flag decides the
                                    // stable or floating callback below.
                                    byte czByte = byRcvData[0];
                                    if ((czByte & 0x01) == 0x01)
                                    {
                                        isZero = true;
                                    }
                                    if ((czByte & 0x2) == 0x02)
                                    {
                                        isHold = true;
                                    }
                                    if ((czByte & 0x2) == 0x02)
                                    {
                                        isStable = true;
                                    }
                                    // The sign comes from byte 1. The text of bytes 1 to 16 then
                                    // has a leading '-' trimmed, so only the magnitude is parsed
                                    // and negated afterwards.
                                    bool isNegative = (45 == byRcvData[1]);

                                    string weigh = Encoding.Default.GetString(byRcvData, 1, 16).Trim().TrimStart('-');
                                    // Everything from the first 'P' on is dropped; a text of
                                    // "1.250P" would parse to 1.25 and become 1250 below.
                                    if (weigh.Contains("P"))
                                    {
                                        weigh = weigh.Split('P')[0];
                                    }
                                    float value = weigh.Parse();
                                    if (isNegative)
                                    {
                                        value = -value;
                                    }
                                    // Multiplies by 1000; for example 0.35 becomes 350. Every
                                    // parsed reading reaches OnGet before the stable or floating
                                    // callback.
                                    float gWeigh = value * 1000;

                                    mListener?.OnGet(gWeigh);
                                    if (isStable)
                                    {
                                        //持续存
                                        mIsKeep = true;
                                        mListener?.OnKeep(gWeigh);
                                    }
                                    else
                                    {
                                        mIsKeep = false;
                                        mListener?.OnFloating();
                                    }

                                    break;
                                }
                            default:
                                {
                                    strErr = "失败";
                                    break;
                                }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the first exception is logged. Each failure then backs off for 4
                        // seconds instead of the usual 150 ms.
                        if (mFirstExp)
                        {
                            mFirstExp = false;
                            LogHelper.Warn("托利多取重异常", ex);
                        }
                        System.Threading.Thread.Sleep(4000);
                    }
                }
                LogHelper.Info("托利多任务退出：" + id);
            });

            TaskManager.Get().Enqueue(loopTask);
        }

        public void openCashBox()
        {
        }

        public void close()
        {
            // close does not wait for the loop, which exits at its next check of mIsOpen or the
            // cancel list, after any sleep or native call already in progress.
            mIsOpen = false;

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
            // Clears the listener after stopping, so a later open reports nothing until
            // setListener is called again.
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
            TldDll.send_tare(new byte[128]);
        }

        public void zero()
        {
            //置0
            TldDll.send_zero();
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
