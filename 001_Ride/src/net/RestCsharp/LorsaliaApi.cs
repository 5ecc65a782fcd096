/*
 * Sends signed, form-encoded POST requests to a backend and unwraps the JSON envelope it returns.
 * The three public request overloads turn their arguments into a key/value list and hand it to
 * RequestApi. RequestApi resolves relative paths, appends the app id, nonce, timestamp and an MD5
 * signature built by sign and GetMd5, writes the url-encoded body and deserializes the reply into
 * Res. A transport failure shows a toast and yields null, while a reply whose code is not "0"
 * throws. AsyncRequest runs the same call on the thread pool and only logs errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Ride.net;
using Ride.net.result;
using Ride.net.util;
using Ride.util;
using Ride.view;

namespace Ride.net.RestCsharp
{
    public static class LorsaliaApi
    {
        /// <summary>
        /// Copies the map into a fresh list, so the signing fields that RequestApi appends go into
        /// that list and not into the caller's map. A null map sends only those fields.
        /// </summary>
        public static object request<Res>(string url, Map<string, string> map = null) where Res : ApiResponse
        {
            var list = new List<KeyValuePair<string, string>>();
            if (map != null)
            {
                list.AddRange(map.Select(pair => new KeyValuePair<string, string>(pair.Key, pair.Value)));
            }
            return RequestApi<Res>(url, list);
        }

        /// <summary>
        /// Uses the base ApiResponse envelope. The signing fields are appended to the caller's own
        /// list.
        /// </summary>
        public static object request(string url, List<KeyValuePair<string, string>> data)
        {
            return RequestApi<ApiResponse>(url, data);
        }

        public static object request<Res>(string url, List<KeyValuePair<string, string>> data) where Res : ApiResponse
        {
            return RequestApi<Res>(url, data);
        }

        private static object RequestApi<Res>(string url, List<KeyValuePair<string, string>> data) where Res : ApiResponse
        {
            // Any url not starting with "http" is treated as a path and resolved through
            // DomainUtils.tp5. A url shorter than four characters makes Substring throw.
            if (url.Substring(0, 4) != "http")
            {
                url = DomainUtils.tp5("/" + url, null);
            }
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "post";
            httpWebRequest.Timeout = 5000;
            // This one endpoint gets 15-second request and read/write timeouts instead of the
            // 5-second default.
            if (url.Equals("http://api.shop.example/api/Product/getProductList"))
            {
                httpWebRequest.Timeout = 15000;
                httpWebRequest.ReadWriteTimeout = 15000;
            }
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            httpWebRequest.Headers.Add("token:" + LocalData.Get("TOKEN", ""));
            string appid = Config.get("appid", "YOUR_APP_ID", "app");
            string key2 = Config.get("key", "YOUR_APP_KEY", "app");
            // These five entries are appended to the caller's list itself. sign must run last, so
            // its digest covers appid, fromv2, nonce_str and timestamp but not the sign entry.
            data.Add(new KeyValuePair<string, string>("appid", appid));
            data.Add(new KeyValuePair<string, string>("fromv2", "winsoftware"));
            data.Add(new KeyValuePair<string, string>("nonce_str", "ssx2eHsojxss"));
            data.Add(new KeyValuePair<string, string>("timestamp", getTimestamp()));
            data.Add(new KeyValuePair<string, string>("sign", sign(data, key2)));
            // The body escapes keys and values with Uri.EscapeDataString, while the signature is
            // computed over the raw values. Null keys or values become empty strings here.
            string text = data.Aggregate("", (string current, KeyValuePair<string, string> k) => current + Uri.EscapeDataString(k.Key ?? "") + "=" + Uri.EscapeDataString(k.Value ?? "") + "&");
            text = text.TrimEnd('&');
            byte[] bytes = Encoding.GetEncoding("utf-8").GetBytes(text);
            Stream requestStream = httpWebRequest.GetRequestStream();
            requestStream.Write(bytes, 0, bytes.Length);
            WebResponse response;
            try
            {
                response = httpWebRequest.GetResponse();
            }
            catch (Exception ex)
            {
                Toast.Waring("接口响应失败：" + ex.Message, 2);
                return null;
            }
            Stream responseStream = response.GetResponseStream();
            StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string s = streamReader.ReadToEnd();
            streamReader.Close();
            response.Close();
            Res val = Newtonsoft.Json.JsonConvert.DeserializeObject<Res>(s);
            // Any code other than "0" throws with the url and the server message. On success only
            // the data part of the envelope is returned.
            if (val.GetCode() != "0")
            {
                throw new Exception("远程接口" + url + ",返回异常:" + val.GetMsg());
            }
            return val.GetData();
        }

        public static void AsyncRequest(string url, List<KeyValuePair<string, string>> data)
        {
            // Fire-and-forget: the result is discarded, and exceptions are logged with the url and
            // the JSON of data instead of being rethrown.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    request(url, data);
                }
                catch (Exception ex)
                {
                    LogHelper.Info("异步调用接口报错:" + url + ",data : " + JsonUtils.ToJson(data) + " , exception : " + ex.Message);
                }
            });
        }

        private static string getTimestamp()
        {
            // Subtracts the tick count of the Unix epoch and divides by 10,000,000 ticks per
            // second, which gives whole UTC seconds as a string.
            return (DateTime.Now.ToUniversalTime().Ticks - 621355968000000000L) / 10000000 + "";
        }

        private static string sign(List<KeyValuePair<string, string>> data, string key)
        {
            // Keys are sorted with the default string comparer and joined as key=value&, then
            // key=<app key> is appended. For example, [(b,2),(a,1)] with key k hashes
            // "a=1&b=2&key=k".
            data = (from o in data
                    orderby o.Key
                    select o).ToList();
            string text = data.Aggregate("", (string current, KeyValuePair<string, string> k) => current + k.Key + "=" + k.Value + "&");
            text = text + "key=" + key;
            return GetMd5(text).ToUpper();
        }

        private static string GetMd5(string str)
        {
            MD5 mD = MD5.Create();
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            // BitConverter gives dash-separated uppercase pairs such as "0A-FF". Removing the
            // dashes yields the 32-character hex form of the 16-byte MD5 digest.
            return BitConverter.ToString(mD.ComputeHash(bytes)).Replace("-", "");
        }
    }
}
