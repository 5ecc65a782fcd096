/*
 * Terminal response holding a business message and code, plus device, model and serial numbers and
 * the mno and ylTrmNo strings.
 */
namespace Ride.net.result
{
    public class GetTqTerminalResult : Ride.net.Result.BaseResult
    {
        public TqTerminal result { get; set; }
    }
    public class TqTerminal
    {
        public string bizMsg { get; set; }
        public string bizCode { get; set; }
        public string deviceNo { get; set; }
        public string modelNo { get; set; }
        public string serialNo { get; set; }
        public string mno { get; set; }
        public string ylTrmNo { get; set; }
    }
}
