/*
 * Starts a service with a parameter object built on top of the string that a static
 * QuickZimIdFetch helper returns. Preload prepares the helper. Start fetches that string, parses
 * it into a JSON object, adds fixed fields including the whole msServiceParams text, and starts
 * the service. Stop ends the service with an empty JSON object, and the callbacks only print codes
 * and results.
 */
using Newtonsoft.Json.Linq;
using static Ride.abcp.api.AbcpInvoke;

namespace Ride.abcp.task
{
    public class AbcpTaskMemberCard : AbcpTask
    {
        private static string appId = "YOUR_APP_ID";
        private static string serviceCode = "BPaaSSmileCard";

        private static string msSmileType = "smilepay";
        private static string msMetaParam = "{\"wifimac\":\"Test_WifiMac\",\"deviceMac\":\"Test_DeviceMac\",\"deviceNum\":\"TEST_Z_MD\",\"storeCode\":\"TEST\",\"merchantId\":\"YOUR_MERCHANT_ID\",\"partnerId\":\"YOUR_MERCHANT_ID\",\"appId\":\"YOUR_META_APP_ID\"}";
        private static string msServiceId = "memberCard";
        private static string msServiceParams = "{\"templateId\":\"YOUR_TEMPLATE_ID\",\"cardAppId\":\"YOUR_CARD_APP_ID\",\"cardProviderId\":\"YOUR_CARD_PROVIDER_ID\"}";
        /// <summary>
        /// Declared after the fields it reads because static initializers run in textual order.
        /// </summary>
        private static QuickZimIdFetch msQuickZimIdFetch = new QuickZimIdFetch(appId, msSmileType, msMetaParam, msServiceId, msServiceParams);

        /// <summary>
        /// Returns the parsed object only when the text is a JSON object; invalid JSON, null, or
        /// another token such as an array yields an empty JObject, so callers can always add
        /// properties. For example, "[1]" gives {}.
        /// </summary>
        private static JObject JObjectParse(string jstr)
        {
            JObject result = new JObject();
            try
            {
                var jobj = JToken.Parse(jstr);
                if (jobj.Type == JTokenType.Object)
                {
                    result = (JObject)jobj;
                }
            }
            catch (System.Exception)
            {
            }
            return result;
        }

        public void Preload()
        {
            msQuickZimIdFetch.ZimIdPreload();
        }

        public void Start()
        {
            // The configured parameter text is embedded below as a single string value, so the
            // service receives it escaped rather than as nested properties.
            string serviceParams = msServiceParams;
            msQuickZimIdFetch.ZimIdFetch((resultZimId) =>
            {
                string serviceString = "{}";
                JObject serviceParamsTemp = JObjectParse(resultZimId);
                // JObject.Add throws if the property already exists, so a fetched object that
                // already has any of these keys, such as merchantId, makes this callback throw
                // before the service starts. Types are kept as written: noZeroConfirm is the
                // string "true" while saveSmileData is the boolean true.
                serviceParamsTemp.Add("merchantId", "YOUR_MERCHANT_ID");
                serviceParamsTemp.Add("noZeroConfirm", "true");
                serviceParamsTemp.Add("saveSmileData", true);
                serviceParamsTemp.Add("KEY_INSIDE_SHOW_PAGE", true);
                serviceParamsTemp.Add("KEY_INSIDE_PARAMS", "true");
                serviceParamsTemp.Add("displayMode", 1);
                serviceParamsTemp.Add("expireTime", "120");
                serviceParamsTemp.Add("cardAppId", "YOUR_CARD_APP_ID");
                serviceParamsTemp.Add("cardProviderId", "YOUR_CARD_PROVIDER_ID");
                serviceParamsTemp.Add("templateId", "YOUR_TEMPLATE_ID");
                serviceParamsTemp.Add("delayFinish", "1000");
                serviceParamsTemp.Add("serviceParams", serviceParams);
                // ToString() with no arguments produces indented JSON.
                serviceString = serviceParamsTemp.ToString();

                AbcpStartService(appId, serviceCode, serviceString,
                    (int code, string subCode, string subMsg, string result) =>
                    {
                        System.Console.Out.WriteLine("process: [{0}:{1}] ", code, subCode);
                    },
                    (int code, string subCode, string subMsg, string result) =>
                    {
                        System.Console.Out.WriteLine("finish: [{0}:{1} {2} {3}] ", code, subCode, subMsg, result);
                    });
            });
        }

        public void Stop()
        {
            AbcpStopService(appId, serviceCode, "{}",
                (int code, string subCode, string subMsg, string result) =>
                {
                    System.Console.Out.WriteLine("process: [{0}:{1}] ", code, subCode);
                },
                (int code, string subCode, string subMsg, string result) =>
                {
                    System.Console.Out.WriteLine("finish: [{0}:{1} {2} {3}] ", code, subCode, subMsg, result);
                });
        }
    }
}
