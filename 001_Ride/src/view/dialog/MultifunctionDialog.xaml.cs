/*
 * Shows a web page full screen in WebView2 and serves as the bridge between that page and the
 * local program. The constructor appends the stored token to the URL. InitData then starts
 * InitializeAsync, which sets up the browser, clears its data, navigates and subscribes
 * WebView2WebMessageReceived. The page posts JSON requests whose name selects an action: reply
 * with the token or SN, store label settings, print labels, zero the scale, post a recharge
 * refund, show a toast or confirm box, or open a nested dialog. Replies go back through
 * PostWebMessageAsString with the request's prop as their name. A nested dialog takes over the
 * messages while it is open, and this dialog re-initializes when it closes.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Wpf;
using Ride.hardware.scale;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.net.util;
using Ride.util;
using Ride.hardware.printer;

namespace Ride.view.dialog
{
    public partial class MultifunctionDialog : BaseDialog
    {
        /// <summary>
        /// Holds the page URL with the token appended; it is used both for navigation and as the
        /// reference origin in IsSameOrigin.
        /// </summary>
        private string Url;
        /// <summary>
        /// Invoked only by the "upData" message, with the string "更新".
        /// </summary>
        private Action<string> Action;

        public MultifunctionDialog(String url, Action<string> action = null, Window window = null) : base(window)
        {
            if (!url.Contains("?"))
            {
                url += "?token="+ LocalData.Get("TOKEN", "");
            }
            else
            {
                url += "&token="+ LocalData.Get("TOKEN", "");
            }

            Url = url;
            Action = action;
            InitializeComponent();
        }

        protected override void InitData()
        {
            // The call returns at the first await, and failures are caught and reported inside
            // InitializeAsync.
            InitializeAsync();
        }

        public override void InitView()
        {
            FullScreen();
        }

        async void InitializeAsync()
        { 
            try
            {
                // The environment is created only on the first run; a re-run after a nested dialog
                // closes skips this block.
                if (webView.CoreWebView2 == null)
                {
                    // 创建环境配置
                    CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions();
                    // 设置浏览器环境
                    CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, null, options);
                    // 初始化 WebView2
                    await webView.EnsureCoreWebView2Async(environment);
                }
                // 如果需要注册事件前先注销（解决 WebMessageReceived 不断绑定导致多次触发的问题）
                if (webView.CoreWebView2 != null)
                {
                    // Removing the handler before it is added again at the end keeps one
                    // subscription however many times this runs; removing a handler that was never
                    // added has no effect.
                    webView.CoreWebView2.WebMessageReceived -= WebView2WebMessageReceived;
                    
                    webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                    // 清除全部浏览数据
                    await webView.CoreWebView2.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.AllProfile);
                }

                // Returns at once when the core already exists; otherwise it initializes with the
                // default environment.
                await webView.EnsureCoreWebView2Async(null, null);
                webView.CoreWebView2.Navigate(Url);
                webView.CoreWebView2.WebMessageReceived += WebView2WebMessageReceived;

            } catch(Exception e)
            {
                // Only the part before '?' is logged, which keeps the appended token out of the
                // log.
                LogHelper.Warn("初始化多功能界面失败：" + e.Message + ",路径：" + Url.Split('?')[0]);
                // Waits 1000 ms, then moves to the UI thread to ask whether to install the
                // runtime; choosing confirm runs ProcessStartUtile.ProcessStart.
                PostDelay(() => 
                {
                    RunOnUiThread(() =>
                    {
                        this.AlertDialog("界面初始化失败，可能是缺少运行环境，是否前往安装? ", () =>
                            {
                                ProcessStartUtile.ProcessStart();
                            }, null,
                            "确定", "取消", "");
                    });
                }, 1000);
            }
        }

        private void WebView2WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Messages from any origin other than Url's are dropped before parsing.
            if (!IsSameOrigin(e.Source)) return;
            String dataStr = e.TryGetWebMessageAsString();
            // In each request, name picks the action, url often serves as the key into parameter,
            // and prop is echoed back as the reply's name.
            RequestHttp requestHttp = JsonUtils.FromJson<RequestHttp>(dataStr,false);
            string name = requestHttp.name;
            string url = requestHttp.url;
            // Messages with an empty name are ignored.
            if (name.NotEmpty())
            {
                switch (name)
                {
                    case "getToken":
                        // errcode "0" with name set to the request's prop lets the page match this
                        // reply to its request.
                        webView.CoreWebView2.PostWebMessageAsString(
                            JsonUtils.ToJson(new NewStringBaseResult
                            {
                                errcode = "0",
                                name = requestHttp.prop,
                                data = LocalData.Get("TOKEN","")
                            }));
                        break;
                    case "getSn":
                        webView.CoreWebView2.PostWebMessageAsString(
                           JsonUtils.ToJson(new NewStringBaseResult
                           {
                               errcode = "0",
                               name = requestHttp.prop,
                               data = PubParamUtils.getSN()
                           }));
                        break;
                    case "getKv":
                        break;
                    case "putKv":
                        // The payload is stored in parameter under the key given by url; only
                        // "priceLabelConfig" is acted on, and six of its fields are copied into
                        // DeviceSetting.
                        String paramS = requestHttp.parameter.Get(url);
                        switch (url)
                        {
                            case "priceLabelConfig":
                                PriceLabelConfigModel priceLabelConfigModel = JsonUtils.FromJson<PriceLabelConfigModel>(paramS,false);
                                GlobalSetting.Get().DeviceSetting.TEemplateId=priceLabelConfigModel.template_id;
                                GlobalSetting.Get().DeviceSetting.PrintPriceSizeFontSize = priceLabelConfigModel.print_price_font_size;
                                GlobalSetting.Get().DeviceSetting.PrintVipPriceSizeFontSize = priceLabelConfigModel.print_vip_price_font_size;
                                GlobalSetting.Get().DeviceSetting.PrintDirection = priceLabelConfigModel.print_direction;
                                GlobalSetting.Get().DeviceSetting.PrintProductBarCode = priceLabelConfigModel.print_product_bar_code;
                                GlobalSetting.Get().DeviceSetting.PrintProductZZType = priceLabelConfigModel.print_product_ZZ_type;
                                break;
                        }
                        break;

                    case "labelPrintTest":
                        {
                            String paramStr = requestHttp.parameter.Get(url);
                            PriceLabelConfigModel priceLabelConfigModel = JsonUtils.FromJson<PriceLabelConfigModel>(paramStr,false);
                            // Prints a test label straight from the posted config without storing
                            // it in DeviceSetting.
                            CreateAndPrintTagFormat.CreateAndPrintTagV2(priceLabelConfigModel);
                        }
                        break;
                    // Both message names share the same print path.
                    case "labelPrintRang":
                    case "labelPrint":
                        {
                            String paramStr = requestHttp.parameter.Get(url);
                            List<LabelPrintProduct> labelPrintProductList = JsonUtils.FromJson<List<LabelPrintProduct>>(paramStr,false);
                            CreateAndPrintTagFormat.CreateAndPrintTag(labelPrintProductList);
                        }
                        break;
                    case "labelPrintPackage":
                        {
                            String paramStr = requestHttp.parameter.Get(url);
                            List<LabelPrintProduct> labelPrintProductList = JsonUtils.FromJson<List<LabelPrintProduct>>(paramStr,false);
                            CreateAndPrintTagFormat.LabelPrintPackage(labelPrintProductList);
                        }
                        break;
                    case "loading":
                        String loadingStr = requestHttp.parameter.Get(requestHttp.url);
                        // Only the exact string "true" shows the loading bar; any other value
                        // hides it.
                        pbLoading.Visibility = loadingStr.Equals("true") ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case "onBack":
                        Close();
                        break;
                    case "upData":
                        Action?.Invoke("更新");
                        break;
                    case "openWindow":
                        // Opens only same-origin URLs, appending H5Types=1 with '?' or '&' as in
                        // the constructor.
                        if (!IsSameOrigin(requestHttp.url))
                        {
                            LogHelper.Warn("忽略打开窗口请求,路径：" + requestHttp.url);
                            break;
                        }
                        if (!requestHttp.url.Contains("?"))
                        {
                            requestHttp.url += "?H5Types=1";
                        }
                        else
                        {
                            requestHttp.url += "&H5Types=1";
                        }
                        ShowMultifunctionDialog(requestHttp.url);
                        break;
                    case "weightZero":
                        //调用称重置零
                        ScaleManager.Get().Zero();
                        break;
                    case "rechargeRefundEvent":
                        try
                        {
                            // This payload sits under the fixed key "payDialog", not under url;
                            // its fields are renamed for the API, e.g. recharNo is sent as "no".
                            String paramStr = requestHttp.parameter.Get("payDialog");
                            JObject jObject = JObject.Parse(paramStr);
                            var vip_no = (string)jObject["vip_no"];
                            var payMethod = (string)jObject["payMethod"];
                            var inPrice = (string)jObject["inPrice"];
                            var inOrigPrice = (string)jObject["inOrigPrice"];
                            var recharNo = (string)jObject["recharNo"];
                            ParamsMap map = new ParamsMap();
                            map.Put("vip_no", vip_no);
                            map.Put("no", recharNo);
                            map.Put("pay_method", payMethod);
                            map.Put("price", inPrice);
                            map.Put("original_price", inOrigPrice);
                            map.Put("create_time", DateUtils.GetCurFormatDate() +"");

                            HttpRequester.Post<net.Result.BaseResult>(ApiClient.RECHARGE_REFUND, map,
                                (data) =>
                                {
                                    // The response may arrive after the dialog has closed; then no
                                    // toast, print or Close happens.
                                    if (isClosed)
                                    {
                                        return;
                                    }
                                    if (data.IsSucceed())
                                    {
                                        Toast.SuccessGlobal("退款成功");
                                        //退款打印小票
                                        PrintManager.Get().PrintMemberRefundTicket(map);
                                        Close();
                                    }
                                    else
                                    {
                                        Toast.WaringGlobal(data.getErrMsg());
                                    }
                                }, (err) =>
                                {
                                    if (isClosed)
                                    {
                                        return;
                                    }
                                    Toast.WaringGlobal(err);
                                }
                            );
                        }
                        catch (Exception err)
                        {
                            // Parse errors and request-setup errors are only logged, and the page
                            // gets no reply.
                            LogHelper.Warn(err,"会员充值退款失败");
                        }
                        break;
                    case "weightEvent":
                        //弹窗称重
                        break;
                    case "toast":
                        //消息提示
                        String toastStr = requestHttp.parameter.Get(requestHttp.url);
                        Toast.InfoGlobal(toastStr);
                        break;
                    case "showConfirm":
                        String showConfirmStr = requestHttp.parameter.Get(requestHttp.url);
                        // Replies "1" when the user confirms and "0" when they cancel, both under
                        // the request's prop.
                        this.AlertDialog(showConfirmStr, () =>
                            {
                                webView.CoreWebView2.PostWebMessageAsString(
                                JsonUtils.ToJson(new NewStringBaseResult
                                {
                                    errcode = "0",
                                    name = requestHttp.prop,
                                    data = "1"
                                })
                            );
                            }, () => {
                                webView.CoreWebView2.PostWebMessageAsString(
                                JsonUtils.ToJson(new NewStringBaseResult
                                {
                                    errcode = "0",
                                    name = requestHttp.prop,
                                    data = "0"
                                })
                            );
                            },
                           "确定", "取消", "");
                        break;
                }
            }
        }

        /// <summary>
        /// 判断地址是否与当前界面地址同源
        /// </summary>
        private bool IsSameOrigin(string url)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(Url)) return false;
            Uri baseUri;
            Uri targetUri;
            if (!Uri.TryCreate(Url, UriKind.Absolute, out baseUri)) return false;
            if (!Uri.TryCreate(url, UriKind.Absolute, out targetUri)) return false;
            return Uri.Compare(baseUri, targetUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// 显示新窗口
        /// </summary>
        /// <param name="url">路径</param>
        private void ShowMultifunctionDialog(String url)
        {
            // While the nested dialog is open, this page's messages go unhandled; the Closed
            // handler re-runs InitializeAsync, which subscribes again and reloads Url.
            if (webView.CoreWebView2 != null) webView.CoreWebView2.WebMessageReceived -= WebView2WebMessageReceived;
            // After 100 ms a modal nested dialog opens with no callback; its constructor appends
            // the token after H5Types.
            PostDelay(() =>
            {
                MultifunctionDialog multifunctionDialog = new MultifunctionDialog(url);
                multifunctionDialog.Closed += (sender, args) =>
                {
                    InitializeAsync();
                };
                multifunctionDialog.ShowDialog();
            }, 100);
        }
    }
}
