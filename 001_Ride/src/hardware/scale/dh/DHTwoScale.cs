/*
 * Reads weight text from a serial scale and passes it to a listener. open configures the port from
 * settings, defaulting to COM1 and 9600 baud, 8N1. After a successful open it hooks the data
 * handler and starts a 200 ms timer that writes a line and, unless paused, clears the unUsed gate.
 * Each queued task collects text until a newline is present, then takes the last non-blank piece
 * and parses it whole as the weight. Listener, port, text buffer, gate and last reading are static
 * and shared by every instance.
 */
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.util;
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using WebSocketSharp;

namespace Ride.hardware.scale.dh
{
    /// <summary>
    /// 大华电子称操作类
    /// 实现Scale接口
    /// 对电子称进行管理、初始化、操作
    /// </summary>
    public class DHTwoScale : Scale
    {
        private bool mIsOpen = false;

        private bool mPause = false;

        /// <summary>
        /// 定时发送状态
        /// </summary>
        private System.Timers.Timer staTimer;

        private static StringBuilder receivedDataBuffer = new StringBuilder();

        private static ScaleWeighListener mListener;
        private static bool mIsKeep;
        private static float FirstResult = 0.0F;

        /// <summary>
        /// While true, data events return immediately; more than one event can queue a task before
        /// the first queued task sets it again.
        /// </summary>
        private static bool unUsed = true;

        private static SerialPort serialPort;

        /// <summary>
        /// 打开串口
        /// </summary>
        public void open()
        {
            string ScalePort = GlobalSetting.Get().DeviceSetting.ScalePort;
            if (ScalePort.IsEmpty()) ScalePort = "COM1";
            serialPort = new SerialPort(ScalePort, GetBaudRate())
            {
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One
            };

            try
            {
                serialPort.Open();
                // Set once Open returns without throwing; if Open throws, mIsOpen keeps its old
                // value and no handler or timer is attached.
                mIsOpen = true;
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "大华通讯称打开串口失败");
            }

            try
            {
                if (mIsOpen)
                {
                    serialPort.DataReceived += SerialPort_DataReceived;//处理串口数据回调事件

                    //创建一个定时器用于接收数据使用，因为大华电子称接收有时候未及时刷新电子称屏幕，只有LED刷新后立刻重量才会读取，所以通过定时来处理
                    staTimer?.Stop();
                    staTimer = new System.Timers.Timer(200);
                    // Each tick writes a line to the scale and then, unless paused, allows the next
                    // DataReceived to be handled.
                    staTimer.Elapsed += delegate
                    {
                        serialPort.WriteLine("Heartbeat");
                        if (!mPause) unUsed = false;
                    };
                    staTimer.Start();
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "大华通讯称接收处理事件异常");
            }

            LogHelper.Info($"大华串口打开：{mIsOpen}");
        }
        private static void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (unUsed) return;

            TaskManager.Get().Add2Stack(new SimpleTask(() =>
            {
                // Set before reading, so later events are ignored until the next tick.
                unUsed = true;
                SerialPort sp = (SerialPort)sender;

                int bytesToRead = sp.BytesToRead;

                byte[] buffer = new byte[bytesToRead];

                sp.Read(buffer, 0, bytesToRead);
                string receivedData = System.Text.Encoding.UTF8.GetString(buffer);

                receivedDataBuffer.Append(receivedData);
                // Text without any newline is kept and extended on a later pass.
                if (!receivedDataBuffer.ToString().Contains("\n"))
                {
                    return;
                }
                string bufferStr = receivedDataBuffer.ToString();
                // Cleared together with both port buffers, so unsent output and bytes arriving
                // after the read are dropped.
                receivedDataBuffer.Clear();
                sp.DiscardOutBuffer();
                sp.DiscardInBuffer();
                // E.g. "1.25\r\n1.30\r\n" splits to "1.25", "1.30", "" and keeps "1.30";
                // "1.25\n1.3" keeps "1.3", so text after the last newline can be used.
                string[] strings = bufferStr.Split(new string[] { "\n", "\r\n" }, StringSplitOptions.None);
                // Keeps only the last non-blank piece of the split text.
                bufferStr = strings.LastOrDefault(s => !string.IsNullOrWhiteSpace(s)) ?? "";

                bufferStr = bufferStr.Replace("\t", "");
                bufferStr = bufferStr.Replace("\n", "");
                bufferStr = bufferStr.Replace("\r", "");
                bufferStr = bufferStr.Replace(" ", "");
                string testA = bufferStr;
                if (testA.IsEmpty()) return;

                int length = testA.Length;
                // At least four characters are required, and the whole stripped string, not a
                // prefix, is parsed.
                if (length < 4) return;


                float itemOne = DecimalUtils.Trim(testA, 5); //重量转换成数值型
                // Values above 15000 are discarded before OnGet and FirstResult is not updated.
                if (itemOne > 15000) return;

                mListener?.OnGet(itemOne);

                // A repeat of the previous value counts as stable and a change counts as floating.
                // mIsKeep is cleared when the value changes.
                if (Math.Abs(FirstResult - itemOne) > 0.0001)
                {
                    // E.g. 2.00, 2.00, 2.10 gives floating, keep, floating, and FirstResult ends
                    // at 2.10.
                    FirstResult = itemOne;
                    mIsKeep = false;
                    mListener?.OnFloating();
                }
                else
                {
                    mListener?.OnKeep(itemOne);
                    mIsKeep = true;
                }

            }), "DAHUA", 50);

        }



        public int GetBaudRate()
        {
            string EleScaleRate = GlobalSetting.Get().DeviceSetting.EleScaleRate;
            return EleScaleRate.IsEmpty() ? 9600 : EleScaleRate.ParseInt();
        }



        #region Scale接口实现


        /// <summary>
        /// 打开钱箱，未实现
        /// </summary>
        public void openCashBox() { }

        /// <summary>
        /// 停止定时器，关闭串口
        /// </summary>
        public void close()
        {
            mIsOpen = false;
            staTimer?.Stop();
            // The handler is detached before the port closes; close failures are logged, not
            // thrown.
            serialPort.DataReceived -= SerialPort_DataReceived;
            try
            {
                serialPort.Close();
                serialPort.Dispose();
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "关闭串口失败");
            }
        }

        /// <summary>
        /// 重置，未实现
        /// </summary>
        public void reset() { }

        /// <summary>
        /// 销毁
        /// 调用close()，移除监听
        /// </summary>
        public void destroy()
        {
            close();
            mListener = null;
        }

        /// <summary>
        /// 暂停监听
        /// </summary>
        public void pause()
        {
            // Only stops ticks from clearing the gate; heartbeat writes continue, and a gate
            // already cleared may allow one read.
            mPause = true;
        }

        /// <summary>
        /// 继续重量监听
        /// </summary>
        public void @continue()
        {
            mPause = false;
        }

        /// <summary>
        /// 设置重量监听
        /// </summary>
        public void setListener(ScaleWeighListener listener)
        {
            mListener = listener;
        }

        public void tare()
        {
            // Tare and zero write to the port regardless of pause, and do nothing before open has
            // created a port.
            serialPort?.WriteLine("<TK>HT");
        }

        public void zero()
        {
            serialPort?.WriteLine("<ZK>HT");
        }

        public bool isWeighKeep()
        {
            return mIsKeep;
        }

        public void resetWeighKeep() { }

        public bool isRunning()
        {
            return mIsOpen;
        }

        #endregion
    }
}
