/*
 * Starts one service whose parameters come from a static QuickZimIdFetch helper built from the
 * fields below. Preload asks the helper to prepare, and Start waits for the helper's fetch
 * callback and forwards the string it receives unchanged to AbcpStartService. Stop ends the
 * service with an empty JSON object. Every callback only prints codes and results to the console.
 */
using Newtonsoft.Json.Linq;
using static Ride.abcp.api.AbcpInvoke;

namespace Ride.abcp.task
{
    public class AbcpTaskComonSmile : AbcpTask
    {
        private static string appId = "YOUR_APP_ID";
        private static string serviceCode = "BPaaSFaceSmileLifeVerify";

        private static string msSmileType = "smilelive";
        private static string msMetaParam = "{\"merchantId\":\"2088123456\",\"deviceNum\":\"testNo\"}";
        private static string msServiceId = "";
        private static string msServiceParams = "";
        /// <summary>
        /// C# runs static field initializers in textual order, so this helper receives the five
        /// values set above; moving it higher would pass nulls.
        /// </summary>
        private static QuickZimIdFetch msQuickZimIdFetch = new QuickZimIdFetch(appId, msSmileType, msMetaParam, msServiceId, msServiceParams);
        public void Preload()
        {
            msQuickZimIdFetch.ZimIdPreload();
        }

        public void Start()
        {
            // The service is started inside the fetch callback, so nothing is sent if the helper
            // never calls back.
            msQuickZimIdFetch.ZimIdFetch((serviceParams) =>
            {
                AbcpStartService(appId, serviceCode, serviceParams,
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
