/*
 * Implements Scale for a device reached through LFDll. open reads the port and baud rate from the
 * global device settings and initialises the native library. Only if that returns 0xF0 does it
 * start a 200 ms timer whose callback polls the current reading. Each successful poll splits the
 * returned text into a status character and a weight field, then passes the weight to the listener
 * multiplied by 1000. It also reports the weight as kept when the status is '1'. pause and
 * continue gate polling without stopping the timer, close stops the timer, and destroy also drops
 * the listener.
 */
using Ride.hardware.scale;
using Ride.module.setting;
using Ride.util;
using System;
using System.Linq;
using System.Timers;

namespace Ride.hardware.scale.lf
{
    public class LFScale : Scale
    {
        private bool mIsOpen = false;
        /// <summary>
        /// Success status returned by init_escale and read_standard. Both open and GetScale compare
        /// against it.
        /// </summary>
        int HS_OK = 0xF0;
        int HS_ERROR = 0xFF;

        /// <summary>
        /// Set by pause. While it is true, each timer tick returns before calling the device.
        /// </summary>
        private bool mPause;//是否暂停
        /// <summary>
        /// May be null. Every notification goes through ?. so readings without a listener are
        /// simply discarded.
        /// </summary>
        private ScaleWeighListener mListener;
        //保持
        private bool mIsKeep;
        /// <summary>
        /// Created only after a successful open; close stops it.
        /// </summary>
        private Timer staTimer;


        public void open()
        {
            // After a failed open, mIsOpen stays false, so open can be called again to retry.
            if (mIsOpen)
                return;
            // An empty setting falls back to COM3. The number is taken by stripping "COM", so
            // "COM5" gives 5. Any value that leaves non-digits makes int.Parse throw out of open,
            // since this happens outside the try block.
            var devicePort = GlobalSetting.Get().DeviceSetting.ScalePort; 
            if (devicePort.IsEmpty())
                devicePort = "COM3";
            int nPort = int.Parse(devicePort.Replace("COM", "").Trim());
            int openRes = -1;
            try
            {
                // A load or call failure is only logged and leaves openRes at -1, so the scale
                // counts as not open.
                openRes = LFDll.init_escale(nPort, GetBaudRate());
            }catch(Exception ex)
            {
                LogHelper.Error(ex, "初始化龙飞协议异常");
            }

            mIsOpen = openRes == HS_OK;

            LogHelper.Info($"龙飞秤Open：{mIsOpen}");

            if (mIsOpen)
            {
                // Elapsed is raised on thread-pool threads, so GetScale and the listener callbacks
                // run off the caller's thread, and a slow read can overlap the next tick.
                staTimer = new Timer(200); //200ms 读取重量
                staTimer.Elapsed += (o, e) =>
                {
                    GetScale();
                };
                staTimer.Start();
            }
            else
            {
                LogHelper.Warn("龙飞秤打开失败");
            }
        }

        private int GetBaudRate()
        {
            var eleScaleRate = GlobalSetting.Get().DeviceSetting.EleScaleRate; 
            // An empty setting gives 115200 baud; otherwise the stored text is parsed.
            return eleScaleRate.IsEmpty() ? 115200 : eleScaleRate.ParseInt();   
        }

        //开钱箱
        public void openCashBox()
        {
            LFDll.OpenCashDrawerEx();
        }

        //关闭天平
        public void close()
        {
            mIsOpen = false;
            // Clearing mIsOpen lets a later open reinitialise the library and create a new timer.
            staTimer?.Stop();
        }
        //复位天平
        public void reset()
        {

        }
        //销毁天平
        public void destroy()
        {
            close();
            mListener = null;
        }
        //暂停天平
        public void pause()
        {
            mPause = true;
        }
        //继续天平
        public void @continue()
        {
            mPause = false;
        }
        //设置监听
        public void setListener(ScaleWeighListener listener)
        {
            mListener = listener;
        }
        //去皮
        public void tare()
        {
            // Gets a fresh 256-capacity buffer, whose contents are never read back; only the
            // status is logged.
            var res = LFDll.send_tare(CreatStringBuilder());

            LogHelper.Info("龙飞称去皮结果：" + res.ToString());


        }
        //置零
        public void zero()
        {
          var res = LFDll.send_zero();
            LogHelper.Info("龙飞称去皮结果：" + res.ToString());

        }
        //窗口是否保持
        public bool isWeighKeep()
        {
            // Reflects the last successful poll. Neither pause nor close resets it.
            return mIsKeep;
        }

        public void resetWeighKeep()
        {
        }
        //重量检测是否正在运行
        public bool isRunning()
        {
            return mIsOpen;
        }

        /// <summary>
        /// The capacity sets how many characters the native side may write when the StringBuilder
        /// is marshalled as a char buffer.
        /// </summary>
        private System.Text.StringBuilder CreatStringBuilder(int size = 256)
        {
            return new System.Text.StringBuilder(size);
        }

        private void GetScale()
        {
            if (mPause)
                return;
            var sb = CreatStringBuilder();
            var res = LFDll.read_standard(sb);
            // A failed read leaves mIsKeep and the listener untouched.
            if (res != HS_OK)
                return;  
            var result = sb.ToString();
            // Needs a status character plus a 7-character weight field, and characters past the
            // eighth are ignored. For example, "1002.500" gives status "1" and weight text
            // "002.500". That text is passed to DecimalUtils.Trim with 3, and the result is
            // multiplied by 1000.
            if (!result.NotEmpty() || result.Length < 8)
                return;
            var first = result.First().ToString();
            var weight = result.Substring(1, 7);

            // OnGet fires for every valid reading, before any OnKeep.
            mListener?.OnGet(DecimalUtils.Trim(weight, 3) * 1000);
            switch (first)
            {
                // Only status "1" counts as stable: it repeats the value through OnKeep and sets
                // mIsKeep. Any other status clears mIsKeep without calling OnFloating.
                case "1": mListener?.OnKeep(DecimalUtils.Trim(weight, 3) * 1000); mIsKeep = true; break;
                default:
                    mIsKeep = false;
                    break;
            }
        }
    }
}
