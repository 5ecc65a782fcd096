/*
 * Writes ticket bytes to a serial-port printer, opening the port for each job and closing it
 * afterwards. Text is first encoded with Global.TICKET_ENCODING.
 */
using System;
using System.IO.Ports;
using System.Text;
using Ride.@global;
using Ride.util;

namespace Ride.hardware.printer.writer
{
    /// <summary>
    /// 串口方式
    /// </summary>
    public class SerPrinterWriter : PrinterWriter
    {
        /// <summary>
        /// Port holds the baud rate, since it is assigned to BaudRate below, and PortName is the
        /// serial port to open.
        /// </summary>
        private int Port;
        private string PortName;

        public SerPrinterWriter(int port, string portName)
        {
            this.Port = port;
            this.PortName = portName;
        }

        public bool Write(string formatText)
        {
            return Write(Global.TICKET_ENCODING.GetBytes(formatText));
        }

        public bool Write(byte[] bytes)
        {
            // Line settings are fixed at 8 data bits, no parity and one stop bit.
            var sp1 = new SerialPort
            {
                PortName = PortName,
                BaudRate = Port,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One
            };

            try
            {
                sp1.Open();
                sp1.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                LogHelper.Error("串口打印机打印失败" + ex.Message);
                return false;
            }
            finally
            {
                // Close runs on success and failure alike, so the port is released before the next
                // job opens it.
                sp1.Close();
            }
            // Open or write errors are logged and reported by returning false.
            return true;
        }
    }
}
