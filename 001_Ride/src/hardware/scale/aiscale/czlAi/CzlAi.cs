/*
 * Drives a local recognition service through CzlHttpRequester. init starts
 * extend/czl/catapi/craft_cata_32.exe when no process of that name is running, then posts register
 * and counts a non-empty deviceId as success. aiMatch and aiLearn return at once until that flag
 * is set. aiMatch posts predict-product-simple and maps each returned sku to a candidate, while
 * aiLearn queues a prediction-feedback-simple post. active registers with a passphrase and a
 * channel id and, on success, asks the service to update its config and classifier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.net.RestCsharp;
using Ride.net.sfresult;
using Ride.util;
using Ride.view;

namespace Ride.hardware.scale.aiscale.czlAi {
    public class CzlAi : AI {
        public bool initResult = false;

        public void init(bool force) {
            try {
                var filePath =
                    AppDomain.CurrentDomain.BaseDirectory + "extend/czl/catapi/craft_cata_32.exe";
                // A missing executable shows a toast, logs a warning and leaves initResult
                // unchanged.
                if (!System.IO.File.Exists(filePath)) {
                    Toast.WaringGlobal("创智链AI启动项，请检查" + filePath + "是否存在", 2);
                    LogHelper.Warn("创智链AI启动项，请检查" + filePath + "是否存在");
                    return;
                }

                if (!serverIsRuning()) {
                    Process process = new Process {
                        StartInfo = {
                            FileName = filePath
                        }
                    };
                    process.Start();
                    // Pauses one second after launching before register is posted. Any exception
                    // from the call is logged by the catch below and leaves initResult as it was.
                    System.Threading.Thread.Sleep(1000);
                }

                var result = CzlHttpRequester.PostSync<GetRegisterResult>("register");
                initResult = result.deviceId.NotEmpty();
            }
            catch (Exception e) {
                LogHelper.Warn($"创智链AI初始化异常: {e}");
            }
        }

        /// <summary>
        /// Matches by process name only, so any running craft_cata_32 process counts as the
        /// service.
        /// </summary>
        private bool serverIsRuning() {
            String serivceName = "craft_cata_32";
            Process[] ps = Process.GetProcessesByName(serivceName);
            return ps.Length != 0;
        }

        public void close(bool force) {
            // Only clears the flag; the service process keeps running.
            initResult = false;
        }

        public bool InitResult() {
            return initResult;
        }

        public ReturnProMessage aiMatch(bool stable, float weight) {
            /*获取到当前重量的识别结果*/
            if (!initResult) return null;
            // A null response or a null product list gives an empty candidate list rather than
            // null.
            var recognizeResult = CzlHttpRequester.PostSync<GetRecognizeResult>("predict-product-simple");
            List<ReturnCzlPro> products = recognizeResult?.products;
            // Each sku gets confidence 1, because ReturnCzlPro carries no score; requestId is the
            // fixed "111".
            ReturnProMessage returnProMessage = new ReturnProMessage {
                data = products != null && products.Count > 0 ? products.Select(returnBlsPro =>
                    new ReturnPro() {
                        code = returnBlsPro.sku,
                        confidence = 1
                    }).ToList() : new List<ReturnPro>(),
                requestId = "111"
            };
            return returnProMessage;
        }

        public void aiLearn(string requestId, OrderPro pro) {
            if (!initResult) return;
            // pro.Barcode is read before any null check, so pro must not be null.
            String barcode = pro.Barcode;
            if (barcode.IsEmpty()) return;
            if (pro != null && pro.Type == "散称" && pro.Barcode.Length == 13) {
                // Keeps 5 characters from index 2, fewer than BlsAi and SFAI: "2812345678901"
                // becomes "12345".
                barcode = barcode.Substring(2, 5);
            }

            String body = @"
{
    ""sku"": """ + barcode + @""",
    ""name"": """ + pro.Name + @""",
    ""backpropagation"": true
}";
            // The feedback post is queued on the task manager under DEF_QUEUE_TAG instead of being
            // sent inline.
            TaskManager.Get().Add2Stack(new Ride.module.runnable.task.result.SimpleTask(() => {
                    CzlHttpRequester.PostSync<Object>("prediction-feedback-simple", true, body);
                })
                , "DEF_QUEUE_TAG");
        }

        public SfResult active(string storeNo, String license) {
            String body = @"
{
    ""passphrase"": """ + license + @""",
    ""channelId"": """ + storeNo + @"""
}";
            // Success is again a non-empty deviceId. It also sets initResult, which lets aiMatch
            // and aiLearn run.
            var result = CzlHttpRequester.PostSync<GetRegisterResult>("register", true, body);
            initResult = result.deviceId.NotEmpty();
            if (initResult) {
                // The config and classifier updates are requested only after a successful
                // register.
                CzlHttpRequester.PostSync<GetRegisterResult>("update-config", true);
                CzlHttpRequester.PostSync<GetRegisterResult>("update-classifier", true);
            }
            
            // Status "0" means success; otherwise "-1" with the activation-failed message.
            return new SfResult() {
                status = initResult ? "0" : "-1",
                message = initResult ? "" : "激活失败"
            };
        }

        public bool isActive() {
            return initResult;
        }

        public bool CleatLearningData() {
            return false;
        }

        public bool CleatLearningDataByCode(string code) {
            return false;
        }

        public ReturnEduceMessage EduceLearningData() {
            return null;
        }

        public string ImportLearningData(String url) {
            return "";
        }

        public string releaseRegister() {
            return "";
        }
    }

    /// <summary>
    /// Response of predict-product-simple; aiMatch reads only products.
    /// </summary>
    public class GetRecognizeResult {
        public List<ReturnCzlPro> products { get; set; }
        public bool hasPrediction { get; set; }
        public object echo { get; set; }
        public object trialRemaining { get; set; }
        public int errorCode { get; set; }
    }

    public class ReturnCzlPro {
        public string sku { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Response of register and the update calls; only deviceId is read.
    /// </summary>
    public class GetRegisterResult {
        public string deviceSerial { get; set; }
        public string deviceId { get; set; }
        public bool remoteAccessed { get; set; }
        public bool remoteValidation { get; set; }
        public bool trial { get; set; }
        public int errorCode { get; set; }
    }
}
