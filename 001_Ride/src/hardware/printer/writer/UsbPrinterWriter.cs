/*
 * Sends ticket bytes to a printer by name through RawPrinterHelper.SendByteData and returns that
 * call's result. Text is encoded with Global.TICKET_ENCODING first.
 */
using System;
using Ride.@global;
using Ride.util;
using Ride.hardware.printer.util;

namespace Ride.hardware.printer.writer
{
    public class UsbPrinterWriter : PrinterWriter
    {
        
        private string name;

        public UsbPrinterWriter(string name)
        {
            this.name = name;
        }

        public bool Write(String text)
        {
            return Write(Global.TICKET_ENCODING.GetBytes(text));
        }

        public bool Write(byte[] bytes)
        {
            // An empty printer name throws instead of returning false.
            if (name.IsEmpty())
            {
                throw new Exception("USB打印机名称不能为空");
            }
            bool retVal = false;
            retVal = RawPrinterHelper.SendByteData(name, bytes);
            return retVal;
        }
    }
}
