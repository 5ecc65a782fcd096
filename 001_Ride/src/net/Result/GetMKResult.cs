/*
 * Stands apart from BaseResult, with its own cmd, result and error and no IsSucceed; data holds
 * four contact strings.
 */
namespace Ride.net.result
{
    public class GetMKResult
    {
        public string cmd { get; set; }
        public string result { get; set; }
        public MKResult data { get; set; }
        public string error { get; set; }


    }

    public class MKResult
    {
        public string C_微信二维码 { get; set; }
        public string C_电话 { get; set; }
        public string C_联系人 { get; set; }
        public string C_公司名称 { get; set; }
    }


}
