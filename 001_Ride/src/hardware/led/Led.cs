/*
 * Sends text to an LED display on a serial port. The constructor only stores the port settings.
 * Each Display call opens a new SerialPort, writes a form feed, a three-byte mode command that
 * carries the ShowType value, and the text when there is any, then closes the port. Errors are
 * logged as warnings, and the finally block closes the port if it is still open. Only after a
 * failed display does it run a full garbage collection and wait for pending finalizers.
 */
using System;
using System.IO.Ports;
using Ride.util;
namespace Ride.hardware.led
{
    public class Led
    {
        /// <summary>
        /// Only the ShowType property reads or writes this field; Display takes its mode as a
        /// parameter instead.
        /// </summary>
        private ShowType _showType;
        public string spPortName;
        private int spBaudRate;
        private StopBits spStopBits;
        private int spDataBits;

        public ShowType ShowType
        {
            get { return _showType; }
            set { _showType = value; }
        }

        public Led(string _spPortName, int _spBaudRate, string _spStopBits, int _spDataBits)
        {
            spBaudRate = _spBaudRate;
            spDataBits = _spDataBits;
            spPortName = _spPortName;
            // The stop bits arrive as text and must parse to a StopBits value, or the constructor
            // throws; LedUtils passes StopBits.One.ToString().
            spStopBits = (StopBits)Enum.Parse(typeof(StopBits), _spStopBits);
        }

        public void Display(string data, ShowType type)
        {
            bool bFailed = false;
            SerialPort serialPortObj = new SerialPort();
            try
            {
                serialPortObj.PortName = spPortName;
                serialPortObj.BaudRate = spBaudRate;
                serialPortObj.StopBits = spStopBits;
                serialPortObj.DataBits = spDataBits;
                serialPortObj.Open();
                serialPortObj.WriteLine('\f'.ToString());
                // The third byte is the ShowType value cast to byte, so its underlying value must
                // fit in 0–255.
                serialPortObj.Write(new byte[] { 0x1B, 0x73, (byte)type }, 0, 3);
                // With null or empty data the display still gets the form feed and the mode
                // command, just no text.
                if (!string.IsNullOrEmpty(data))
                {
                    serialPortObj.Write("\u001BQA" + data + "\r");
                }
                serialPortObj.Close();
            }
            catch (Exception e)
            {
                bFailed = true;
                LogHelper.Warn(e, "ledShowExp ");
            }
            finally
            {
                // An exception thrown after Open leaves the port open, so it is closed here. A
                // failing close is swallowed so it cannot replace the error already logged.
                if (serialPortObj.IsOpen)
                {
                    try
                    {
                        serialPortObj.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // The garbage collection below runs only when the try block failed.
            if (!bFailed)
                return;


            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "FinalizeExp ");
            }
        }
    }
}
