/*
 * Reads weights from a serial-port scale by polling. A 200 ms timer writes "P" and clears the
 * static unUsed flag. The next DataReceived event then queues one parsing task on TaskManager, and
 * that task sets the flag again so later events are ignored until the next tick. The task gathers
 * text until a "KG" marker and a control character have arrived, takes the latest value, converts
 * kilograms to grams and reports it to the listener. A reading counts as steady when it equals the
 * previous one, and because the port, listener, flag and parse state are static, all instances
 * share them.
 */
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.util;
using Ride.view;
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Timers;
using static Ride.util.DecimalUtils;
using static Ride.util.StringExtensions;

namespace Ride.hardware.scale.dh
{
    public class DHFiveScale : Scale
    {
        /// <summary>
        /// Set only from SerialPort.IsOpen after a successful Open, cleared by close, and returned
        /// by isRunning.
        /// </summary>
        private Boolean mIsOpen = false;
        /// <summary>
        /// While true the timer still sends polls but leaves unUsed set, so replies are dropped
        /// without reaching the listener.
        /// </summary>
        private Boolean mPause;
        private System.Timers.Timer staTimer;
        /// <summary>
        /// Static, so setListener on any instance replaces the listener for every instance; destroy
        /// clears it.
        /// </summary>
        private static ScaleWeighListener mListener;
        /// <summary>
        /// True when the last accepted reading equalled the previous one within 0.0001 grams.
        /// </summary>
        private static Boolean mIsKeep;

        /// <summary>
        /// Static so the static DataReceived handler and the timer use the same port; a second open
        /// replaces it.
        /// </summary>
        private static SerialPort serialPort;

        public void open()
        {
            String _comPort = GlobalSetting.Get().DeviceSetting.ScalePort;
            if (_comPort.IsEmpty())
                _comPort = "COM1";

            // Uses the configured baud rate (9600 when unset) with 8 data bits, no parity and one
            // stop bit.
            serialPort = new SerialPort(_comPort, this.GetBaudRate())
            {
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One
            };
            // If Open throws, mIsOpen stays false and the next block neither hooks DataReceived
            // nor starts polling.
            try
            {
                serialPort.Open();

                mIsOpen = serialPort.IsOpen;

            }
            catch (Exception exp)
            {
                LogHelper.Error(exp, "大华通讯称打开串口失败");
            }

            try
            {
                if (mIsOpen)
                {
                    serialPort.DataReceived += SerialPort_DataReceived;

                    // An earlier timer is stopped before it is replaced, so a repeated open does
                    // not leave two pollers writing to the port.
                    if (staTimer != null) staTimer.Stop();

                    staTimer = new System.Timers.Timer(200);
                    staTimer.Elapsed += (o, e) =>
                    {

                        // Each poll, unless paused, re-arms unUsed so the next DataReceived event is
                        // processed.
                        serialPort.WriteLine("P");
                        if (!mPause) unUsed = false;
                    };
                    staTimer.Start();

                }
            }
            catch (Exception exp)
            {
                LogHelper.Error(exp, "大华通讯称接收处理事件异常");
            }

            LogHelper.Info(String.Format("大华串口打开：{0}", mIsOpen));
        }

        /// <summary>
        /// Collects decoded text across reads until a frame with "KG" arrives; it is cleared after
        /// each parsed frame.
        /// </summary>
        private static StringBuilder receivedDataBuffer = new StringBuilder();
        /// <summary>
        /// Last reading in grams, compared with each new reading to choose between OnKeep and
        /// OnFloating.
        /// </summary>
        private static Single FirstResult = 0f;
        private static string[] separators = { "KG" };
        /// <summary>
        /// Starts true so nothing is processed before the first timer tick; the queued task sets it
        /// back to true as its first step.
        /// </summary>
        private static Boolean unUsed = true;

        private static void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (unUsed) return;

            // Parsing is queued to TaskManager with "DAHUA" and 50 as arguments, so the event
            // handler itself returns at once.
            TaskManager.Get().Add2Stack(new SimpleTask(() =>
            {
                unUsed = true;

                SerialPort serialPort = (SerialPort)sender;
                // Reads only the bytes available now; a frame split over several events is joined
                // in receivedDataBuffer.
                int bytesToRead = serialPort.BytesToRead;
                byte[] data = new byte[bytesToRead];
                serialPort.Read(data, 0, bytesToRead);

                string receivedData = Encoding.UTF8.GetString(data);

                receivedDataBuffer.Append(receivedData);
                string receivedContent = receivedDataBuffer.ToString();
                // Without a "KG" marker the buffer is kept, so the rest of the frame can be
                // appended after a later poll.
                if (!receivedContent.Contains("KG")) return;

                // Keeps only control characters; an empty result means no line terminator has
                // arrived yet, so the frame is treated as incomplete and kept.
                string validContent = new string((from c in receivedContent
                                                  where char.IsControl(c)
                                                  select c).ToArray());
                if (validContent.IsEmpty()) return;
                // For the buffer "0.500KG\r\n1.250KG\r\n" the split gives three parts, and index 1
                // is "\r\n1.250"; for "1.250KG" alone it gives two parts and index 0 is used.
                string[] receivedContentArray = receivedContent.Split(separators, StringSplitOptions.None);
                // Takes the segment that ends at the last "KG" marker: the line end of any earlier
                // frame, then the latest weight.
                string weight = receivedContentArray.Length > 1 ? receivedContentArray[receivedContentArray.Length - 2]
                    : receivedContentArray[0];
                // Clearing the buffer and discarding both port buffers drops partial or stale data
                // before the next poll.
                receivedDataBuffer.Clear();

                serialPort.DiscardOutBuffer();
                serialPort.DiscardInBuffer();

                weight = new string((from c in weight
                                     where !char.IsControl(c)
                                     select c).ToArray());
                weight = weight.Replace("\t", "");
                weight = weight.Replace("\n", "");
                weight = weight.Replace("\r", "");
                weight = weight.Replace(" ", "");
                weight = weight.Replace("KG", "");
                String str = weight;
                if (str.IsEmpty())
                    return;

                str = new string((from c in str
                                  where !char.IsControl(c)
                                  select c).ToArray());

                // Trim(5) turns the cleaned text into a Single, and the factor 1000 converts
                // kilograms to grams, so a parsed 1.25 becomes 1250.
                Single trimW = str.Trim(5);

                Single finalW = trimW * 1000;

                // Values above 15000 grams are discarded without any listener call.
                if (finalW > 15000)
                    return;

                mListener?.OnGet(finalW);
                // Stability needs two equal readings in a row: 1250 then 1250 gives OnFloating on
                // the first and OnKeep on the second.
                if (Math.Abs(FirstResult - finalW) > 0.0001)
                {
                    FirstResult = finalW;
                    mIsKeep = false;

                    mListener?.OnFloating();
                }
                else
                {
                    mListener?.OnKeep(finalW);
                    mIsKeep = true;
                }
            }), "DAHUA", 50);
        }

        public int GetBaudRate()
        {
            String exRate = GlobalSetting.Get().DeviceSetting.EleScaleRate;
            // An empty EleScaleRate setting means 9600; otherwise the text is parsed with
            // ParseInt.
            return exRate.IsEmpty() ? 9600 : exRate.ParseInt();
        }

        public void openCashBox()
        {

        }

        /// <summary>
        /// Stops polling before detaching the handler and closing the port; serialPort must have
        /// been created by open first.
        /// </summary>
        public void close()
        {
            mIsOpen = false;

            if (staTimer != null) staTimer.Stop();

            serialPort.DataReceived -= SerialPort_DataReceived;
            serialPort.Close();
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
            mListener = listener;
        }

        /// <summary>
        /// 去皮 清零
        /// </summary>
        public void tare()
        {
            // The null-conditional call sends nothing before open; the command is written as a
            // line, like the "P" poll.
            serialPort?.WriteLine("<TK>HT");
        }

        /// <summary>
        /// 置零
        /// </summary>
        public void zero()
        {
            serialPort?.WriteLine("<ZK>HT");
        }

        public Boolean isWeighKeep()
        {
            return mIsKeep;
        }

        public void resetWeighKeep()
        {
        }

        public Boolean isRunning()
        {
            return mIsOpen;
        }
    }
}
