/*
 * Runs the local SDK server executable and talks to it over HTTP. init queues a task that starts
 * the process if none of that name is running, waits a second, then asks for device info; only a
 * successful reply sets initResult, which isActive reports. aiMatch posts the weight and stability
 * and returns a request id with candidate product codes. aiLearn later posts that id together with
 * the chosen product as a queued background request. Activation, learning-data management and
 * unbinding return fixed empty results here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.net.sfresult;
using Ride.util;
using Ride.view;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;

namespace Ride.hardware.scale.aiscale.sqnai;

public class SQNAI : AI
{
    private bool exited = false;
    private bool initResult = false;
    private TcpClient tcpClient;
    private HttpListener listener;

    public void init(bool force)
    {
        AiProcessParameter aiProcessParameter = new AiProcessParameter() { Port = 18799, VendorCode = "<VENDOR_CODE>", VendorKey = "<VENDOR_KEY>" };
        // The start and the probe run on the task queue, so init returns at once and isActive
        // stays false until that task succeeds.
        TaskManager.Get()
            .Enqueue(new SimpleTask(() => { StartAiProcess(aiProcessParameter); }));
    }

    private void StartAiProcess(AiProcessParameter aiProcessParameter)
    {
        try
        {
            if (exited) return;
            var sqnSdkPath = AppDomain.CurrentDomain.BaseDirectory + "extend/sqn/sanqingniaosdk-server/sanqingniaosdk-server.exe";
            if (!File.Exists(sqnSdkPath))
            {
                Toast.WaringGlobal($"找不到小象/三青鸟Ai启动项，请检查{sqnSdkPath}是否存在", 2);
                LogHelper.Warn($"找不到小象/三青鸟Ai启动项，请检查{sqnSdkPath}是否存在");
                return;
            }

            // A server already running under this process name is reused rather than started a
            // second time.
            if (!serverIsRuning())
            {
                var process = new Process
                {
                    StartInfo =
                    {
                        FileName = sqnSdkPath,
                    }
                };
                process.Start();

                // This pause gives a freshly started server time to listen. If it is not ready
                // yet, the info request fails and initResult stays false.
                Thread.Sleep(1000);
            }

            var echeckInfo = SqnHttpRequester.PostSync<LorsaliaResult<DeviceGetInfoResult>>("/rpc/device/get/info", "");
            // A failed probe only shows and logs the error. Nothing retries it, so a later init
            // call is needed.
            if (!echeckInfo.RequestSQNIsSuccess())
            {
                Toast.WaringGlobal($"小象/三青鸟AI识别初始化失败:{echeckInfo.getErrMsg()}", 2);
                LogHelper.Info($"小象/三青鸟AI识别初始化失败:{echeckInfo.getErrMsg()}");
                return;
            }
            initResult = true;
        }
        catch (Exception e)
        {
            // Exceptions are logged and swallowed, which also leaves initResult false.
            LogHelper.Warn($"sanqingniaosdk process exited, exception message: {e}");
        }
    }

    private bool serverIsRuning()
    {
        var processName = "sanqingniaosdk-server";
        // GetProcessesByName matches the name without the .exe extension.
        var processes = Process.GetProcessesByName(processName);
        return processes.Length>0;
    }

    public void close(bool force)
    {
        initResult = false;
        tcpClient?.Close();
    }

    public bool InitResult()
    {
        return false;
    }

    public ReturnProMessage aiMatch(bool stable, float weight)
    {
        // A stable reading is sent as status 1 and a floating one as 0. forceMatching asks for a
        // match either way.
        dynamic jsonObject = new RestSharp.JsonObject()
        {
            ["weight"] = weight,
            ["status"] = stable ? 1 : 0,
            ["forceMatching"] = true
        };
        var result = SqnHttpRequester.PostSync<LorsaliaResult<ProInfo>>("/rpc/ai/unsafe/matching", JsonConvert.SerializeObject(jsonObject));
        // A failed request yields null rather than an empty message, so callers must handle null.
        if (!result.RequestSQNIsSuccess()) return null;
        // requestId must be kept by the caller and passed back to aiLearn for the chosen product.
        // Each SKU keeps only its code.
        var returnProMessage = new ReturnProMessage()
        {
            requestId = result.data.id,
            data = ((List<SQNPro>)result.data.skuList).Select(pro => new ReturnPro() { code = pro.code }).ToList()
        };
        return returnProMessage;
    }

    public void aiLearn(string requestId, OrderPro pro)
    {
        var code = pro?.Barcode;
        var name = pro?.Name;
        // A product without a barcode is not sent for learning.
        if (code.IsEmpty()) return;
        // For a weighed item with a 13-character barcode, only characters 2 to 6 are sent. For
        // example, 2812345012342 becomes 12345.
        if (pro!=null && pro.Type == "散称" && pro.Barcode.Length==13)
            code = code.Substring(2, 5);
        dynamic jsonObject = new RestSharp.JsonObject
        {
            ["id"] = requestId,
            ["sku"] = new RestSharp.JsonObject
            {
                ["code"] = code, 
                ["name"] = name
            }
        };
        string body = JsonConvert.SerializeObject(jsonObject);
        // The body is built before queueing, and the post runs later on the task manager. aiLearn
        // does not wait, and the server's reply is ignored.
        TaskManager.Get().Add2Stack(new SimpleTask(() =>
        {
            SqnHttpRequester.PostSync<LorsaliaResult<object>>("/rpc/ai/fast/learning", body);
        }), "DEF_QUEUE_TAG", 50);
    }


    public SfResult active(string storeNo, string license)
    {
        return null;
    }

    public bool isActive()
    {
        return initResult;
    }

    public bool CleatLearningData()
    {
        return false;
    }

    public bool CleatLearningDataByCode(string code)
    {
        return false;
    }

    public ReturnEduceMessage EduceLearningData()
    {
        return null;
    }

    public string ImportLearningData(string url)
    {
        return "";
    }

    public string releaseRegister()
    {
        return "";
    }
}
