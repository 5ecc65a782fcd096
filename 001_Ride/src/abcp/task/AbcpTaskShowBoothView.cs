/*
 * Opens a view through one service code by sending a position, a size and a token. It closes the
 * view through AbcpStopService on the same service code with an empty JSON object. Preload does
 * nothing, and all callbacks only print codes and results.
 */
using Newtonsoft.Json.Linq;
using static Ride.abcp.api.AbcpInvoke;

namespace Ride.abcp.task
{
    public class AbcpTaskShowBoothView : AbcpTask
    {
        private static string appId = "YOUR_APP_ID";
        private static string serviceCode = "BPaaSBoothViewWindows";

        public void Preload()
        {
        }

        public void Start()
        {
            string serviceParams = "";
            JObject serviceParamsTemp = new JObject();
            // Coordinates and size are added as strings such as "100", not numbers, so the service
            // receives them as JSON strings.
            serviceParamsTemp.Add("startPosX", "100");
            serviceParamsTemp.Add("startPosY", "100");
            serviceParamsTemp.Add("width", "500");
            serviceParamsTemp.Add("height", "500");
            serviceParamsTemp.Add("boothToken", "YOUR_BOOTH_TOKEN");
            // Default ToString() produces indented JSON.
            serviceParams = serviceParamsTemp.ToString();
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
            // Stop sends only the app id and service code with an empty object, so it does not
            // depend on any value Start used.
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
