/*
 * Forwards a JSON command to a local HTTP service on the loopback interface and returns its reply
 * as TResult. The call blocks until the reply arrives. A status other than "0", a non-success HTTP
 * status or any other error becomes an Exception whose message starts with a network prefix.
 */
using Ride.util;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace Ride.net.RestCsharp
{
    public class SfHttpRequester
    {

        public static TResult PostSync<TResult>(string jsonData = null) where TResult : new()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // With the default null jsonData, the StringContent constructor throws
                    // ArgumentNullException, which the catch rewraps.
                    var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:5567/cmd/") { Content = content };
                    var response = client.SendAsync(request);
                    if (response.Result.IsSuccessStatusCode)
                    {
                        var readAsStringAsyncTask = response.Result.Content.ReadAsStringAsync();
                        string responseBody = readAsStringAsyncTask.Result;
                        var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(responseBody);
                        var codeStr = (string)jsonObject["status"];
                        // Success requires status "0", in which case the whole body is
                        // deserialized. Otherwise the msg field becomes the error text.
                        if (codeStr.Equals("0"))
                        {
                            return JsonUtils.FromJson<TResult>(responseBody, false);
                        }
                        else
                        {
                            throw new Exception((string)jsonObject["msg"]);
                        }
                    }
                    else
                    {
                        throw new Exception($"网络不给力:食方接口调用失败");
                    }
                }
            }
            catch (Exception e)
            {
                string msg = "网络不给力";
                if (!object.ReferenceEquals(e.Message, null))
                {
                    msg += "：" + e.Message;
                }
                throw new Exception(msg);
            }
        }
    }
}
