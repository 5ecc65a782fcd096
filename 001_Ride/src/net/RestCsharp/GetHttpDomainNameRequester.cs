/*
 * Sends signed POST requests to domain-name service URLs: PostSync blocks and returns the
 * deserialized reply, while Post uploads a batch of DomainNameLog records asynchronously. Both add
 * a token header computed as the lowercase MD5 of DateUtils.GetCurDate followed by a fixed string,
 * so the token changes whenever that date string does. Post reports only success or failure,
 * through the Success callback run on the WPF UI thread.
 */
namespace Ride.net.RestCsharp
{
    using System;
    using RestSharp;
    using System.Collections.Generic;
    using Ride.module.shop;
    using Ride.module.shop.model;
    using Ride.net.util;
    using System.Windows;
    using Ride.util;
    using System.Net;
    using System.Windows.Threading;

    public class GetHttpDomainNameRequester
    {
        /// <summary>
        /// The single timeoutSecond sets the client, read/write and request timeouts in
        /// milliseconds; the default 2 gives 2000 ms each.
        /// </summary>
        public static TResult PostSync<TResult>(string url, int timeoutSecond = 2) where TResult : new()
        {
            RestClient restClient = new RestClient(url)
            {
                Timeout = timeoutSecond * 1000,
                ReadWriteTimeout = timeoutSecond * 1000
            };
            RestRequest restRequest = new RestRequest(Method.POST)
            {
                Timeout = timeoutSecond * 1000
            };
            string curDate = DateUtils.GetCurDate();
            string str = "YOUR_DOMAIN_TOKEN_SECRET";
            string token = EncryptUtils.MD5(curDate + str).ToLower();
            restRequest.AddHeader("Token", token);
            IRestResponse<TResult> res = restClient.Execute<TResult>(restRequest);
            TResult data = res.Data;

            // There are three outcomes: RestSharp's own Data, a second parse of a non-empty body
            // with JsonUtils, or an exception when there is no body at all.
            if (data != null)
            {
                // Bodies of 4000 characters or more are not logged, which keeps large replies out
                // of the log.
                if (res.Content.Length < /*maxReadCount*/ 4000)
                    Logger.Net("Response Body>>>>  " + res.Content);
            }
            else if (res.Content.NotEmpty())
            {
                data = JsonUtils.FromJson<TResult>(res.Content);
            }
            else
            {
                Logger.Error("Response >>>>  " + JsonUtils.ToJson(res));
                String errMsg = "网络不给力";
                // RestSharp's message replaces the generic network message only when it captured
                // an exception.
                if (res.ErrorException != null)
                    errMsg = res.ErrorMessage;
                throw new Exception(errMsg);
            }
            return data;
        }

        /// <summary>
        /// This returns at once. success gets true only for HTTP 200 and false for any other
        /// status; a null success means nothing is reported.
        /// </summary>
        public static void Post<T>(string url, List<DomainNameLog> list, Success<bool> success = null, Error err = null)
        {

            RestClient restClient = new RestClient(url);

            string pubParam1 = PubParamUtils.getVerNo();
            string pubParam2 = PubParamUtils.getSN();
            // The shop id and company id come from the local shop config and are sent as integers
            // via DecimalUtils.ParseInt.
            Shop shop = ShopConfigUtils.Get().GetShop();
            string id = shop.id;
            string companyId = shop.company_id;
            var body = new
            {
                pool = list, // 批量上传的数据


                // 参考公共参数配置 ，这些参数，拿到后前置填充
                pubParam1 = pubParam1,
                pubParam3 = "windows",
                pubParam2 = pubParam2,
                pubParam4 = DecimalUtils.ParseInt(id),
                pubParam5 = DecimalUtils.ParseInt(companyId),
                pubParam6 = "fast_iot_v2"
            };
            var restRequest = new RestRequest(Method.POST);

            restRequest.AddJsonBody(body);

            // The upload waits at most 2000 ms.
            restRequest.Timeout = 2000;

            string curDate = DateUtils.GetCurDate();
            string str = "YOUR_DOMAIN_TOKEN_SECRET";
            string token = EncryptUtils.MD5(curDate + str).ToLower();
            restRequest.AddHeader("token", token);
            restClient.ExecuteAsync<T>(restRequest, (res, req) =>
            {
                if (res.StatusCode.Equals(HttpStatusCode.OK))
                {
                    if (success != null) RunOnUIThread(() => success(true));
                }
                else
                {
                    if (success != null) RunOnUIThread(() => success(false));
                }
            });
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the RestSharp callback thread until the action has run on the
        /// UI thread.
        /// </summary>
        private static void RunOnUIThread(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }

        public delegate void Success<in T>(T data);

        public delegate void Error(string errMsg);
    }
}
