/*
 * Builds a sku page request with three goods entries, fixed trade totals and member details, nests
 * it as a compact JSON string under params, and sends it through AbcpStartService. Stop closes the
 * same page with a second start call that carries operateType "pop". Start reuses one static
 * delegate as both of its callbacks.
 */
using Newtonsoft.Json.Linq;
using Ride.util;
using static Ride.abcp.api.AbcpInvoke;

namespace Ride.abcp.task
{
    public class ShowSkuAbcpTask : AbcpTask
    {
        /// <summary>
        /// Created on the first Start and kept in a static field, so later Starts reuse the same
        /// delegate instance.
        /// </summary>
        private static CallbackResponse finishCallback = null;
        private static string appId = "YOUR_APP_ID";
        private static string serviceCode = "BPaaSTemplatePosV1";
        public void Preload()
        {
        }

        public void Start()
        {
            string serviceParams = "";
            JArray goodsArray = new JArray();
            // Runs three times, for index 1 to 3, but index is not read. The three entries
            // therefore differ only if DateUtils.GetCurFormatDate returns different values between
            // calls.
            for (int index = 1; index <= 3; index++)
            {
                JObject skuObj = new JObject();
                skuObj.Add("name", DateUtils.GetCurFormatDate());
                skuObj.Add("price", "100");
                skuObj.Add("actualPrice", "90");
                skuObj.Add("finPrice", "100");
                skuObj.Add("finActualPrice", "90");
                skuObj.Add("number", "1");
                goodsArray.Add(skuObj);
            }
            JObject tradeObj = new JObject();
            // Trade and member values are fixed strings and are not computed from the goods above.
            tradeObj.Add("totalAmount", "100");
            tradeObj.Add("actualAmount", "200");
            tradeObj.Add("totalDiscount", "300");
            JObject memberObj = new JObject();
            memberObj.Add("no", "12345");
            memberObj.Add("balance", "100");
            memberObj.Add("point", "200");
            memberObj.Add("name", "user");
            JObject bpaasParams = new JObject();
            bpaasParams.Add("goods", goodsArray);
            bpaasParams.Add("trade", tradeObj);
            bpaasParams.Add("member", memberObj);
            JObject serviceParamsTemp = new JObject();
            serviceParamsTemp.Add("bpaasExecutor", "dragonfly");
            serviceParamsTemp.Add("page", "sku");
            serviceParamsTemp.Add("operateType", "show");
            // params holds bpaasParams as escaped compact text, so goods, trade and member all
            // arrive inside one string value.
            serviceParamsTemp.Add("params", bpaasParams.ToString(Newtonsoft.Json.Formatting.None));
            serviceParams = serviceParamsTemp.ToString(Newtonsoft.Json.Formatting.None);
            // The null check attaches the handler once. Without it, each Start would add another
            // copy to the static delegate and print every result several times.
            if (null == finishCallback)
            {
                finishCallback += (int code, string subCode, string msg, string result) =>
                {
                    System.Console.Out.WriteLine("finish: [{0}:{1} {2} {3}] ", code, subCode, msg, result);
                };
            }
            // The same delegate is passed as both the process and the finish callback, so progress
            // reports are also printed with the "finish:" prefix.
            AbcpStartService(appId, serviceCode, serviceParams,
                finishCallback,
                finishCallback);
        }

        public void Stop()
        {
            string serviceParams = "";
            JObject serviceParamsTemp = new JObject();
            serviceParamsTemp.Add("bpaasExecutor", "dragonfly");
            serviceParamsTemp.Add("page", "sku");
            serviceParamsTemp.Add("operateType", "pop");
            // Default ToString() gives indented JSON, unlike the compact text sent by Start.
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
    }
}
