/*
 * Base for TqBase replies, holding code and msg with virtual accessors. IsSucceed is true only
 * when code equals "200".
 */
namespace Ride.net.result.zalverixResult
{
    public class TqBaseResult
    {
        public string code { get; set; }
        public string msg { get; set; }

        public virtual string getErrMsg()
        {
            return msg;
        }

        public virtual string getCode()
        {
            return code;
        }

        public virtual bool IsSucceed()
        {
            // A null or empty code fails the first test. A code such as "0200" also fails, since
            // the comparison is exact.
            return !string.IsNullOrEmpty(getCode()) && getCode().Equals("200");
        }
    }
}
