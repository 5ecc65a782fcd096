/*
 * Binds the native scale library for the newer protocol and adapts it to the Scale interface,
 * alongside a simulated scale for use without hardware. DjNewScale registers an IS1 callback and
 * opens a serial port. The library then pushes readings into DisplayIS1Info, while GetWeight polls
 * for the same data by trying several exports in turn. Both paths scale the reported weight by
 * 1000 and report it to the ScaleWeighListener: first OnGet, then OnKeep when the reading is
 * stable or OnFloating when it is moving. MockScale runs a loop task that feeds generated values
 * to the same listener until close clears its flag.
 */
using Ride.hardware.scale.tld;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.util;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;

namespace Ride.hardware.scale
{
    /// <summary>
    /// 顶尖2021新版称dll(主动协议)
    /// </summary>
    public class DjNewDll
    {
        /// <summary>
        /// Relative path shared by every import in this class; DjNewScale repeats the same path for
        /// its own __GetWeight binding.
        /// </summary>
        private const string DLL_PATH = "extend/scale/SensorDll.dll";
        /// <summary>
        /// 打开秤
        /// </summary>
        /// <param name="CommName">串口号</param>
        /// <param name="BaudRate">波特率</param>
        /// <returns></returns>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool __Open(string CommName, int BaudRate);

        /// <summary>
        /// 关闭秤
        /// </summary>
        /// <returns></returns>
        [DllImport(DLL_PATH)]
        public static extern bool __Close();

        /// <summary>
        /// 读取重量（暂时只有IS1协议的秤支持整数格式重量读取）
        /// </summary>
        /// <returns></returns>
        [DllImport(DLL_PATH)]
        public static extern string __GetWeight();

        /// <summary>
        /// 读取重量
        /// </summary>
        /// <param name="ret"></param>
        /// <returns></returns>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool __GetWeightEx(StringBuilder ret);

        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr __GetUTF8();

        [DllImport(DLL_PATH, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool __GetUTF8EX(StringBuilder temp);

        /// <summary>
        /// 发送计量控制指令
        /// </summary>
        /// <param name="Id">标识符，用来区分不同的称，由开发者自己定义。一般情况下请用"1234"</param>
        /// <returns></returns>
        [DllImport(DLL_PATH)]
        public static extern bool __Weight(string Id);

        /// <summary>
        /// 设置单位
        /// </summary>
        /// <param name="value"></param>
        /// <param name="Id">标识符，用来区分不同的称，由开发者自己定义。一般情况下请用"1234"</param>
        /// <returns></returns>
        [DllImport(DLL_PATH)]
        public static extern bool __SetUnitValue(ushort value, string Id);

        /// <summary>
        /// 置零
        /// </summary>
        /// <param name="Id">标识符，用来区分不同的称，由开发者自己定义。一般情况下请用"1234"</param>
        /// <returns></returns>
        [DllImport(DLL_PATH)]
        public static extern bool __Zero(string Id);

        /// <summary>
        /// 去皮
        /// </summary>
        /// <param name="Id">标识符，用来区分不同的称，由开发者自己定义。一般情况下请用"1234"</param>
        /// <returns></returns>
        [DllImport(DLL_PATH)]
        public static extern bool __Tare(string Id);
        /// <summary>
        /// 注册回调函数
        /// </summary>
        /// <param name="funcId"></param>
        /// <param name="funcInfo"></param>
        /// <returns></returns>
        [DllImport(DLL_PATH)]
        public static extern void __SetCallBackFunc(string funcId, Delegate funcInfo);

        /// <summary>
        /// 切换协议
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [DllImport(DLL_PATH)]
        public static extern bool __ChangeProtocol(ushort value);

        /// <summary>
        /// 枚举usb设备
        /// </summary>
        /// <param name="devs"></param>
        /// <returns></returns>
        [DllImport(DLL_PATH)]
        public static extern bool __EnumUsbDeviceStr(ref StringBuilder devs);

        /// <summary>
        /// 设置通讯模式
        /// </summary>
        /// <param name="iMode"></param>
        /// <returns></returns>
        [DllImport(DLL_PATH)]
        public static extern bool __SetCommMode(ushort iMode);

        /// <summary>
        /// 设置usb模式
        /// </summary>
        /// <param name="sDev"></param>
        /// <returns></returns>
        [DllImport(DLL_PATH)]
        public static extern bool __SetUsbDeviceStr(string sDev);

        /// <summary>
        /// Bound by its plain export name, separately from __GetWeight; DjNewScale.GetWeight tries
        /// this export first.
        /// </summary>
        [DllImport(DLL_PATH)]
        public static extern IntPtr GetWeight();


        /// <summary>
        /// SensorInfo matches DisplaySensorInfo's parameters, while IS1Info is the type that open
        /// registers under "IS1INFO".
        /// </summary>
        public delegate void SensorInfo(double NetWeight, double Tare, double Grossweight, int Mode, int DecimalDigit, int UnitChar, int OldAd, int FilterAd, int ZeroAd, int WeightAd, int flag);
        public delegate void IS1Info(String status, String sign, String Weight, String fUnit, int flag);
    }

    /// <summary>
    /// 新版dll调用
    /// </summary>
    public class DjNewScale : Scale
    {
        private bool mIsOpen = false;
        DjNewDll.SensorInfo sendorinfo;
        /// <summary>
        /// Holding the delegate in a field keeps it from being garbage collected while native code
        /// may still call it.
        /// </summary>
        DjNewDll.IS1Info is1Info;
        // __GetWeightEx writes into this buffer, so it is given room for a whole weight line.
        StringBuilder receivedDataBuffer = new StringBuilder(500);

        /// <summary>
        /// Second binding to the __GetWeight export, returning IntPtr so the text can be read with
        /// Marshal.PtrToStringAnsi instead of default string marshalling.
        /// </summary>
        [DllImport("extend/scale/SensorDll.dll", EntryPoint = "__GetWeight")]
        private static extern IntPtr GetWeightPtr();
        /// <summary>
        /// 计量单位
        /// </summary>
        String[] WeithUnit = new string[]{
            "公克", "公斤", "公吨", "分(香港)", "钱(香港)", "两(香港)", "斤(香港)", "担(香港)", "分(台湾)", "钱(台湾)", "两(台湾)", "斤(台湾)", "担(台湾)", "盎司", "磅", "千磅"
        };

        public void open()
        {
            // The IS1 callback is registered before the port opens. An empty ScalePort setting
            // falls back to COM1, and the baud rate comes from GetBaudRate.
            is1Info = new DjNewDll.IS1Info(DisplayIS1Info);
            DjNewDll.__SetCallBackFunc("IS1INFO", is1Info);
            String port = GlobalSetting.Get().DeviceSetting.ScalePort;
            if (port.IsEmpty()) port = "COM1";
            try
            {
                // If __Open throws, the exception is logged, mIsOpen stays false and open returns
                // before the timer is created.
                mIsOpen = DjNewDll.__Open(port, GetBaudRate());
            }
            catch (Exception e)
            {
                LogHelper.Info("顶尖(主动协议)称打开异常：" + e.Message);
            }
            LogHelper.Info(String.Format("顶尖(主动协议)称打开:{0}", mIsOpen));
            if (!mIsOpen) return;
            // Any earlier timer is stopped before it is replaced, so repeated open calls leave
            // only one running. The new timer repeats every 200 ms and clears mPause each time,
            // which undoes pause() within that interval.
            staTimer?.Stop();
            staTimer = new System.Timers.Timer(200);
            staTimer.Elapsed += (o, e) => {
                mPause = false;
            };
            staTimer.Start();
        }

        /// <summary>
        /// Fixed rate; the configured port is the only setting that varies.
        /// </summary>
        public int GetBaudRate()
        {
            return 9600;
        }

        public void openCashBox() { }

        /// <summary>
        /// The timer is stopped before the library is closed, and clearing mIsOpen makes isRunning
        /// report false.
        /// </summary>
        public void close()
        {
            mIsOpen = false;
            staTimer?.Stop();
            DjNewDll.__Close();
        }

        public void reset()
        {
        }

        /// <summary>
        /// After close, mListener is set to null, so any later callback's ?. listener calls do
        /// nothing.
        /// </summary>
        public void destroy()
        {
            close();
            mListener = null;
        }

        bool mPause = false;
        public void pause()
        {
            mPause = true;
        }

        public void @continue()
        {
            mPause = false;
        }

        private ScaleWeighListener mListener;
        private System.Timers.Timer staTimer;
        public void setListener(ScaleWeighListener listener)
        {
            mListener = listener;
        }

        public void tare()
        {
            DjNewDll.__Tare("1234");
        }

        public void zero()
        {
            DjNewDll.__Zero("1234");
        }

        protected Boolean mIsKeep;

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


        /// <summary>
        /// Handles the sensor-format callback, although open registers only the IS1 callback. Bit 0
        /// of flag marks a stable reading; the other bits and Mode have no effect on state.
        /// UnitChar indexes the 16-entry WeithUnit array, so any value outside 0..15 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void DisplaySensorInfo(double NetWeight, double Tare, double Grossweight, int Mode, // 计量模式(毛重, 净重)
                int DecimalDigit, int UnitChar, int OldAd, // 原始值
                int FilterAd, // 滤波值
                int ZeroAd, // 零点
                int WeightAd, // 秤重
                int flag)
        {
            int Standing = 0;
            string strWand = "";
            String UnitString = WeithUnit[UnitChar];
            // Example: flag 0x3 has bit 0 set, so mIsKeep becomes true with no OnFloating, and bit
            // 1 then sets Standing to 0xff. Flag 0x2 raises OnFloating and clears mIsKeep.
            if ((flag & 0x1) != 0x1)
            {
                mListener?.OnFloating();
                mIsKeep = false;
            }
            else
            {
                mIsKeep = true;
            }
            if ((flag & 0x2) == 0x2)
            {
                Standing = 0xff;
            }
            else
            {
            }

            if ((flag & 0x4) == 0x4)
            {
            }
            else
            {
            }
            if ((flag & 0x8) == 0x8)
            {

            }
            else
            {

            }
            if ((flag & 0x10) == 0x10)
            {

            }
            else
            {

            }
            if ((flag & 0x20) == 0x20)
            {

            }
            else
            {

            }
            if ((flag & 0x40) == 0x40)
            {

            }
            else
            {

            }
            // Mode 0 is labelled net and 1 or 2 gross, but neither branch does anything.
            switch (Mode)
            {
                case 0:
                    {
                        // 净重
                        break;
                    }
                case 1:
                case 2:
                    {
                        // 毛重

                        break;
                    }
            }
        }

        /// <summary>
        /// The sign is prefixed to the weight text, the result goes through DecimalUtils.Trim with
        /// 4 places, and it is multiplied by 1000, so a trimmed 0.125 becomes 125. fUnit is
        /// ignored. OnGet always fires first. Status S raises OnKeep and sets mIsKeep, U raises
        /// OnFloating and clears it, F leaves mIsKeep unchanged, and any other status clears it.
        /// </summary>
        public void DisplayIS1Info(string status, string sign, string Weight, string fUnit, int flag)
        {
            String str = status;
            String w = sign + Weight;
            float weight = DecimalUtils.Trim(w, 4) * 1000;
            // 净重
            mListener?.OnGet(weight);
            switch (str)
            {
                case "F":
                    break;
                case "S":
                    mListener?.OnKeep(weight);
                    mIsKeep = true;
                    break;
                case "U":
                    mListener?.OnFloating();
                    mIsKeep = false;
                    break;
                default:
                    mIsKeep = false;
                    break;
            }
        }

        /// <summary>
        /// Polls in order: the plain GetWeight export, then __GetWeight, then __GetWeightEx into
        /// the shared buffer. Only if all three yield nothing does it send __Weight and repeat the
        /// same reads once. The buffer is cleared after each read so stale text is not returned on
        /// the next poll.
        /// </summary>
        public void GetWeight()
        {
            String strs;
            try
            {
                IntPtr intPtr = DjNewDll.GetWeight();
                strs = Marshal.PtrToStringAnsi(intPtr);
                if (strs.IsEmpty())
                {
                    strs = Marshal.PtrToStringAnsi(GetWeightPtr());
                    if (strs.IsEmpty() && DjNewDll.__GetWeightEx(receivedDataBuffer))
                    {
                        strs = receivedDataBuffer.ToString();
                        receivedDataBuffer.Clear();
                        if (strs.IsEmpty())
                        {
                            bool weighed = DjNewDll.__Weight("1234");
                            if (weighed)
                            {
                                intPtr = DjNewDll.GetWeight();
                                strs = Marshal.PtrToStringAnsi(intPtr);
                                if (strs.IsEmpty())
                                {
                                    strs = Marshal.PtrToStringAnsi(GetWeightPtr());
                                    if (strs.IsEmpty() && DjNewDll.__GetWeightEx(receivedDataBuffer))
                                    {
                                        strs = receivedDataBuffer.ToString();
                                        receivedDataBuffer.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
                LogHelper.Info("getWeight:" + strs);

                if (strs.IsEmpty()) return;
                // The reply is expected as status, sign, weight and unit separated by commas.
                // Fewer than three fields throws IndexOutOfRangeException, which the catch below
                // logs.
                var message = strs.Split(new char[] { ',' });

                /*
                 *  U 动态    S 静态    F 故障    W 规格
                 *  status	状态	
                    sign  	符号-或空
                    Weigh 	数值或故障代码	
                    Unit 	单位
                 */
                String status = message[0];
                // Only an exact "-" counts as negative; any other second field is treated as
                // positive.
                String sign = (message[1].NotEmpty() && message[1].Equals("-")) ? "-" : "";
                String Weight = message[2];
                String symble = sign + Weight;
                float weight = DecimalUtils.Trim(symble, 4) * 1000;
                // 净重
                mListener?.OnGet(weight);
                // Unlike DisplayIS1Info, status F clears mIsKeep here, and OnFloating for U is
                // raised after the switch.
                switch (status)
                {
                    case "S":
                        mListener?.OnKeep(weight);
                        mIsKeep = true;
                        break;
                    default:
                        mIsKeep = false;
                        break;
                }

                if (status == "U") mListener?.OnFloating();
            }
            catch (Exception e)
            {
                // On failure the listener receives nothing for this poll and mIsKeep keeps its
                // previous value.
                LogHelper.Info("顶尖主动获取重量失败：" + e.Message);
            }
        }

    }


    /// <summary>
    /// 模拟称
    /// </summary>
    public class MockScale : Scale
    {
        bool mFirstExp = true;
        int count = 0;
        bool mPause = false;
        ScaleWeighListener mListener;
        bool mIsKeep = false;
        private bool mIsOpen = false;

        Ride.module.runnable.task.result.SimpleTaskWithID loopTask;

        /// <summary>
        /// 模拟称
        /// </summary>
        public void open()
        {
            mIsOpen = true;
            // The loop runs on a TaskManager task until close clears mIsOpen. While paused it
            // checks again every 2 s; otherwise it produces a reading every 150 ms.
            loopTask = new SimpleTaskWithID((id) =>
            {
                while (mIsOpen)
                {
                    if (mPause)
                    {
                        Thread.Sleep(2000);
                        continue;
                    }
                    Thread.Sleep(150);
                    // isStop is fixed at true, so every tick sets mIsKeep and calls OnKeep with a
                    // random 0..29, and the else branch does not run.
                    bool isStop = true;
                    var w = new Random().Next(30);
                    // Counter sequence: 1, 2 … 50, then 51 resets to 0, so OnGet receives 1..50,
                    // 0, 1 … in a repeating cycle.
                    count++;
                    if(count > 50)
                    {
                        count = 0;
                    }
                    mListener?.OnGet(count);

                    if (isStop)
                    {
                     
                        mIsKeep = true;
                        mListener?.OnKeep(w);

                    }
                    else
                    {
                        mIsKeep = false;
                        mListener?.OnFloating();
                    }
                }
                LogHelper.Info("托利多任务退出：" + id);
            });
            
              // Each open call enqueues a new loop, so calling open again while one is running
              // leaves two loops feeding the listener.
              TaskManager.Get().Enqueue(loopTask);

        }

        public void openCashBox()
        {

        }

        public void close()
        {
            // The loop sees the cleared flag only after its current sleep, so the last reading can
            // arrive up to 150 ms later, or 2 s later while paused.
            mIsOpen = false;
        }

        public void reset() { }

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
            mListener = listener;
        }



        /// <summary>
        /// Tare and zero both call TldDll.send_zero and do not change the simulated readings.
        /// </summary>
        public void tare()
        {
            zero();
        }

        public void zero()
        {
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
