/*
 * Reads a scale through the native Pos_hh_ad_dll library. HhDll declares its exports, and HhScale
 * runs a polling loop as a SimpleTaskWithID on TaskManager. Every 200 ms the loop calls
 * read_standard_stdcall, decodes the status byte and weight text, converts kilograms to grams and
 * notifies the listener. The loop ends when mIsOpen is false or its ID is in mListCancelList, and
 * tare and zero cancel the running loop, send their command and start a fresh one. Library calls
 * count as successful when they return 0x00f0.
 */
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.util;
using Ride.view;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Ride.hardware.scale.hh
{
    /// <summary>
    /// 辉宏电子秤
    /// </summary>
    public class HhDll
    {
        /// <summary>
        /// Relative path; the library loads on the first call, so a missing file first shows up
        /// inside open's try around read_baseinfo.
        /// </summary>
        private const string DLL_PATH = "extend/scale/Pos_hh_ad_dll.dll";

        /// <summary>
        /// Fills the caller's byte buffer; open passes 128 bytes and checks only the return code.
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "read_baseinfo")]
        public extern static int read_baseinfo(Byte[] str);

        /// <summary>
        /// Fills the caller's buffer with a status byte followed by weight text; the loop passes 32
        /// bytes.
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "read_standard_stdcall")]
        public extern static int read_standard_stdcall(Byte[] str);

        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "send_plu_tare")]
        public extern static int send_plu_tare(Byte[] str);

        /// <summary>
        /// HhScale.tare passes an empty StringBuilder and ignores the result.
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "clear_tare")]
        public extern static int clear_tare(StringBuilder buf);

        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "send_zero")]
        public extern static int send_zero();
    }

    public class HhScale : Scale
    {
        private Boolean mIsOpen = false;
        /// <summary>
        /// Only the first read exception is logged for the lifetime of this object; later ones just
        /// cause the 4 s pause.
        /// </summary>
        private Boolean mFirstExp = true;

        private Boolean mPause;
        private ScaleWeighListener mListener;
        private Boolean mIsKeep;

        private SimpleTaskWithID loopTask;
        /// <summary>
        /// IDs of loops that must stop, checked by each loop between reads, because tare and zero
        /// set mIsOpen back to true right away.
        /// </summary>
        private List<String> mListCancelList = new List<String>();
        /// <summary>
        /// Last reported weight in grams; zero uses it to skip the command when the reading is
        /// exactly 0.
        /// </summary>
        Single mWeight = 0;

        public void open()
        {
            // Set before the library probe, so the loop runs even if read_baseinfo fails and the
            // warning is the only sign of it.
            mIsOpen = true;

            Byte[] byteStr = new byte[128];
            Int32 result = 0;
            try
            {
                result = HhDll.read_baseinfo(byteStr);
            }
            catch (Exception) { /* no code */ }

            // A thrown exception leaves result at 0, so it also logs this warning.
            if (result != 0x00f0) LogHelper.Warn("辉宏开启可能失败：" + result);

            loopTask = CreatSimpleTaskWithID();

            TaskManager.Get().Enqueue(loopTask);
        }

        /// <summary>
        /// The loop body receives an id and compares it with mListCancelList, where close, tare and
        /// zero store loopTask.ID.
        /// </summary>
        public SimpleTaskWithID CreatSimpleTaskWithID()
        {
            SimpleTaskWithID stask = new SimpleTaskWithID((id) =>
            {
                while (mIsOpen)
                {
                    // While paused the loop only sleeps 2 s per pass, so the cancel list is not
                    // checked until pause is cleared or mIsOpen turns false.
                    if (mPause)
                    {
                        Thread.Sleep(2000);
                    }
                    else
                    {
                        if (mListCancelList.Contains(id))
                        {
                            LogHelper.Info("辉宏取消取重量");
                            return;
                        }

                        Thread.Sleep(200);
                        Int32 result = 0;
                        Byte[] byteStr = new byte[32];
                        String exStr = "";
                        try
                        {
                            result = HhDll.read_standard_stdcall(byteStr);
                            // Only 0x00f0 produces a reading; -2, -1 and any other code leave the
                            // listener uncalled.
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

                                    byte wCodeByte = byteStr[0];
                                    // Bit flags in the first byte; only the stable flag affects
                                    // what the listener receives.
                                    if ((wCodeByte & (byte)RdWCode.E_Wcode_Stable) == (byte)RdWCode.E_Wcode_Stable) { isKeep = true; }
                                    if ((wCodeByte & (byte)RdWCode.E_Wcode_OvWeight) == (byte)RdWCode.E_Wcode_OvWeight) { haveG = true; }
                                    if ((wCodeByte & (byte)RdWCode.E_Wcode_OvWeight) == (byte)RdWCode.E_Wcode_OvWeight) { unstable = true; }

                                    // 0x2D is the ASCII '-' character at the start of the weight
                                    // text.
                                    Boolean isMin = byteStr[1] == 0x002D;
                                    // Decodes bytes 1 to 31 with Encoding.Default, trims them and
                                    // keeps only the text before the first 'P'.
                                    string pweight = Encoding.Default.GetString(byteStr, 1, byteStr.Length - 1).Trim();
                                    if (pweight.Contains("P"))
                                        pweight = pweight.Split('P')[0];

                                    float f = DecimalUtils.Parse(pweight);
                                    // Negating only positive values keeps a value that already
                                    // parsed as negative: "-0.125" stays -0.125 and becomes -125
                                    // g.
                                    if (isMin && f > 0)
                                        f = -f;

                                    mWeight = f * 1000;

                                    mListener?.OnGet(mWeight);

                                    // Each successful read reports OnGet and then either OnKeep or
                                    // OnFloating.
                                    if (isKeep)
                                    {
                                        mIsKeep = true;
                                        mListener?.OnKeep(mWeight);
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
                                LogHelper.Warn("辉宏取重异常", exp);
                            }

                            // After an exception the loop waits 4 s before the next read.
                            Thread.Sleep(4000);
                        }
                    }
                }
                LogHelper.Info("辉宏多任务退出：" + id);
            });
            return stask;
        }

        public int GetBaudRate()
        {
            // Returns 0; this class opens no port itself and talks only through HhDll.
            return 0;
        }

        public void openCashBox()
        {

        }

        public void close()
        {
            // The loop exits at its next mIsOpen check, and the cancel entry also stops it if
            // mIsOpen is set true again before then.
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

        /// <summary>
        /// The old task is put in the cancel list here before loopTask is replaced, so a later
        /// close() only needs to cancel the new task.
        /// </summary>
        public void tare()
        {
            // mIsOpen is restored right after this, so the old loop may still be sleeping when the
            // new one starts; the cancel-list entry is what ends it.
            mIsOpen = false;
            if (loopTask != null) mListCancelList.Add(loopTask.ID);
            loopTask = null;
            HhDll.clear_tare(new StringBuilder());
            mIsOpen = true;
            loopTask = CreatSimpleTaskWithID();
            TaskManager.Get().Enqueue(loopTask);
        }

        public void zero()
        {
            // When the last reading is exactly 0, the command is skipped and the loop keeps
            // running.
            if (mWeight == 0) return;
            mIsOpen = false;
            if (loopTask != null) mListCancelList.Add(loopTask.ID);
            loopTask = null;
            int result = HhDll.send_zero();
            LogHelper.Info("置零结果：" + result);
            // A non-success code shows a global warning toast; the loop is restarted either way.
            if (result != 0x00f0)
                Toast.WaringGlobal("置零失败：" + result, 2);

            mIsOpen = true;
            loopTask = CreatSimpleTaskWithID();
            TaskManager.Get().Enqueue(loopTask);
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
