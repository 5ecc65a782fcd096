/*
 * Shows a page through AbcpStartService and closes it with a second start call that carries
 * operateType "pop". Start builds two inner objects, serializes each to compact text, and stores
 * them as string values under params and extInfo in the outer object. Preload is empty, and the
 * callbacks only print.
 */
using Newtonsoft.Json.Linq;
using static Ride.abcp.api.AbcpInvoke;

namespace Ride.abcp.task
{
    public class AbcpTaskPosDragonflyMemberCard : AbcpTask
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
            bpaasParamsTemp.Add("providerId", "YOUR_CARD_PROVIDER_ID");
            bpaasParamsTemp.Add("appId", "YOUR_CARD_APP_ID");
            bpaasParamsTemp.Add("templateId", "YOUR_TEMPLATE_ID");
            bpaasParamsTemp.Add("callbackType", "SPI");
            JObject bpaasExtInfoTemp = new JObject();
            // captureUIMode is added as the integer 7 and the other extInfo values as strings, and
            // each keeps its type in the request.
            bpaasExtInfoTemp.Add("captureUIMode", 7);
            bpaasExtInfoTemp.Add("speedyMode", "speedyMember");
            bpaasExtInfoTemp.Add("speedy_enter_sound", "rocket_scanface_member");
            JObject serviceParamsTemp = new JObject();
            serviceParamsTemp.Add("bpaasExecutor", "dragonfly");
            serviceParamsTemp.Add("page", "opencard");
            serviceParamsTemp.Add("operateType", "show");
            serviceParamsTemp.Add("params", bpaasParamsTemp.ToString(Newtonsoft.Json.Formatting.None));
            // Both inner objects become escaped strings; for example, extInfo is sent as
            // "{\"captureUIMode\":7,\"speedyMode\":\"speedyMember\",...}" rather than as a nested
            // object.
            serviceParamsTemp.Add("extInfo", bpaasExtInfoTemp.ToString(Newtonsoft.Json.Formatting.None));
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
            serviceParamsTemp.Add("page", "opencard");
            serviceParamsTemp.Add("operateType", "pop");
            // Default ToString() gives indented JSON here, while Start sends compact text. This
            // request carries only executor, page and operateType.
            serviceParams = serviceParamsTemp.ToString();
            // The page is closed through the same start entry point as Start, chosen by
            // operateType "pop" and matched by page "opencard".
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
