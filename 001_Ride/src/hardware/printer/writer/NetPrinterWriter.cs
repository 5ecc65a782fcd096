/*
 * Sends raw ticket bytes to a network printer over TCP at the stored IP and port. The string
 * overload encodes the text with Global.TICKET_ENCODING first.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ride.@global;
using Ride.util;

namespace Ride.hardware.printer.writer
{
    /// <summary>
    /// 盒装打印机打印模式
    /// </summary>
    public class NetPrinterWriter : PrinterWriter
    {
        private string Ip;
        private int Port;

        public NetPrinterWriter(string ip, int port)
        {
            this.Ip = ip;
            this.Port = port;
        }

        public bool Write(string formatText)
        {
            return Write(Global.TICKET_ENCODING.GetBytes(formatText));
        }

        /// <summary>
        /// Opens a fresh TCP connection for every job. Connect or send errors are logged, and
        /// false is returned.
        /// </summary>
        public bool Write(byte[] bytes)
        {
            string ip = Ip;
            int port = Port;
            try
            {
                // InterNetwork limits the socket to IPv4. An address that cannot be parsed throws
                // inside the try and ends as false. The using block disposes the socket after each
                // send.
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                        ProtocolType.Tcp))
                {
                    socket.Connect(new IPEndPoint(IPAddress.Parse(ip), port)); //配置服务器IP与端口
                    socket.Send(bytes);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("网络打印机打印失败" + ex.Message);
                return false;
            }
            return true;
        }
    }
}
