/*
 * Drives a scale through a native sensor library. DllClass and DjDll64Bit declare the same exports
 * for two library files, and DjScale calls the DllClass set. Depending on the IsShowDjChecked
 * setting, DjScale either polls __GetWeight from a 200 ms timer or registers DisplayIS1Info as the
 * IS1INFO callback. In callback mode the timer only clears canInvoke, so at most one callback is
 * handled per tick. Both paths turn kilogram text into grams and report it to the listener, with
 * status S treated as steady and U as floating.
 */
using Ride.module.setting;
using Ride.util;
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;

namespace Ride.hardware.scale.dj
{
    /// <summary>
    /// Declares the same entry points as DllClass, bound to SensorDll64Bit.dll instead of
    /// SensorDll.dll.
    /// </summary>
    public class DjDll64Bit
    {
        /// <summary>
        /// Relative path, resolved when the first call into this class loads the library; a missing
        /// file shows up as an exception at that call.
        /// </summary>
        private const string DLL_PATH = "extend/scale/SensorDll64Bit.dll";
        /*
         打开称重模块
         int BaudRate:波特率  参看GetBaudRate函数
         string CommName:字符串 “com1   ；Com2 ；...com32”
         返回值；打开成功 返回：true
         */
        [DllImport(DLL_PATH, EntryPoint = "__Open", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern bool __Open(string CommName, int BaudRate);

        /*
         关闭称重模块
         无参数 
         返回值：关闭成功 返回：true
         */
        [DllImport(DLL_PATH, EntryPoint = "__Close")]
        public static extern bool __Close();

        /* 
          获取重量
          无参数
          返回值：
          数据格式：	状态，正负号，数值，单位 如: S，-，0.300，kg
          返回数据说明：
          状态稳定S或者U    正负号正常“空格”或者负号“-”    单位固定返回kg
          1:需要判断对应秤体返回的状态是否是S或者U    如果第一个值不是S或者U这将此次数据丢弃
          2:正负号“-”  返回负重   所有数据都减去1才是实称重量
          3:单位固定返回kg 无其它单位
          如果发生异常返回结果   如：A,0,0.000,kg   此返回值说明出现了非常规的重量，无实际意义
        */
        [DllImport(DLL_PATH, EntryPoint = "__GetWeight")]
        public static extern string __GetWeight();

        /*
         获取重量
         参数：
         	StringBuilder ret:返回重量数据并以逗号分割：
         返回值：	true:成功，ret返回重量数据
         			false:检测不到设备
         数据格式：	状态，正负号，数值，单位 如: S，-，0.300，kg
        返回数据说明：
         状态稳定S或者U    正负号正常“空格”或者负号“-”    单位固定返回kg
         1:需要判断对应秤体返回的状态是否是S或者U    如果第一个值不是S或者U这将此次数据丢弃
         2:正负号“-”  返回负重   所有数据都减去1才是实称重量
         3:单位固定返回kg 无其它单位
         如果发生异常返回结果   如：A,0,0.000,kg   此返回值说明出现了非常规的重量，无实际意义
        */
        [DllImport(DLL_PATH, EntryPoint = "__GetWeightEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool __GetWeightEx(StringBuilder ret);

        /// <summary>
        /// Returns a raw pointer, so the caller has to convert the text itself, for example with
        /// Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport(DLL_PATH, EntryPoint = "__GetUTF8", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr __GetUTF8();

        /// <summary>
        /// CharSet.Unicode marshals the StringBuilder as a wide-character buffer, unlike the Ansi
        /// declarations around it; the caller sets its capacity.
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Unicode, EntryPoint = "__GetUTF8EX", CallingConvention = CallingConvention.StdCall)]
        public static extern bool __GetUTF8EX(StringBuilder temp);

        /// <summary>
        /// Takes a string Id, like __Zero and __Tare, to which DjScale passes "1".
        /// </summary>
        [DllImport(DLL_PATH, EntryPoint = "__Weight")]
        public static extern bool __Weight(string Id);

        [DllImport(DLL_PATH, EntryPoint = "__SetUnitValue")]
        public static extern bool __SetUnitValue(UInt16 value, string Id);

        /*
         置零(用户串口模式会有效,其他模式下无效)
         string ID
         */
        [DllImport(DLL_PATH, EntryPoint = "__Zero")]
        public static extern bool __Zero(string Id);

        /*
         去除用户皮重
         string ID
         */
        [DllImport(DLL_PATH, EntryPoint = "__Tare")]
        public static extern bool __Tare(string Id);

        /// <summary>
        /// Registers a managed delegate under a function id; DjScale.open passes "IS1INFO" with an
        /// IS1Info delegate.
        /// </summary>
        [DllImport(DLL_PATH, EntryPoint = "__SetCallBackFunc")]
        public static extern void __SetCallBackFunc(string funcId, System.Delegate funcInfo);

        /*
         协议切换
         Value显示模块INT32 数值型：0标准，1扩展，2合肥
         */
        [DllImport(DLL_PATH, EntryPoint = "__ChangeProtocol")]
        public static extern bool __ChangeProtocol(UInt16 value);

        /*
         枚举USB设备
        */
        [DllImport(DLL_PATH, EntryPoint = "__EnumUsbDeviceStr")]
        public static extern bool __EnumUsbDeviceStr(ref StringBuilder devs);

        /*
        设置通讯模式
        STANDARD(华钦控制器,秤输出),USB(usb口通讯),USER(串口自定义通讯关闭秤输出)
        */
        [DllImport(DLL_PATH, EntryPoint = "__SetCommMode")]
        public static extern bool __SetCommMode(UInt16 iMode);

        /*
        设置HID设备字符串
        */
        [DllImport(DLL_PATH, EntryPoint = "__SetUsbDeviceStr")]
        public static extern bool __SetUsbDeviceStr(string sDev);

        /// <summary>
        /// Export named GetWeight without the double underscore, returning a raw pointer.
        /// </summary>
        [DllImport(DLL_PATH, EntryPoint = "GetWeight")]
        public extern static IntPtr GetWeight();

        //每200ms定时主动向秤发30s心跳包时返回秤实时重量;
        public delegate void IS1Info(string status, string sign, string Weight, string fUnit, int flag);

        //打开此回调时外部程序需要为IS1模式,外部程序会每100ms发送一次30S心跳包
        public delegate void SensorInfo(double NetWeight, double Tare, double Grossweight, int Mode, int DecimalDigit, int UnitChar, int OldAd, int FilterAd, int ZeroAd, int WeightAd, int flag);
    }

    public class DjScale : Scale
    {
        private DllClass.SensorInfo sendorinfo;
        /// <summary>
        /// Held in a field so the delegate handed to __SetCallBackFunc stays reachable as long as
        /// this scale object does.
        /// </summary>
        private DllClass.IS1Info is1Info;
        private Boolean mPause = false;
        private System.Timers.Timer staTimer;
        private Boolean mIsOpen = false;

        private ScaleWeighListener mListener;

        /// <summary>
        /// A separate import of SensorDll.dll's __GetWeight, declared as IntPtr so
        /// ActiveAcquirementWeight converts the text itself with PtrToStringAnsi.
        /// </summary>
        [DllImport("extend/scale/SensorDll.dll", EntryPoint = "__GetWeight")]
        private static extern IntPtr GetWeightPtr();

        private Boolean mIsKeep = false;

        /// <summary>
        /// Gate for DisplayIS1Info: the callback sets it true, and in callback mode only the timer
        /// clears it, so readings arriving within the same 200 ms tick are skipped.
        /// </summary>
        public Boolean canInvoke = false;

        public void open()
        {
            is1Info = DisplayIS1Info;
            // Read once per open; the timer lambda captures djChecked, so a changed setting takes
            // effect only on the next open.
            Boolean djChecked = Ride.module.setting.GlobalSetting.Get().DeviceSetting.IsShowDjChecked;
            if (!djChecked)
            {
                // A failed registration is only logged; open continues and the timer still starts
                // if the port opens.
                try
                {
                    DllClass.__SetCallBackFunc("IS1INFO", is1Info);
                }
                catch (Exception)
                {
                    LogHelper.Error("顶尖秤回调函数初始化失败");
                }
            }

            String port = GlobalSetting.Get().DeviceSetting.ScalePort;
            if (port.IsEmpty())
                port = "COM1";

            // If __Open throws, for example because the library file cannot be loaded, mIsOpen
            // stays false and no timer is started.
            try
            {
                mIsOpen = DllClass.__Open(port, this.GetBaudRate());
            }
            catch (Exception)
            {
                LogHelper.Error("顶尖秤打开失败");
            }

            LogHelper.Info(String.Format("顶尖秤Open：{0}", mIsOpen));
            if (mIsOpen)
            {
                // A previous timer is stopped before a new one replaces it.
                if (staTimer != null) staTimer.Stop();

                staTimer = new System.Timers.Timer(200);
                staTimer.Elapsed += (o, e) =>
                {
                    // Polling mode reads the weight on every tick; callback mode only reopens the
                    // canInvoke gate.
                    if (djChecked)
                    {
                        ActiveAcquirementWeight();
                    }
                    else
                    {
                        canInvoke = false;
                    }
                };
                staTimer.Start();
            }
            else
            {
                LogHelper.Warn("顶尖秤打开失败");
            }
        }

        /// <summary>
        /// Fixed at 9600; no baud setting is consulted.
        /// </summary>
        public int GetBaudRate()
        {
            return 9600;
        }

        public void openCashBox()
        {

        }

        /// <summary>
        /// Stops the timer first, so no poll calls into the library after __Close.
        /// </summary>
        public void close()
        {
            mIsOpen = false;

            if (staTimer != null) staTimer.Stop();

            DllClass.__Close();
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
        /// Tare sends the __Tare command.
        /// </summary>
        public void tare()
        {
            // The __Tare result is ignored; the new weight appears in later readings.
            DllClass.__Tare("1");
        }

        public void zero()
        {
            DllClass.__Zero("1");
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

        /// <summary>
        /// Matches the IS1Info delegate and is reached only through the registration in open.
        /// </summary>
        public void DisplayIS1Info(string status, string sign, string Weight, string fUnit, int flag)
        {
            // The first call after the timer clears canInvoke is processed and closes the gate;
            // later calls in the same tick return here.
            if (canInvoke) return;
            canInvoke = true;

            string statusStr = status;
            string AddSymbol = "";
            // Joins sign and value, so sign "-" and Weight "0.300" give "-0.300".
            string RealWeight = sign + Weight;

            // Checked after canInvoke is set, so a paused callback still uses up the tick's one
            // slot.
            if (mPause) return;

            // DecimalUtils.Trim(..., 4) yields a Single and the factor 1000 turns kilograms into
            // grams, so 0.3 becomes 300.
            Single finalW = DecimalUtils.Trim(RealWeight, 4) * 1000;
            mListener?.OnGet(finalW);
            // S sets the steady flag and fires OnKeep; any other status clears the flag, and only
            // U also fires OnFloating, so other codes produce OnGet alone.
            if (statusStr == "S")
            {
                mListener?.OnKeep(finalW);
                this.mIsKeep = true;
            }
            else
            {
                this.mIsKeep = false;
            }

            if (statusStr == "U")
                mListener?.OnFloating();
        }

        /// <summary>
        /// Called from the timer in polling mode; it expects comma-separated text with at least
        /// three fields: status, sign and value.
        /// </summary>
        public void ActiveAcquirementWeight()
        {
            String exweight = Marshal.PtrToStringAnsi(GetWeightPtr());
            if (exweight.IsEmpty()) return;
            // For "S,-,0.300,kg" the parts are S, -, 0.300 and kg, giving realW "-0.300"; a sign
            // field other than "-" adds nothing.
            string[] strWeidthMsg = exweight.Split(',');
            string status = strWeidthMsg[0]; //状态
            string AddSymbol = strWeidthMsg[1].NotEmpty() && strWeidthMsg[1].Equals("-") ? "-" : ""; //判断是否加
            string RealWeight = strWeidthMsg[2]; //返回实际重量

            string statusStr = status;
            string realW = AddSymbol + RealWeight;
            // Pause is checked after the native read, so a paused scale still polls the library
            // but reports nothing.
            if (mPause) return;


            Single finalW = DecimalUtils.Trim(realW, 4) * 1000;
            mListener?.OnGet(finalW);
            if (statusStr == "S")
            {
                mListener?.OnKeep(finalW);
                this.mIsKeep = true;
            }
            else
            {
                this.mIsKeep = false;
            }

            if (statusStr == "U")
                mListener?.OnFloating();
        }
    }

    /// <summary>
    /// Declarations for SensorDll.dll; DjScale opens, closes, zeroes, tares and registers its
    /// callback through this class.
    /// </summary>
    public class DllClass
    {
        /// <summary>
        /// Resolved the same way as DjDll64Bit's path; DjScale's own GetWeightPtr import names this
        /// file too.
        /// </summary>
        private const string DLL_PATH = "extend/scale/SensorDll.dll";
        /*
         打开称重模块
         int BaudRate:波特率  参看GetBaudRate函数
         string CommName:字符串 “com1   ；Com2 ；...com32”
         返回值；打开成功 返回：true
         */
        [DllImport(DLL_PATH, EntryPoint = "__Open", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern bool __Open(string CommName, int BaudRate);

        /*
         关闭称重模块
         无参数 
         返回值：关闭成功 返回：true
         */
        [DllImport(DLL_PATH, EntryPoint = "__Close")]
        public static extern bool __Close();

        /* 
          获取重量
          无参数
          返回值：
          数据格式：	状态，正负号，数值，单位 如: S，-，0.300，kg
          返回数据说明：
          状态稳定S或者U    正负号正常“空格”或者负号“-”    单位固定返回kg
          1:需要判断对应秤体返回的状态是否是S或者U    如果第一个值不是S或者U这将此次数据丢弃
          2:正负号“-”  返回负重   所有数据都减去1才是实称重量
          3:单位固定返回kg 无其它单位
          如果发生异常返回结果   如：A,0,0.000,kg   此返回值说明出现了非常规的重量，无实际意义
        */
        [DllImport(DLL_PATH, EntryPoint = "__GetWeight")]
        public static extern string __GetWeight();

        /*
         获取重量
         参数：
         	StringBuilder ret:返回重量数据并以逗号分割：
         返回值：	true:成功，ret返回重量数据
         			false:检测不到设备
         数据格式：	状态，正负号，数值，单位 如: S，-，0.300，kg
        返回数据说明：
         状态稳定S或者U    正负号正常“空格”或者负号“-”    单位固定返回kg
         1:需要判断对应秤体返回的状态是否是S或者U    如果第一个值不是S或者U这将此次数据丢弃
         2:正负号“-”  返回负重   所有数据都减去1才是实称重量
         3:单位固定返回kg 无其它单位
         如果发生异常返回结果   如：A,0,0.000,kg   此返回值说明出现了非常规的重量，无实际意义
        */
        [DllImport(DLL_PATH, EntryPoint = "__GetWeightEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool __GetWeightEx(StringBuilder ret);


        /// <summary>
        /// Pointer-returning export; the text has to be marshaled by the caller.
        /// </summary>
        [DllImport(DLL_PATH, EntryPoint = "__GetUTF8", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr __GetUTF8();


        [DllImport(DLL_PATH, CharSet = CharSet.Unicode, EntryPoint = "__GetUTF8EX", CallingConvention = CallingConvention.StdCall)]
        public static extern bool __GetUTF8EX(StringBuilder temp);


        [DllImport(DLL_PATH, EntryPoint = "__Weight")]
        public static extern bool __Weight(string Id);


        [DllImport(DLL_PATH, EntryPoint = "__SetUnitValue")]
        public static extern bool __SetUnitValue(UInt16 value, string Id);

        /*
         置零(用户串口模式会有效,其他模式下无效)
         string ID
         */
        [DllImport(DLL_PATH, EntryPoint = "__Zero")]
        public static extern bool __Zero(string Id);

        /*
         去除用户皮重
         string ID
         */
        [DllImport(DLL_PATH, EntryPoint = "__Tare")]
        public static extern bool __Tare(string Id);

        /// <summary>
        /// The delegate passed here has to stay alive while registered; DjScale keeps it in its
        /// is1Info field.
        /// </summary>
        [DllImport(DLL_PATH, EntryPoint = "__SetCallBackFunc")]
        public static extern void __SetCallBackFunc(string funcId, System.Delegate funcInfo);

        /*
         协议切换
         Value显示模块INT32 数值型：0标准，1扩展，2合肥
         */
        [DllImport(DLL_PATH, EntryPoint = "__ChangeProtocol")]
        public static extern bool __ChangeProtocol(UInt16 value);

        /*
         枚举USB设备
        */
        [DllImport(DLL_PATH, EntryPoint = "__EnumUsbDeviceStr")]
        public static extern bool __EnumUsbDeviceStr(ref StringBuilder devs);

        /*
        设置通讯模式
        STANDARD(华钦控制器,秤输出),USB(usb口通讯),USER(串口自定义通讯关闭秤输出)
        */
        [DllImport(DLL_PATH, EntryPoint = "__SetCommMode")]
        public static extern bool __SetCommMode(UInt16 iMode);

        /*
        设置HID设备字符串
        */
        [DllImport(DLL_PATH, EntryPoint = "__SetUsbDeviceStr")]
        public static extern bool __SetUsbDeviceStr(string sDev);


        /// <summary>
        /// Unprefixed GetWeight export returning a raw pointer; DjScale reads the weight through
        /// its own GetWeightPtr import.
        /// </summary>
        [DllImport(DLL_PATH, EntryPoint = "GetWeight")]
        public extern static IntPtr GetWeight();

        //每200ms定时主动向秤发30s心跳包时返回秤实时重量;
        public delegate void IS1Info(string status, string sign, string Weight, string fUnit, int flag);

        //打开此回调时外部程序需要为IS1模式,外部程序会每100ms发送一次30S心跳包
        public delegate void SensorInfo(double NetWeight, double Tare, double Grossweight, int Mode, int DecimalDigit, int UnitChar, int OldAd, int FilterAd, int ZeroAd, int WeightAd, int flag);
    }
}
