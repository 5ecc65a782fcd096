using Ride.util;
using System;
using Ports = System.IO.Ports;

namespace Ride.hardware.scale.qh
{
    /// <summary>
    /// One serial port. PortIndex is the number in the port name ("COM2" gives 2) and names the
    /// port in SetPort and Write. Every chunk received is passed to OnReceiveData.
    /// </summary>
    public class SerialPortManger
    {
        private Ports.SerialPort mPort;

        public event Action<byte[]> OnReceiveData;

        public int PortIndex { get; private set; } = -1;

        public bool IsOpen => mPort != null && mPort.IsOpen;

        /// <summary>
        /// Opens with the port's default settings; SetPort applies the line settings afterwards.
        /// A failed open is only logged and IsOpen stays false.
        /// </summary>
        public void Open(string portName)
        {
            Close();
            PortIndex = int.TryParse(portName.ToUpper().Replace("COM", "").Trim(), out var index) ? index : -1;
            mPort = new Ports.SerialPort(portName);
            mPort.DataReceived += Port_DataReceived;
            try
            {
                mPort.Open();
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "打开串口失败：" + portName);
            }
        }

        /// <summary>
        /// The qh enums are indexes: DataBits.Five is 0, so the bit count is the index plus 5.
        /// </summary>
        public void SetPort(int portIndex, int baudRate, DataBits dataBits, StopBits stopBits, Parity parity)
        {
            if (mPort == null) return;
            try
            {
                mPort.BaudRate = baudRate;
                mPort.DataBits = (int)dataBits + 5;
                mPort.StopBits = stopBits == StopBits.Two ? Ports.StopBits.Two : Ports.StopBits.One;
                mPort.Parity = parity switch
                {
                    Parity.Even => Ports.Parity.Even,
                    Parity.Odd => Ports.Parity.Odd,
                    Parity.Mark => Ports.Parity.Mark,
                    Parity.Space => Ports.Parity.Space,
                    _ => Ports.Parity.None
                };
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "设置串口参数失败：COM" + portIndex);
            }
        }

        public void Write(int portIndex, byte[] data)
        {
            if (!IsOpen) return;
            try
            {
                mPort.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "串口写入失败：COM" + portIndex);
            }
        }

        public void Close()
        {
            if (mPort == null) return;
            mPort.DataReceived -= Port_DataReceived;
            try
            {
                mPort.Close();
                mPort.Dispose();
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "关闭串口失败");
            }

            mPort = null;
        }

        private void Port_DataReceived(object sender, Ports.SerialDataReceivedEventArgs e)
        {
            var port = (Ports.SerialPort)sender;
            try
            {
                var count = port.BytesToRead;
                if (count <= 0) return;
                var data = new byte[count];
                count = port.Read(data, 0, count);
                if (count < data.Length) Array.Resize(ref data, count);
                OnReceiveData?.Invoke(data);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "串口读取失败");
            }
        }
    }
}
