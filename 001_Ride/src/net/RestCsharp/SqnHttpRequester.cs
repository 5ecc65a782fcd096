/*
 * Posts JSON to a local HTTP service on loopback port 18799 and deserializes the reply into
 * TResult, blocking until it arrives. No code field in the body is checked; only the HTTP status
 * decides success.
 */
using Ride.util;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace Ride.net.RestCsharp
{
    public class SqnHttpRequester
    {
        public static TResult PostSync<TResult>(string interfaceName, string jsonData = "") where TResult : new()
        {
            
            // interfaceName is appended as-is, so it must start with "/". For example, "/a/b"
            // lands directly after the port.
            string url = "http://127.0.0.1:18799" + interfaceName;
            try
            {
                using (var client = new HttpClient())
                {
                    var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                    var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
                    var response = client.SendAsync(request);
                    if (response.Result.IsSuccessStatusCode)
                    {
                        var readAsStringAsyncTask = response.Result.Content.ReadAsStringAsync();
                        string responseBody = readAsStringAsyncTask.Result;
                        return JsonUtils.FromJson<TResult>(responseBody, false);
                    }
                    else
                    {
                        string message = $"三青鸟接口调用失败,路径：" + interfaceName;
                        throw new Exception(message);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including the non-success case that names the path, is rethrown
                // with only its message.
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
