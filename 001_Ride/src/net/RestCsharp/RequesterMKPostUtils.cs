/*
 * Calls a remote service with a JSON POST whose parameters carry a SHA-1 digest. PostSync fills in
 * timestamp, shopId and appid on the caller's map. GetRsaSign then builds a sorted key=value query
 * plus the secret and hashes it through EncryptData. The whole map is posted as JSON and the call
 * blocks on the reply. Only a reply whose result field matches the expected text counts as
 * success, and every failure surfaces as an Exception prefixed with a network message.
 */
using Ride.module.shop;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace Ride.net.RestCsharp
{
    public class RequesterMKPostUtils
    {
        private const string secret = "YOUR_MK_SECRET";

        /// <summary>
        /// A null map is replaced by an empty one. Otherwise the caller's map is changed in place,
        /// and REPLACE overwrites any values it already held for these keys, including an earlier
        /// sign.
        /// </summary>
        public static TResult PostSync<TResult>(string url, Map<string, string> paramsMap = null) where TResult : new()
        {
            if (paramsMap == null)
                paramsMap = new Map<string, string>();
            paramsMap.Put("timestamp", DateUtils.getTimeStamp() + "", KeyAlreadyExistAction.REPLACE);
            paramsMap.Put("shopId", ShopConfigUtils.Get().GetShopId(), KeyAlreadyExistAction.REPLACE);
            paramsMap.Put("appid", "YOUR_MK_APP_ID", KeyAlreadyExistAction.REPLACE);
            // The sign is computed after the other three fields are set, so it covers them.
            // GetRsaSign skips any existing sign key anyway.
            paramsMap.Put("sign", GetRsaSign(paramsMap), KeyAlreadyExistAction.REPLACE);
            string jsonStr = JsonUtils.ToJson(paramsMap);
            try
            {
                // 使用 HttpClient 发送请求
                using (var client = new HttpClient())
                {
                    var content = new StringContent(jsonStr, Encoding.UTF8, "application/json");
                    var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
                    var response = client.SendAsync(request);
                    // Result blocks the calling thread until the response arrives.
                    if (response.Result.IsSuccessStatusCode)
                    {
                        // 读取响应内容
                        var readAsStringAsyncTask = response.Result.Content.ReadAsStringAsync();
                        string responseBody = readAsStringAsyncTask.Result;

                        // 反序列化响应数据
                        var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(responseBody);
                        var resultStr = (string)jsonObject["result"];
                        // On success the full body, not just a data field, is deserialized into
                        // TResult. Otherwise the error field becomes the exception message.
                        if (resultStr.NotEmpty() && resultStr.Equals("成功"))
                        {
                            return JsonUtils.FromJson<TResult>(responseBody, false);
                        }
                        else
                        {
                            throw new Exception((string)jsonObject["error"]);
                        }
                    }
                    else
                    {
                        throw new Exception($"网络不给力:美客接口失败");
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception, including the ones thrown above, is logged and replaced by a
                // new one carrying the prefix plus the original text. The original is not kept as
                // the inner exception.
                LogHelper.Warn(e, "美客请求失败：");
                string msg = "网络不给力";
                if (!object.ReferenceEquals(e.Message, null))
                {
                    msg += "：" + e.Message;
                }
                throw new Exception(msg);
            }
        }

        private static string GetRsaSign(Map<string, string> map)
        {
            string queryStr = "";
            // SortedDictionary orders keys with the default string comparer, sign is skipped, and
            // double quotes are removed from values. For example, {appid:x, shopId:5,
            // timestamp:100} gives "appid=x&shopId=5&timestamp=100&secret=…" before hashing.
            SortedDictionary<string, string> dictionary = new SortedDictionary<string, string>(map);
            StringBuilder sb = new StringBuilder();
            foreach (var parameter in dictionary)
            {
                var key = parameter.Key;
                if ("sign".Equals(key))
                {
                    continue;
                }
                var value = parameter.Value;
                sb.Append(sb.Length == 0 ? "" : "&");
                if (value is string str)
                {
                    var str2 = str.Replace("\"", "");
                    sb.Append(key).Append("=").Append(str2);
                }
                else
                {
                    // A null value fails the string pattern and appends nothing, which leaves
                    // "key=" in the text.
                    sb.Append(key).Append("=").Append(value);
                }
            }
            queryStr = sb.ToString() + "&secret=YOUR_MK_SECRET";
            return EncryptData(queryStr, secret);
        }

        /// <summary>
        /// sha1加密
        /// </summary>
        /// <param name="content"></param>
        /// <param name="privateKey"></param>
        /// <returns></returns>
        public static string EncryptData(string content, string privateKey)
        {
            try
            {
                // Returns the 40-character lowercase hex of the SHA-1 digest, or null if hashing
                // throws.
                using (SHA1 sha1 = SHA1.Create())
                {
                    byte[] contentBytes = Encoding.UTF8.GetBytes(content);
                    byte[] hash = sha1.ComputeHash(contentBytes);
                    StringBuilder hashStringBuilder = new StringBuilder();
                    foreach (byte b in hash)
                    {
                        hashStringBuilder.Append(b.ToString("x2"));
                    }
                    return hashStringBuilder.ToString();
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
