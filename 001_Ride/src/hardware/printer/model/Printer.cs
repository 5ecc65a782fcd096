/*
 * Describes a configured printer. The constructor that takes a type name fills in defaults for
 * that type, and getInnerPrinter builds the built-in printer from the device settings.
 */
using Ride.module.setting;

namespace Ride.hardware.printer.model
{
    public class Printer
    {
        public int id { get; set; }

        public string name { get; set; } = "";

        public string spe { get; set; }

        public string type { get; set; }

        public string ip { get; set; }

        public string port { get; set; }

        public int count { get; set; }

        public int feedLineCount { get; set; }

        public int size { get; set; }

        public bool auto { get; set; }

        public string ids { get; set; }

        public bool isPlayBuzzer { get; set; } = false;

        public Printer() 
        {
        }

        public Printer(string type)
        {
            name = type;
            // Only the network printer type gets 80mm; every other type, including unknown names,
            // gets 58mm.
            spe = "网络打印机".Equals(type) ? "80mm" : "58mm";
            this.type = type;
            if ("网络打印机".Equals(type))
            {
                ip = "0.0.0.0";
                port = "9100";
            }
            else if ("并口打印机".Equals(type))
            {
                port = "lpt1";
                feedLineCount = 6;
            }
            else if ("串口打印机".Equals(type))
            {
                port = "COM1";
            }
            // Every type gets one copy, size 0 and auto set to true.
            count = 1;
            size = 0;
            auto = true;
        }

        /// <summary>
        /// Starts from the parallel-port defaults and changes only the type, for PrintType 1, 2 or
        /// 3; the name, lpt1 port and 6 feed lines stay the same. Any other PrintType keeps the
        /// parallel type, and spe always comes from the settings.
        /// </summary>
        public static Printer getInnerPrinter()
        {
            Printer printer = new Printer("并口打印机");
            switch (GlobalSetting.Get().DeviceSetting.PrintType)
            {
                case 1:
                    printer.type = "usb打印机";
                    break;
                case 2:
                    printer.type = "网络打印机";
                    break;
                case 3:
                    printer.type = "串口打印机";
                    break;
            }
            printer.spe = GlobalSetting.Get().DeviceSetting.PrintSpe;
            return printer;
        }
    }
}
