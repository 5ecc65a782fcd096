/*
 * Shows a payResult page through AbcpStartService and closes it with a second start call that
 * sends operateType "pop". Both requests carry the same executor, page and bpaasSign fields, and
 * only Start adds params. Preload is empty, and the callbacks only print.
 */
using Newtonsoft.Json.Linq;
using static Ride.abcp.api.AbcpInvoke;

namespace Ride.abcp.task
{
    public class AbcpTaskPosDragonflyPayResult : AbcpTask
    {
        private static string appId = "YOUR_APP_ID";
        private static string serviceCode = "BPaaSTemplatePosV1";

        public void Preload()
        {
        }

        public void Start()
        {
            string serviceParams = "";
            JObject bpaasParamsPayTradeTemp = new JObject();
            // payStatus is the integer 0, and the other payTrade values are strings.
            bpaasParamsPayTradeTemp.Add("payStatus", 0);
            bpaasParamsPayTradeTemp.Add("dynamicIdType", "outer_pay");
            bpaasParamsPayTradeTemp.Add("tradeNo", "isv_own_trade_no");
            JObject bpaasParamsTemp = new JObject();
            bpaasParamsTemp.Add("payTrade", bpaasParamsPayTradeTemp);
            JObject serviceParamsTemp = new JObject();
            serviceParamsTemp.Add("bpaasExecutor", "dragonfly");
            serviceParamsTemp.Add("bpaasSign", "isv_own_sign");
            serviceParamsTemp.Add("page", "payResult");
            serviceParamsTemp.Add("operateType", "show");
            // payTrade stays a real nested object inside params, but params as a whole becomes one
            // string. The request is therefore
            // {"bpaasExecutor":"dragonfly","bpaasSign":"isv_own_sign","page":"payResult","operateType":"show","params":"{\"payTrade\":{\"payStatus\":0,\"dynamicIdType\":\"outer_pay\",\"tradeNo\":\"isv_own_trade_no\"}}"}.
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
            serviceParamsTemp.Add("bpaasSign", "isv_own_sign");
            serviceParamsTemp.Add("page", "payResult");
            serviceParamsTemp.Add("operateType", "pop");
            // Default ToString() gives indented JSON here, unlike the compact text Start sends.
            serviceParams = serviceParamsTemp.ToString();
            // Closing goes through the same start entry point, distinguished only by operateType
            // "pop".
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
