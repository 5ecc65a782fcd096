/*
 * Reads a scale through the native HsDll library in a background SimpleTaskWithID loop queued on
 * TaskManager. Every 150 ms the loop calls read_standard_stdcall, decodes the status byte and
 * weight text, converts kilograms to grams and notifies the listener, with 0x00f0 as the success
 * code. close stops the loop through mIsOpen and the ID cancel list. tare and zero send their
 * commands while the loop keeps running, and openCashBox also goes through HsDll.
 */
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.util;
using Ride.view;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Media;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Documents;

namespace Ride.hardware.scale.hs
{
    /// <summary>
    /// 海石秤
    /// </summary>
    public class HsScale : Scale
    {
        private Boolean mIsOpen = false;
        private Boolean mPause;
        private ScaleWeighListener mListener;
        private Boolean mIsKeep;
        /// <summary>
        /// Limits logging to the first read exception of this object.
        /// </summary>
        private Boolean mFirstExp = true;

        private SimpleTaskWithID loopTask;
        /// <summary>
        /// Holds IDs of loops that close has told to stop; a loop checks it only while not paused.
        /// </summary>
        private List<String> mListCancelList = new List<String>();

        public void open()
        {
            // Set before probing so the loop starts even when read_baseinfo fails.
            mIsOpen = true;

            Byte[] byteStr = new byte[128];
            Int32 result = 0;
            try
            {
                result = HsDll.read_baseinfo(byteStr);
            }
            catch (Exception) { /* no code */ }

            // An exception from read_baseinfo leaves result at 0, which also triggers this
            // warning.
            if (result != 0x00f0) LogHelper.Warn("海石开启可能失败：" + result);

            loopTask = new SimpleTaskWithID((id) =>
            {
                while (mIsOpen)
                {
                    // A paused loop sleeps 2 s per pass and skips both the read and the cancel
                    // check.
                    if (mPause)
                    {
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        if (mListCancelList.Contains(id))
                        {
                            LogHelper.Info("海石取消取重量");
                            return;
                        }

                        Thread.Sleep(150);

                        Int32 result = 0;
                        Byte[] byteStr = new byte[32];
                        String exStr = "";
                        try
                        {
                            result = HsDll.read_standard_stdcall(byteStr);
                            // Only 0x00f0 yields a weight; other return codes are skipped without
                            // a listener call.
                            switch (result)
                            {
                                case -2:
                                    exStr = "过载";
                                    break;
                                case -1:
                                    exStr = "欠载";
                                    break;
                                case 0x00f0: // 成功
                                    Boolean isKeep = false;
                                    Boolean haveG = false;
                                    Boolean unstable = false;

                                    // Status flags in the first byte; isKeep alone decides between
                                    // OnKeep and OnFloating.
                                    byte wCodeByte = byteStr[0];
                                    if ((wCodeByte & (byte)RdWCode.E_Wcode_Stable) == (byte)RdWCode.E_Wcode_Stable)
                                    { isKeep = true; }
                                    if ((wCodeByte & (byte)RdWCode.E_Wcode_OvWeight) == (byte)RdWCode.E_Wcode_OvWeight)
                                    { haveG = true; }
                                    if ((wCodeByte & (byte)RdWCode.E_Wcode_OvWeight) == (byte)RdWCode.E_Wcode_OvWeight)
                                    { unstable = true; }

                                    Boolean isMin = byteStr[1] == 0x002D;
                                    // Reads the 16 bytes after the status byte and strips any
                                    // leading '-', so the sign comes only from isMin: "-0.125"
                                    // with byte 1 equal to 0x2D gives 0.125, then -0.125, then
                                    // -125 g.
                                    string pweight = Encoding.Default.GetString(byteStr, 1, 16).Trim().TrimStart('-');
                                    // Text from the first 'P' onward is dropped before parsing.
                                    if (pweight.Contains("P")) pweight = pweight.Split('P')[0];

                                    float f = DecimalUtils.Parse(pweight);
                                    if (isMin) f = -f;

                                    Single tWeight = f * 1000;

                                    mListener?.OnGet(tWeight);

                                    if (isKeep)
                                    {
                                        mIsKeep = true;
                                        mListener?.OnKeep(tWeight);
                                    }
                                    else
                                    {
                                        mIsKeep = false;
                                        mListener?.OnFloating();
                                    }

                                    break;
                                default:
                                    exStr = "失败";
                                    break;
                            }
                        }
                        catch (Exception exp)
                        {
                            if (mFirstExp)
                            {
                                mFirstExp = false;
                                LogHelper.Warn("海石取重异常", exp);
                            }

                            // Each exception delays the next read by 4 s.
                            Thread.Sleep(4000);
                        }

                    }
                }

                LogHelper.Info("海石多任务退出：" + id);
            });

            TaskManager.Get().Enqueue(loopTask);
        }

        public void openCashBox()
        {
            // Of the scale types shown, only this one sends a cash-drawer command, and it goes
            // through HsDll.
            HsDll.OpenCashDrawerEx();
        }

        public void close()
        {
            // The loop ends at its next mIsOpen check, and the cancel entry also ends it if open
            // sets mIsOpen again before then.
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
            close();
            mListener = null;
        }

        public void pause()
        {
            this.mPause = true;
        }

        public void @continue()
        {
            this.mPause = false;
        }

        public void setListener(ScaleWeighListener listener)
        {
            this.mListener = listener;
        }

        public void tare()
        {
            // Sends the tare with a fresh 128-byte buffer and ignores the return value; the
            // polling loop is not restarted.
            HsDll.send_tare(new byte[128]);
        }

        public void zero()
        {
            // The return value is ignored; the next poll shows the result.
            HsDll.send_zero();
        }

        public Boolean isWeighKeep()
        {
            return this.mIsKeep;
        }

        public void resetWeighKeep()
        {
        }

        public Boolean isRunning()
        {
            return this.mIsOpen;
        }
    }
}
