/*
 * Hosts a web page in a WebView2 control and passes requests between that page and the local
 * device. On data init the control gets a fresh environment, its browsing data is cleared, the
 * page URL is loaded and a message handler is attached. Each message whose source shares the
 * page's scheme and host is parsed into a request whose name picks an action: a backend call,
 * returning the token or serial number, saving print settings, printing, a toast or confirm box,
 * or opening another page. Replies go back as JSON that carries the request's prop value as their
 * name. The handler is detached while a nested page dialog is open.
 */
using Microsoft.Web.WebView2.Core;
using Ride.module.order.model;
using Ride.module.setting;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.net.result;
using Ride.net.util;
using Ride.util;
using Ride.view.dialog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Ride.hardware.printer;

namespace Ride.view.window
{
    /// <summary>
    /// TagTemplateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TagTemplateWindow : BaseDialog
    {
        /// <summary>
        /// Address last passed to InitializeAsync. IsFromPageOrigin compares each message's source
        /// against it, so it has to be set before the handler is attached, and InitializeAsync sets
        /// it first.
        /// </summary>
        private string _pageUrl;

        public TagTemplateWindow(Window windows) : base(windows)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            // Loading starts without being awaited because InitializeAsync is async void, so its
            // failures are handled inside it and not here.
            InitializeAsync("https://iot.pos-vendor.example/#/newNewprinterSetting?H5Types=1&winPos=true");
            ViewOnClick.OnClickDown(crlBack, delegate (object sender, MouseButtonEventArgs args)
            {
                this.Close();
                // Marks the mouse event handled so it stops routing to parent elements once the
                // window closes.
                args.Handled = true;
            });
        }


        public override void InitView()
        {
            FullScreen(false);
        }

        private async void InitializeAsync(string url)
        {
            // An empty address leaves the view blank and keeps _pageUrl unchanged.
            if (url.IsEmpty()) return;
            _pageUrl = url;
            try
            {
                // The environment is created only when the control has none yet; later calls reuse
                // the existing CoreWebView2.
                if (webView.CoreWebView2 == null)
                {
                    var options = new CoreWebView2EnvironmentOptions();
                    var environment = await CoreWebView2Environment.CreateAsync(null, null, options);
                    await webView.EnsureCoreWebView2Async(environment);
                }

                if (webView.CoreWebView2 != null)
                {
                    // Detaching before the later attach stops a repeated call from subscribing the
                    // handler twice, which would run every request twice.
                    webView.CoreWebView2.WebMessageReceived -= WebView2WebMessageReceived;
                    webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                    // Clears the stored browsing data of the whole profile so the page starts
                    // without data left from an earlier load.
                    await webView.CoreWebView2.Profile.ClearBrowsingDataAsync
                        (CoreWebView2BrowsingDataKinds.AllProfile);
                }

                await webView.EnsureCoreWebView2Async(null);
                webView.CoreWebView2.Navigate(url);
                // The handler is attached after Navigate is issued, pairing with the detach above.
                webView.CoreWebView2.WebMessageReceived += WebView2WebMessageReceived;
            }
            catch (Exception e)
            {
                LogHelper.Warn("界面初始化失败: " + e.Message);
                // The alert appears after a one-second delay on the UI thread. The confirm button
                // runs ProcessStartUtile.ProcessStart and cancel passes no action.
                PostDelay(() => RunOnUiThread(delegate
                {
                    AlertDialog("界面初始化失败，可能是缺少运行环境，是否前往安装? ",
                        ProcessStartUtile.ProcessStart, null, "确定", "取消");
                }), 1000);
            }
        }

        private bool IsFromPageOrigin(string source)
        {
            Uri page, sender;
            return Uri.TryCreate(_pageUrl, UriKind.Absolute, out page)
                   && Uri.TryCreate(source, UriKind.Absolute, out sender)
                   && Uri.Compare(page, sender, UriComponents.SchemeAndServer, UriFormat.Unescaped,
                       StringComparison.OrdinalIgnoreCase) == 0;
        }

        private void WebView2WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            if (!IsFromPageOrigin(e.Source)) return;
            var v = e.TryGetWebMessageAsString();
            // The message body is JSON. Name chooses the action, url and parameter carry its data,
            // and prop is echoed back as the reply's name so the page can match each reply to its
            // request.
            var requestHttp = JsonUtils.FromJson<RequestHttp>(v);
            var name = requestHttp.name;
            if (!name.NotEmpty()) return;
            var url = requestHttp.url;
            switch (name)
            {
                case "requestWwj":
                    // Waits for the POST to return. Only a successful result is forwarded to the
                    // page; otherwise a global warning toast is shown and the page gets no reply.
                    var dto = HttpRequester.PostSync<HandoverReportResult>(url, requestHttp.parameter, 10, "WWJ");
                    if (dto.IsSucceed())
                    {
                        dto.name = requestHttp.prop;
                        webView.CoreWebView2.PostWebMessageAsString(JsonUtils.ToJson(dto));
                    }
                    else
                    {
                        Toast.WaringGlobal("请求交接班数据异常");
                    }
                    break;
                case "getToken":
                    webView.CoreWebView2.PostWebMessageAsString(JsonUtils.ToJson(
                        new NewStringBaseResult()
                        {
                            errcode = "0", name = requestHttp.prop,
                            data = LocalData.Get("TOKEN","")
                        }));
                    break;
                case "getSn":
                    webView.CoreWebView2.PostWebMessageAsString(JsonUtils.ToJson(
                        new NewStringBaseResult()
                            { errcode = "0", name = requestHttp.prop,
                                data = PubParamUtils.getSN() }));
                    break;
                case "getKv":
                  
                    break;
                case "loading":
                    
                    break;
                case "putKv":
                    // Here url is a key rather than an address. It names the settings block and
                    // selects the parameter entry that holds its JSON.
                    var jsonStr = requestHttp.parameter.Get(url);
                    switch (url)
                    {
                        case "priceLabelConfig":
                            // The price label JSON is split into separate device settings and is
                            // also kept whole in CustomPagePrintModel.
                            var printModel=JsonUtils.FromJson<CustomPagePrintModel>(jsonStr);
                            GlobalSetting.Get().DeviceSetting.TEemplateId = printModel.template_id;
                            GlobalSetting.Get().DeviceSetting.PrintPriceSizeFontSize = printModel.print_price_font_size;
                            GlobalSetting.Get().DeviceSetting.PrintVipPriceSizeFontSize = printModel.print_vip_price_font_size;
                            GlobalSetting.Get().DeviceSetting.PrintDirection = printModel.print_direction;
                            GlobalSetting.Get().DeviceSetting.PrintProductBarCode = printModel.print_product_bar_code;
                            GlobalSetting.Get().DeviceSetting.PrintProductZZType = printModel.print_product_ZZ_type;
                            GlobalSetting.Get().DeviceSetting.CustomPagePrintModel = jsonStr;
                            break;
                        case "handoverPrintConfig":
                            GlobalSetting.Get().DeviceSetting.PrintHandOver = jsonStr;
                            break;
                    }
                    break;
                case "print":
                    // The print payload is stored under the key "print" itself and is read as a
                    // list of string lists for the handover ticket printer.
                    var res = requestHttp.parameter.Get(name);
                    var jsonStrList = JsonUtils.FromJson<List<List<string>>>(res);
                    PrintManager.Get().PrintHandoverTicket(jsonStrList);
                    break;
                case "labelPrintTest":
                    // Follows the same key convention as putKv: url names the parameter entry that
                    // holds the label configuration to print as a test tag.
                    var priceTagJsonStr = requestHttp.parameter.Get(url);
                    var priceTagConfig=JsonUtils.FromJson<PriceLabelConfigModel>(priceTagJsonStr);
                    CreateAndPrintTagFormat.CreateAndPrintTagV2(priceTagConfig);
                    break;
                case "ticketPrintTest":
                    // Builds a sample order for a test receipt: 1 × 50 plus 2 × 25 gives 100,
                    // which matches the single paid cash entry of 100. Both times are the current
                    // timestamp in seconds, as strings.
                    var order = new Order()
                    {
                        pro_list = new List<OrderPro>()
                        {
                            new OrderPro(){ Name = "测试商品", Num = 1, Price = 50, UnitName = "个"},
                            new OrderPro(){ Name = "散称测试", Num = 2, Price = 25, UnitName = "kg"},
                        },
                        pay_list = new List<PayMethod>()
                        {
                            new PayMethod(){ name = "现金支付", paid = true, price = 100}
                        },
                        finish_time = DateUtils.getTimeStampSeconds().ToString(),
                        create_time = DateUtils.getTimeStampSeconds().ToString(),
                        remark = "测试打印",
                    };
                    PrintManager.Get().PrintOrderTicket(order);
                    break;
                case "toast":
                    Toast.InfoGlobal(requestHttp.parameter.Get(requestHttp.url));
                    break;
                case "showConfirm":
                    var message = requestHttp.parameter.Get(requestHttp.url);
                    // The page receives data "1" from the first callback and "0" from the second,
                    // both under the request's prop name.
                    AlertDialog(message,
                        () =>
                        {
                            webView.CoreWebView2.PostWebMessageAsString
                            (JsonUtils.ToJson(new NewStringBaseResult()
                            {errcode = "0", name = requestHttp.prop, data = "1"}));
                        }, () =>
                        {
                            webView.CoreWebView2.PostWebMessageAsString
                            (JsonUtils.ToJson(new NewStringBaseResult()
                                {errcode = "0", name = requestHttp.prop, data = "0"}));
                        });
                    break;
                case "openWindow":
                    // Adds H5Types=1 with the right separator, so /a becomes /a?H5Types=1 and
                    // /a?x=1 becomes /a?x=1&H5Types=1.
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
            }
        }

        /// <summary>
        /// 打开多功能页面弹框
        /// </summary>
        /// <param name="url"></param>
        private void ShowMultifunctionDialog(string url)
        {
            //关闭监听事件
            if (webView.CoreWebView2 != null)
            {
                // This page's messages go unhandled while the nested dialog is open.
                webView.CoreWebView2.WebMessageReceived -= WebView2WebMessageReceived;
            }

            // The dialog is created after a 100 ms delay through PostDelay.
            PostDelay(() =>
            {
                var dialog = new MultifunctionDialog(url);
                //关闭多功能页面弹框后，再开启界面监听
                dialog.Closed += (sender, args) =>
                {
                    webView.CoreWebView2.WebMessageReceived += WebView2WebMessageReceived;
                };
                // ShowDialog is modal, and the Closed handler above reattaches the listener once
                // the dialog closes.
                dialog.ShowDialog();
            }, 100);
        }
    }
}
