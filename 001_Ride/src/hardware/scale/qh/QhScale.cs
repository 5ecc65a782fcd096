/*
 * Implements Scale for a device on a serial port, using QhDll only to decode incoming bytes and to
 * build command bytes. open initialises the library and opens the configured port, defaulting to
 * COM2 at 9600 baud. It then subscribes to received data. Each accepted chunk is decoded into
 * semicolon-separated fields. The net weight goes to the listener multiplied by 1000, and the
 * stability flag chooses between OnKeep and OnFloating. A 200 ms timer only clears the canInvoke
 * gate, so about one chunk per interval is processed and the rest are dropped. zero and tare write
 * library-built command bytes back to the same port.
 */
using Ride.hardware.scale;
using Ride.module.setting;
using Ride.util;
using System;
using System.Text;
using System.Timers;

namespace Ride.hardware.scale.qh
{
    public class QhScale : Scale
    {
        private bool mIsOpen = false;
        private bool mPause;//是否暂停
        private ScaleWeighListener mListener;
        //保持
        private bool mIsKeep;
        private Timer staTimer;

        public void open()
        {
            if (mIsOpen)
                return;
            try
            {
                // A failure here is only logged. The port is still opened, and decoding later goes
                // through the same library.
                QhDll.initLib(1);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "初始化七华协议异常");
            }
            var devicePort = GlobalSetting.Get().DeviceSetting.ScalePort; 
            if (devicePort.IsEmpty())
            {
                devicePort = "COM2";
            }


            // The port is opened by name, then SetPort reapplies settings to sp.PortIndex with 8
            // data bits, 1 stop bit and no parity. mIsOpen is read from the port afterwards.
            sp.Open(devicePort);
            sp.OnReceiveData += sp_OnReceiveData;
            sp.SetPort(sp.PortIndex, GetBaudRate(), DataBits.Eight, StopBits.One, Parity.None);
            mIsOpen = sp.IsOpen;

            LogHelper.Info($"七华秤Open：{mIsOpen}");

            if (mIsOpen)
            {
                // Stops any timer left from an earlier open before replacing it.
                staTimer?.Stop();
                staTimer = new Timer(200);
                // A tick requests nothing from the device. Readings arrive only through
                // sp_OnReceiveData; the tick just reopens the gate.
                staTimer.Elapsed += (o, e) => { canInvoke = false; };
                staTimer.Start();
            }
            else
            {
                LogHelper.Warn("七华秤打开失败");
            }
        }


        public int GetBaudRate()
        {
            var eleScaleRate = GlobalSetting.Get().DeviceSetting.EleScaleRate;
            // An empty setting gives 9600 baud.
            return eleScaleRate.IsEmpty() ? 9600 : eleScaleRate.ParseInt();   
        }




        /// <summary>
        /// Set by the handler when it accepts a chunk and cleared by each timer tick. While it is
        /// true, incoming data is dropped.
        /// </summary>
        bool canInvoke = false;
        /// <summary>
        /// Created with the instance and reused across open and close.
        /// </summary>
        SerialPortManger sp = new SerialPortManger();
        /// <summary>
        /// Scratch buffer for the decoded ASCII text, shared by both parse methods without locking.
        /// </summary>
        readonly byte[] recv_buff = new byte[128];

        public void sp_OnReceiveData(byte[] data)
        {
            // The gate is taken before decoding, so a chunk that fails to decode still blocks the
            // rest until the next tick.
            if (canInvoke || mPause) return;
            canInvoke = true;
            int i = 0, j = 0;
            WeightMessage m_kg = new WeightMessage();
            // A positive return is the number of decoded bytes written into recv_buff. An empty
            // data array makes data[0] throw IndexOutOfRangeException.
            i = QhDll.paraseWeight(ref data[0], data.Length, ref recv_buff[0]);
            if (i > 0)
            {
                string str = System.Text.Encoding.ASCII.GetString(recv_buff, 0, i);
                string[] s = str.Split(';');
                j = 0;
                // Fields are assigned by position: tare, net, unit, zero flag, gross flag,
                // stability flag. Extra fields are ignored, and missing ones stay null, in which
                // case NetWeight throws below.
                foreach (string ss in s)
                {
                    switch (j)
                    {
                        case 0: m_kg.Tare = ss; break;
                        case 1: m_kg.Net = ss; break;
                        case 2: m_kg.Unit = ss; break;
                        case 3: m_kg.Zero_flag = ss; break;
                        case 4: m_kg.Gross_flag = ss; break;
                        case 5: m_kg.Stab_flag = ss; break;
                        default: break;
                    }
                    ++j;
                }
                // NetWeight drops the first character of the net field before trimming to 3 places
                // and multiplying by 1000.
                mListener?.OnGet(DecimalUtils.Trim(m_kg.NetWeight, 3) * 1000);
                // "S" reports the weight as kept and sets mIsKeep. "N" reports floating and
                // clears mIsKeep. Any other flag clears mIsKeep without notifying.
                switch (m_kg.Stab_flag)
                {
                    case "S": mListener?.OnKeep(DecimalUtils.Trim(m_kg.NetWeight, 3) * 1000); mIsKeep = true; break;
                    case "N": mListener?.OnFloating(); mIsKeep = false; break;
                    default:
                        mIsKeep = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Decodes like sp_OnReceiveData but skips the gate and the pause check, and expects no
        /// leading tare field: the order is net, unit, zero, gross, stability. Here an "N" flag
        /// calls OnFloating but leaves mIsKeep as it was.
        /// </summary>
        private void ParseRecvWeight(byte[] data)
        {
            int i = 0, j = 0;
            WeightMessage m_kg = new WeightMessage();
            i = QhDll.paraseWeight(ref data[0], data.Length, ref recv_buff[0]);
            if (i > 0)
            {
                string str = System.Text.Encoding.ASCII.GetString(recv_buff, 0, i);
                string[] s = str.Split(';');
                j = 0;
                foreach (string ss in s)
                {
                    switch (j)
                    {
                        case 0: m_kg.Net = ss; break;
                        case 1: m_kg.Unit = ss; break;
                        case 2: m_kg.Zero_flag = ss; break;
                        case 3: m_kg.Gross_flag = ss; break;
                        case 4: m_kg.Stab_flag = ss; break;
                        default: break;
                    }
                    ++j;
                }
                mListener?.OnGet(DecimalUtils.Trim(m_kg.NetWeight, 3) * 1000);
                switch (m_kg.Stab_flag)
                {
                    case "S": mListener?.OnKeep(DecimalUtils.Trim(m_kg.NetWeight, 3) * 1000); mIsKeep = true; break;
                    case "N": mListener?.OnFloating(); break;
                    default:
                        mIsKeep = false;
                        break;
                }
            }
        }

        //开钱箱
        public void openCashBox()
        {

        }
        //关闭天平
        public void close()
        {
            // Stops the gate timer and closes the port. Clearing mIsOpen allows open to run again.
            mIsOpen = false;
            staTimer?.Stop();
            sp.Close();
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
            RemoveTare();

        }
        //置零
        public void zero()
        {
            byte[] addr = new byte[10];
            // The library writes the zero command into a 10-byte scratch array and returns its
            // length, and only that many bytes are sent. A negative count makes the allocation
            // throw, and a count over 10 makes Array.Copy throw.
            int cnt = QhDll.getKeyZero(ref addr[0], addr.Length);
            byte[] buf = new byte[cnt];
            Array.Copy(addr, buf, cnt);
            sp.Write(sp.PortIndex, buf);
        }
        //窗口是否保持
        public bool isWeighKeep()
        {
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

        private  void RemoveTare()
        {
            byte[] addr = new byte[10];
            // Same pattern as zero, with the tare command from getKeyTare.
            int cnt = QhDll.getKeyTare(ref addr[0], addr.Length);
            byte[] buf = new byte[cnt];
            Array.Copy(addr, buf, cnt);
            sp.Write(sp.PortIndex, buf);
        }
    }

}
