/*
 * Drives one page through two AbcpStartService calls that share the same executor and page. Start
 * sends operateType "verify" with nested parameters, and Stop sends operateType "pop" to the same
 * entry point. Preload does nothing, and the callbacks only print.
 */
using Newtonsoft.Json.Linq;
using static Ride.abcp.api.AbcpInvoke;

namespace Ride.abcp.task
{
    public class AbcpTaskPosDragonflyFaceVerify : AbcpTask
    {
        private static string appId = "YOUR_APP_ID";
        private static string serviceCode = "BPaaSTemplatePosV1";

        public void Preload()
        {
        }

        public void Start()
        {
            string serviceParams = "";
            JObject bpaasParamsTemp = new JObject();
            bpaasParamsTemp.Add("amount", "0.01");
            bpaasParamsTemp.Add("expireTime", "20");
            bpaasParamsTemp.Add("enableScan", true);
            JObject serviceParamsTemp = new JObject();
            serviceParamsTemp.Add("bpaasExecutor", "dragonfly");
            serviceParamsTemp.Add("page", "faceVerify");
            serviceParamsTemp.Add("operateType", "verify");
            // The inner object is stored as compact text in a string, so the request sent is
            // {"bpaasExecutor":"dragonfly","page":"faceVerify","operateType":"verify","params":"{\"amount\":\"0.01\",\"expireTime\":\"20\",\"enableScan\":true}"}.
            serviceParamsTemp.Add("params", bpaasParamsTemp.ToString(Newtonsoft.Json.Formatting.None));
            serviceParams = serviceParamsTemp.ToString(Newtonsoft.Json.Formatting.None);
            AbcpStartService(appId, serviceCode, serviceParams,
                (int code, string subCode, string subMsg, string result) =>
                {
                    System.Console.Out.WriteLine("process: [{0}:{1}] ", code, subCode);
                },
                (int code, string subCode, string subMsg, string result) =>
                {
                    System.Console.Out.WriteLine("finish: [{0}:{1}] {2}", code, subCode, result);
                });
        }

        public void Stop()
        {
            string serviceParams = "";
            JObject serviceParamsTemp = new JObject();
            serviceParamsTemp.Add("bpaasExecutor", "dragonfly");
            serviceParamsTemp.Add("page", "faceVerify");
            serviceParamsTemp.Add("operateType", "pop");
            // Unlike Start, this uses the default indented formatting. The request differs from
            // Start only in operateType and in having no params.
            serviceParams = serviceParamsTemp.ToString();
            // Closing is requested through the same start call as Start, selected by operateType
            // "pop" and matched by page "faceVerify".
            AbcpStartService(appId, serviceCode, serviceParams,
                (int code, string subCode, string subMsg, string result) =>
                {
                    System.Console.Out.WriteLine("process: [{0}:{1}] ", code, subCode);
                },
                (int code, string subCode, string subMsg, string result) =>
                {
                    System.Console.Out.WriteLine("finish: [{0}:{1}] {2}", code, subCode, result);
                });
        }
    }
}
