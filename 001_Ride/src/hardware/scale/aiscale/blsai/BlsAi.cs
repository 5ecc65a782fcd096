/*
 * Implements the AI recognition interface over the native BlsDll library. aiMatch pulls the latest
 * result through get_result and parses it into at most five product codes with scores. aiLearn
 * sends the confirmed product back through result_feedback. init only sets flags, and the
 * activation and learning-data methods return fixed values, so isActive always reports true.
 */
using System;
using RestSharp;
using System.Collections.Generic;
using System.Linq;

using System.Text;
using Ride.module.product.model;
using Ride.module.order.model;
using Newtonsoft.Json;
using Ride.hardware.scale.bls;
using Newtonsoft.Json.Linq;
using Ride.net.sfresult;
using Ride.util;

namespace Ride.hardware.scale.aiscale.blsai {
    public class BlsAi : AI {
        private bool isRecognizing = false;
        private bool ai_match_when_keep = false;
        public bool initResult = false;
        private bool firstInit = true;
        private const int WEIGHT_ACTIVE = 10;

        public void init(bool force) {
            // firstInit is never set false, so each call sets initResult true, whatever the value
            // of force.
            if (!firstInit) return;
            initResult = firstInit = true;
        }

        public void close(bool force) {
        }

        public bool InitResult() {
            return initResult;
        }

        public ReturnProMessage aiMatch(bool stable, float weight) {
            char[] error = new char[512];
            StringBuilder msg = new StringBuilder(500);
            ReturnProMessage returnProMessage = new ReturnProMessage();
            // The DLL writes its result text into msg; error is passed to the DLL but never read
            // here.
            BlsDll.get_result(msg, error);
            // The text is recovered by serializing the StringBuilder and reading its m_StringValue
            // property.
            String resultJson = JsonUtils.ToJson(msg);
            JObject resultObject = JObject.Parse(resultJson);
            string resultStr = (string)resultObject["m_StringValue"];
            // A 5-character result that contains "null" counts as no recognition and returns an
            // empty list.
            if (resultStr.Length == 5 && resultStr.Contains("null")) {
                returnProMessage.requestId = "111";
                returnProMessage.data = new List<ReturnPro>();
                return returnProMessage;
            }

            List<ReturnBlsPro> products = JsonUtils.FromJson<List<ReturnBlsPro>>(resultStr);
            // Keeps the first five candidates; for example, 8 parsed entries become the first 5.
            if (products.Count > 5) products = products.GetRange(0, 5);
            List<ReturnPro> blsPro = products.Select(returnBlsPro =>
                new ReturnPro() {
                    code = returnBlsPro.id,
                    confidence = returnBlsPro.score
                }).ToList();
            returnProMessage.requestId = "111";
            returnProMessage.data = blsPro;
            return returnProMessage;
        }

        public void aiLearn(string requestId, OrderPro pro) {
            String barcode = pro.Barcode;

            // pro.Barcode is read before any null check, so pro must not be null.
            if (barcode.IsEmpty()) return;
            if (pro != null && pro.Type == "散称" && pro.Barcode.Length == 13) {
                // For products of type "散称" with 13-character barcodes, keeps 7 characters from
                // index 2; for example, "2812345678901" becomes "1234567".
                barcode = barcode.Substring(2, 7);
            }

            char[] error = new char[512];
            StringBuilder result = new StringBuilder();
            JsonObject jsonObject = new JsonObject();
            jsonObject["id"] = barcode;
            jsonObject["name"] = pro?.Name;
            string json = JsonConvert.SerializeObject(jsonObject);
            result.Append(json);

            // The same builder holding {"id","name"} is passed as both of the first two arguments.
            BlsDll.result_feedback(result, result, error);
        }

        public Ride.net.sfresult.SfResult active(string storeNo, String license) {
            return null;
        }

        public bool isActive() {
            return true;
        }

        public bool CleatLearningData() {
            return false;
        }

        public bool CleatLearningDataByCode(string code) {
            return false;
        }

        public ReturnEduceMessage EduceLearningData() {
            return new ReturnEduceMessage();
        }

        public string ImportLearningData(String url) {
            return "";
        }

        public string releaseRegister() {
            return "";
        }
    }
}
