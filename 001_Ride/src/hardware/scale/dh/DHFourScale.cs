/*
 * Reads weight from a serial scale and reports it to a listener. open builds the port from device
 * settings, falling back to COM1 and 9600 baud with 8 data bits, no parity and one stop bit. Once
 * the port is open, open subscribes SerialPort_DataReceived and starts a 200 ms timer. Each tick
 * writes a line and, unless paused, clears the unUsed gate; the handler queues work only while
 * that gate is clear, and the queued task reads one 22-byte frame and turns its first five
 * characters into a weight. The listener, port, gate, last reading and stability flag are static,
 * so every instance shares them.
 */
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.util;
using System;
using System.IO.Ports;
using System.Text;
using System.Timers;
using WebSocketSharp;

namespace Ride.hardware.scale.dh
{
    /// <summary>
    /// 大华电子称操作类
    /// 实现Scale接口
    /// 对电子称进行管理、初始化、操作
    /// </summary>
    public class DHFourScale : Scale
    {
        private bool mIsOpen = false;

        private bool mPause = false;

        /// <summary>
        /// 定时发送状态
        /// </summary>
        private System.Timers.Timer staTimer;

        private static StringBuilder receivedDataBuffer = new StringBuilder();

        /// <summary>
        /// Static, so setListener or destroy on any instance changes the listener for all of them.
        /// </summary>
        private static ScaleWeighListener mListener;
        private static bool mIsKeep;
        /// <summary>
        /// Previous handled weight; starting at 0 means a first reading of 0 is reported as keep
        /// and any other first reading as floating.
        /// </summary>
        private static float FirstResult = 0.0F;

        /// <summary>
        /// Gate between timer and handler: while it is true, DataReceived events are ignored.
        /// Several events can each queue a task before the first queued task sets it back.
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
                // If Open throws, mIsOpen keeps its previous value and neither the handler nor the
                // timer is set up.
                mIsOpen = serialPort.IsOpen;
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
                    // DataReceived to be handled, so reads follow these writes.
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
                // Set first, so events that arrive while this task runs are dropped until the next
                // tick.
                unUsed = true;
                SerialPort sp = (SerialPort)sender;

                int bytesToRead = sp.BytesToRead;

                // With fewer than 22 bytes nothing is read, so those bytes stay in the port and
                // are read together with later data.
                if (bytesToRead < 22) return;

                byte[] buffer = new byte[bytesToRead];

                sp.Read(buffer, 0, bytesToRead);

                if (bytesToRead > 22)
                {        //把多余的数据去掉
                    try
                    {
                        int newIndex = 0;
                        // Finds the first LF followed by CR that still has a byte after it, and
                        // starts the frame just past that pair; e.g. 30 bytes with LF at 5 and CR
                        // at 6 give newIndex 7 and use bytes 7 to 28. With no such pair, newIndex
                        // stays 0 and the first 22 bytes are used.
                        for (int i = 0; i < bytesToRead - 1; i++)
                        {
                            byte by1 = buffer[i];
                            //判断是否是非固定字节
                            if (Check0A(by1) && i < (bytesToRead - 2))
                            {
                                byte by2 = buffer[i + 1];
                                if (Check0D(by2))
                                {
                                    newIndex = i + 2;
                                    break;
                                }
                            }
                        }
                        // If fewer than 22 bytes follow the marker, SubArray returns an empty
                        // array and the read is dropped below.
                        buffer = buffer.SubArray(newIndex, 22);
                    }
                    catch (Exception) { }
                }

                // If the trimming above threw, the catch leaves the whole read buffer, and that is
                // what gets decoded.
                string bufferStr = System.Text.Encoding.UTF8.GetString(buffer);

                bufferStr = bufferStr.Replace("\t", "");
                bufferStr = bufferStr.Replace("\n", "");
                bufferStr = bufferStr.Replace("\r", "");
                bufferStr = bufferStr.Replace(" ", "");
                string testA = bufferStr;
                if (testA.IsEmpty()) return;

                int length = testA.Length;
                if (length < 5) return;
                // Only the first five characters left after whitespace removal are parsed, e.g. "
                // 1.250" becomes "1.250".
                testA = testA.Substring(0, 5);
                float itemOne = DecimalUtils.Trim(testA, 5); //重量转换成数值型
                // Readings above 15000 are dropped before OnGet and leave FirstResult unchanged.
                if (itemOne > 15000) return;

                mListener?.OnGet(itemOne);

                // Stable means the same value as the previous handled reading: a change reports
                // floating and stores the new value, and a repeat reports keep. mIsKeep follows
                // the same state.
                if (Math.Abs(FirstResult - itemOne) > 0.0001)
                {
                    // E.g. 1.25 then 1.25 gives floating, then keep; a following 1.30 gives
                    // floating again and stores 1.30.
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

        private static bool Check0A(byte by)
        {
            return by == 0x0A;
        }

        private static bool Check0D(byte by)
        {
            return by == 0x0D;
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
            // The handler is removed before the port closes; errors from Close or Dispose are
            // logged rather than thrown.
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
            // Pausing only stops ticks from clearing the gate; the timer keeps writing to the
            // port, and a gate already cleared can still let one read through.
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
            // Tare and zero write straight to the port, unaffected by pause or the timer, and do
            // nothing before the first open has created a port.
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
