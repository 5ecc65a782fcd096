/*
 * Connects the scale to a local recognition plugin, extend/sf/bin/SFScalePlugin.exe. init launches
 * it when no process of that name is running and sends a handshake (cmd 100), recording success in
 * initResult. Every other operation is one JSON command with a numeric cmd posted through
 * SfHttpRequester: 200 match, 201 learn, 202 activate, 203 activation check, 207 clear learning
 * data, 208 release registration, 210 camera init, 211 export, 212 import. Most of them catch
 * their own exceptions and return null, false or a fixed message instead. SendRequest and the
 * Accept methods frame messages over mStream with FEEE_ and _EEEF markers, and Request runs one
 * such round trip on the task manager.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using Newtonsoft.Json;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.shop;
using Ride.net.RestCsharp;
using Ride.net.sfresult;
using Ride.util;
using Ride.view;
using RestSharp;

namespace Ride.hardware.scale.aiscale.sfai {
    public class SFAI : AI {
        /// <summary>
        /// Stream used by SendRequest and AcceptRequestFormat; close closes it when it is set.
        /// </summary>
        private NetworkStream mStream;

        private TcpClient Client = new TcpClient();
        private bool ai_match_when_keep = false;

        /// <summary>
        /// Set by the cmd 100 handshake and cleared by a failed InitCamera; aiMatch returns null
        /// while it is false.
        /// </summary>
        public bool initResult = false;
        private const int WEIGHT_ACTIVE = 10;
        public bool FirstInit = true;

        public SFAI() {
        }

        public void init(bool force) {
            // This local copy shadows the field; the field itself is only written after the
            // handshake.
            bool initResult = this.initResult;
            // Both operands are plain bools, so & acts like &&: only an unforced call after a
            // successful handshake returns early.
            if (!force & initResult) return;
            // Cleared before the handshake; the value read here decides whether the catch block
            // retries once, so only the first failed handshake is retried from here.
            bool firstInit = FirstInit;
            FirstInit = false;
            String filePath =
                AppDomain.CurrentDomain.BaseDirectory + "extend/sf/bin/SFScalePlugin.exe";
            // FirstInit is already false at this point, so a later failed handshake will not be
            // retried.
            if (!System.IO.File.Exists(filePath)) {
                LogHelper.Warn("找不到食方Ai启动项，请检查" + filePath + "是否存在");
                return;
            }

            if (!serverIsRuning()) {
                Process process = new Process {
                    StartInfo = {
                        FileName = filePath
                    }
                };
                process.Start();
                System.Threading.Thread.Sleep(1000);
            }

            try {
                JsonObject jsonObject = new JsonObject();
                jsonObject["cmd"] = 100;
                jsonObject["withPic"] = false;
                jsonObject["enableBaseLib"] = false;
                jsonObject["appAuth"] =
                    "YOUR_APP_AUTH";
                string json = JsonConvert.SerializeObject(jsonObject);
                // The plugin reply decides initResult, and the whole reply is logged.
                SfResult sfResult = SfHttpRequester.PostSync<SfResult>(json);
                this.initResult = sfResult.IsSuccess();
                LogHelper.Info("食方初始化结果：" + JsonUtils.ToJson(sfResult));
            }
            catch (Exception e) {
                LogHelper.Warn(e, "食方Ai初始化异常,3s后重试");
                // Only the first init retries, once, after 3 s with force=true. FirstInit is false
                // by then, so the retry cannot retry again: at most two handshakes per first call.
                if (firstInit) {
                    System.Threading.Thread.Sleep(3000);
                    init(true);
                }
            }
        }

        protected bool serverIsRuning() {
            String serivceName = "SFScalePlugin";
            Process[] ps = Process.GetProcessesByName(serivceName);
            return ps.Length != 0;
        }

        /// <summary>
        /// Kills every process named SFScalePlugin.
        /// </summary>
        protected void killProcess() {
            String serivceName = "SFScalePlugin";
            Process[] ps = Process.GetProcessesByName(serivceName);
            foreach (Process p in ps) {
                p.Kill();
            }
        }

        /// <summary>
        /// Leaves initResult untouched; only the stream is closed.
        /// </summary>
        public void close(bool force) {
            if (mStream != null)
                mStream.Close();
        }

        /// <summary>
        /// Selects camera 0 with cmd 210. Failure clears initResult so aiMatch stops, and
        /// exceptions are not caught here.
        /// </summary>
        public void InitCamera() {
            JsonObject jsonObject = new JsonObject();
            jsonObject["cmd"] = 210;
            jsonObject["cameraId"] = 0;
            string json = JsonConvert.SerializeObject(jsonObject);
            SfResult sfResult = SfHttpRequester.PostSync<SfResult>(json);
            if (!sfResult.IsSuccess()) {
                initResult = false;
                Toast.Waring("初始化摄像头失败", 2);
                LogHelper.Warn("初始化摄像头失败:" + sfResult.GetMessage());
            }
        }

        public bool InitResult() {
            return initResult;
        }

        public ReturnProMessage aiMatch(bool stable, float weight) {
            // Skips the request below 10 weight units; for example, 9.5 returns null at once and
            // 10 proceeds.
            if (!InitResult() || weight < WEIGHT_ACTIVE) return null;
            try {
                JsonObject jsonObject = new JsonObject();
                jsonObject["cmd"] = 200;
                // Asks the plugin for its top 5 candidates.
                jsonObject["topK"] = 5;
                string json = JsonConvert.SerializeObject(jsonObject);
                SfMatchResult sfMatchResult = SfHttpRequester.PostSync<SfMatchResult>(json);
                if (sfMatchResult.IsSuccess()) {
                    // A non-success reply or any exception yields null, the same as having no
                    // recognition.
                    return new ReturnProMessage(sfMatchResult);
                }
            }
            catch (Exception e) {
                //捕获识别时的异常，相当一个不支持 AI 识别
            }

            return null;
        }

        public void aiLearn(string requestId, OrderPro pro) {
            // pro is read with ?. here, and the 13-character check tests pro before using it.
            String barcode = pro?.Barcode;
            String name = pro?.Name;
            if (barcode.IsEmpty()) return;
            if (pro != null && pro.Type == "散称" && pro.Barcode.Length == 13) {
                // For products of type "散称" with 13-character barcodes, keeps 7 characters from
                // index 2; for example, "2812345678901" becomes "1234567".
                barcode = barcode.Substring(2, 7);
            }

            try {
                JsonObject jsonObject = new JsonObject();
                jsonObject["cmd"] = 201;
                // A null requestId is sent as an empty string.
                jsonObject["requestId"] = requestId ?? "";
                jsonObject["data"] = new SubmitPro() {
                    code = barcode,
                    name = name
                };
                string json = JsonConvert.SerializeObject(jsonObject);
                SfResult sfResult = SfHttpRequester.PostSync<SfResult>(json);
                // A failed learn is only logged; the caller is not told.
                if (!sfResult.IsSuccess()) {
                    LogHelper.Warn("AI学习商品失败:" + sfResult.GetMessage());
                }
            }
            catch (Exception e) {
                //学习时的异常，相当一个不支持 AI 识别
            }
        }


        /// <summary>
        /// Queued under the SFAi tag. It serializes obj, writes it framed, reads one reply and
        /// parses it as T for callback. Any failure calls callback with the exception and ErrCode
        /// "1" and no Data.
        /// </summary>
        private void Request<T>(object obj, Action<Ride.module.runnable.task.result.TaskResult<T>> callback) {
            Ride.module.runnable.TaskManager.Get().Add2Stack(new Ride.module.runnable.task.result.SimpleTask(() => {
                try {
                    string message = JsonConvert.SerializeObject(obj);
                    SendRequest(message);
                    string returnJson = AcceptRequestFormat();
                    T returnMessage = JsonUtils.FromJson<T>(returnJson);
                    callback.Invoke(new Ride.module.runnable.task.result.TaskResult<T> {
                        Data = returnMessage
                    });
                }
                catch (Exception e) {
                    callback.Invoke(new Ride.module.runnable.task.result.TaskResult<T> {
                        Exception = e,
                        ErrCode = "1"
                    });
                }
            }), "SFAi");
        }

        public SfResult active(string storeNo, string license) {
            // The shop lookups happen before the try, so a failure there reaches the caller
            // instead of returning null.
            string shopName = ShopConfigUtils.Get().GetShop().name;
            string merchantNo = ShopConfigUtils.Get().GetShop().company_id;
            // posNo in the payload carries the device serial with an "SN：" prefix.
            string posSN = "SN：" + DeviceUtils.getSN();
            string posNo = "";
            try {
                JsonObject jsonObject = new JsonObject();
                jsonObject["cmd"] = 202;
                jsonObject["data"] = new ActiveData() {
                    merchant = merchantNo,
                    shopName = shopName,
                    posNo = posSN,
                    storeNo = storeNo,
                    license = license
                };
                string json = JsonConvert.SerializeObject(jsonObject);
                return SfHttpRequester.PostSync<SfResult>(json);
            }
            catch (Exception e) {
            }

            // Reached only when building or posting the command threw.
            return null;
        }

        public bool isActive() {
            JsonObject jsonObject = new JsonObject();
            jsonObject["cmd"] = 203;
            try {
                string json = JsonConvert.SerializeObject(jsonObject);
                SfResult sfResult = SfHttpRequester.PostSync<SfResult>(json);
                // Active only when the message is exactly "activated" (case-sensitive); any
                // exception counts as not active.
                return sfResult.GetMessage().Equals("activated");
            }
            catch (Exception e) {
                return false;
            }
        }

        /// <summary>
        /// Same cmd 207 as CleatLearningDataByCode but with no code field. Success is a message of
        /// exactly "Success"; otherwise a toast shows the message.
        /// </summary>
        public bool CleatLearningData() {
            JsonObject jsonObject = new JsonObject();
            jsonObject["cmd"] = 207;
            try {
                string json = JsonConvert.SerializeObject(jsonObject);
                SfResult sfResult = SfHttpRequester.PostSync<SfResult>(json);
                bool result = sfResult.GetMessage().Equals("Success");
                if (!result) Toast.Waring("清空失败" + sfResult.GetMessage(), 2);
                return result;
            }
            catch (Exception e) {
                return false;
            }
        }

        public bool CleatLearningDataByCode(string code) {
            // An empty code returns false without sending anything.
            if (code.IsEmpty()) return false;
            JsonObject jsonObject = new JsonObject();
            jsonObject["cmd"] = 207;
            jsonObject["code"] = code;
            try {
                string json = JsonConvert.SerializeObject(jsonObject);
                SfResult sfResult = SfHttpRequester.PostSync<SfResult>(json);
                bool result = sfResult.GetMessage().Equals("Success");
                if (!result) Toast.Waring("清空失败" + sfResult.GetMessage(), 2);
                return result;
            }
            catch (Exception e) {
                return false;
            }
        }

        public ReturnEduceMessage EduceLearningData() {
            JsonObject jsonObject = new JsonObject();
            jsonObject["cmd"] = 211;
            // The export directory is fixed at C:/.
            jsonObject["outputDir"] = "C:/";
            try {
                string json = JsonConvert.SerializeObject(jsonObject);
                return SfHttpRequester.PostSync<ReturnEduceMessage>(json);
            }
            catch (Exception e) {
                return null;
            }
        }

        public string ImportLearningData(String url) {
            JsonObject jsonObject = new JsonObject();
            jsonObject["cmd"] = 212;
            jsonObject["file"] = url;
            try {
                string json = JsonConvert.SerializeObject(jsonObject);
                SfResult sfResult = SfHttpRequester.PostSync<SfResult>(json);
                // Returns the plugin's message text whether or not the import succeeded.
                return sfResult.GetMessage();
            }
            catch (Exception e) {
                return "导入失败";
            }
        }

        public string releaseRegister() {
            JsonObject jsonObject = new JsonObject();
            jsonObject["cmd"] = 208;
            try {
                string json = JsonConvert.SerializeObject(jsonObject);
                SfResult sfResult = SfHttpRequester.PostSync<SfResult>(json);
                return sfResult.GetMessage();
            }
            catch (Exception e) {
                // The fixed unbind-failed text is returned only when the request throws.
                return "解除绑定失败";
            }
        }

        public void SendRequest(string requestData) {
            // Wraps the UTF-8 payload in markers; for example, {"cmd":200} is sent as
            // FEEE_{"cmd":200}_EEEF.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes("FEEE_" + requestData + "_EEEF");
            mStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Each Accept method reads one framed reply and parses it into its own type;
        /// AcceptRequet&lt;T&gt; is the generic form.
        /// </summary>
        public ReturnMessage AcceptRequest() {
            string receiveRelust = AcceptRequestFormat();
            return JsonUtils.FromJson<ReturnMessage>(receiveRelust);
        }

        public ReturnEduceMessage AcceptEduceRequest() {
            string receiveRelust = AcceptRequestFormat();
            return JsonUtils.FromJson<ReturnEduceMessage>(receiveRelust);
        }

        public ReturnActiveMessage AcceptActiveRequest() {
            string receiveRelust = AcceptRequestFormat();
            return JsonUtils.FromJson<ReturnActiveMessage>(receiveRelust);
        }

        public ReturnProMessage AcceptProRequest() {
            string receiveRelust = AcceptRequestFormat();
            return JsonUtils.FromJson<ReturnProMessage>(receiveRelust);
        }


        public T AcceptRequet<T>() {
            string receiveRelust = AcceptRequestFormat();
            return JsonUtils.FromJson<T>(receiveRelust);
        }

        public string AcceptRequestFormat() {
            byte[] resultByteArray = new byte[1024];
            // The result of a single Read of at most 1024 bytes is taken as the whole reply.
            int RdBytes = mStream.Read(resultByteArray, 0, resultByteArray.Length);
            //进来的数据可能会有FEEE_和_EEEF之类的标识，去掉这些标识  
            string receiveRelust = System.Text.Encoding.UTF8.GetString(resultByteArray, 0, RdBytes);
            // Drops the first 5 characters and every _EEEF; for example, FEEE_{"a":1}_EEEF becomes
            // {"a":1}. A reply shorter than 5 characters makes Substring throw.
            receiveRelust = receiveRelust.Substring(5);
            return receiveRelust.Replace("_EEEF", "");
        }
    }
}
