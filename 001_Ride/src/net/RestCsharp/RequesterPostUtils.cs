/*
 * Builds signed JSON requests for a payment channel and posts them synchronously. PostSync wraps
 * the caller's parameters as a reqData JSON string, adds ids, version and device id, and signs the
 * sorted key=value text with MD5 through GetSign. QrcPostSync puts one of the two nested payload
 * objects in reqData and signs through GetRsaSign, which hashes with SHA-1 and signs with an RSA
 * private key via EncryptData and GetPrivateKeyFromPKCS8. Both methods block on HttpClient,
 * require a specific code in the reply and rethrow any failure as an Exception with a network
 * prefix.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Ride.global;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using static Ride.net.RestCsharp.RequesterPostUtils;

namespace Ride.net.RestCsharp
{
    public static class RequesterPostUtils
    {

        /// <summary>
        /// 天阙通道请求
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="paramsMap">请求接口参数</param>
        /// <param name="isSignInTo">true为配置新 签到类接口</param>
        /// <returns></returns>
        public static TResult PostSync<TResult>(string url, Map<string, string> paramsMap = null, bool isSignInTo = false) where TResult : new()
        {
            // The signed fields live in this new map, so paramsMap itself is not changed.
            var map = new Map<string, object>();
            map.Put("reqData", JsonUtils.ToJson(paramsMap), KeyAlreadyExistAction.REPLACE);
            // reqId and timestamp come from two separate getTimeStamp calls.
            map.Put("reqId", DateUtils.getTimeStamp() + "", KeyAlreadyExistAction.REPLACE);
            map.Put("timestamp", DateUtils.getTimeStamp() + "", KeyAlreadyExistAction.REPLACE);
            var version = "1.0";
            // The sign-in variant differs in three places: version, the source of the device id,
            // and the signing key that GetSign chooses.
            if (isSignInTo) version = "0.0";
            map.Put("version", version, KeyAlreadyExistAction.REPLACE);
            map.Put("signType", "MD5", KeyAlreadyExistAction.REPLACE);
            map.Put("deviceId", isSignInTo ? DirectPayChannelUtils.Get()._ChannelInfo.serialNo : DirectPayChannelUtils.Get().deviceId, KeyAlreadyExistAction.REPLACE);
            // The sign is computed before it is added, so the digest covers every other field.
            var sign = GetSign(map, isSignInTo);
            map.Put("sign", sign, KeyAlreadyExistAction.REPLACE);
            var reqJsonStr = JsonUtils.ToJson(map);
            try
            {
                // 使用 HttpClient 发送请求
                using (var client = new HttpClient())
                {
                    var content = new StringContent(reqJsonStr, Encoding.UTF8, "application/json");
                    var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
                    var response = client.SendAsync(request);
                    if (response.Result.IsSuccessStatusCode)
                    {
                        // 读取响应内容
                        var readAsStringAsyncTask = response.Result.Content.ReadAsStringAsync();
                        string responseBody = readAsStringAsyncTask.Result;

                        // 反序列化响应数据
                        var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(responseBody);
                        var codeStr = (string)jsonObject["code"];
                        // A reply without a code field leaves codeStr null. Equals then throws
                        // NullReferenceException, which the catch below rewraps like any other
                        // failure.
                        if (codeStr.Equals("0000"))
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
                        string message = $"网络不给力:请求天阙通道接口失败";
                        throw new Exception(message);
                    }
                }
            }
            catch (Exception e)
            {
                // The log records which variant failed. The rethrown exception carries only the
                // original message text, not the original exception.
                LogHelper.Warn(e, $"天阙通道请求失败，是否为签到：{isSignInTo}：");
                string msg = "网络不给力";
                if (!object.ReferenceEquals(e.Message, null))
                {
                    msg += "：" + e.Message;
                }
                throw new Exception(msg);
            }
        }
        public static string GetSign(Map<string, object> map, bool isSignInTo = false)
        {
            // Entries are ordered by key and joined as key=value& using each value's ToString, so
            // reqData contributes its JSON string verbatim. The secret appended last depends on
            // isSignInTo.
            Dictionary<string, object> dictionary = map.OrderBy((KeyValuePair<string, object> parameter) => parameter.Key).ToDictionary((KeyValuePair<string, object> parameter) => parameter.Key, (KeyValuePair<string, object> parameter) => parameter.Value);
            string text = dictionary.Aggregate("", (string current, KeyValuePair<string, object> pair) => current + pair.Key + "=" + pair.Value + "&");
            if (isSignInTo)
            {
                text += "key=YOUR_SIGN_IN_KEY";
            }
            else
            {
                text = text + "key=" + DirectPayChannelUtils.Get()._BusinessSignIn;
            }
            return EncryptUtils.MD5(text);
        }

        /// <summary>
        /// Serialized as the reqData object when QrcPostSync applies for a QR code.
        /// </summary>
        public class SXFClient
        {
            public string appId { get; set; }
            public string deviceSn { get; set; }
        }

        /// <summary>
        /// Serialized as the reqData object when QrcPostSync queries the status of a QR code.
        /// </summary>
        public class SXFQrcCodeStatus
        {
            public string qrcodeUrl { get; set; }
        }

        // 获取二维码和二维码状态使用
        public static TResult QrcPostSync<TResult>(string url, Map<string, string> paramsMap = null, bool isApplyQrc = false) where TResult : new()
        {
            // A null map is replaced by an empty one, so the payload fields then stay null.
            if (paramsMap==null)
                paramsMap = new Map<string, string>();
            var map = new Map<string, object>();
            // Here reqData is an object, not a JSON string as in PostSync. GetRsaSign serializes
            // it to JSON before signing.
            if (isApplyQrc)
            {
                map.Put("reqData", new SXFClient
                {
                    appId = paramsMap.Get("appId"),
                    deviceSn = paramsMap.Get("deviceSn"),
                }, KeyAlreadyExistAction.REPLACE);
            }
            else
            {
                map.Put("reqData", new SXFQrcCodeStatus
                {
                    qrcodeUrl = paramsMap.Get("qrcodeUrl")
                }, KeyAlreadyExistAction.REPLACE);
            }
            map.Put("reqId", DateUtils.getTimeStamp() + "", KeyAlreadyExistAction.REPLACE);
            map.Put("timestamp", DateUtils.getTimeStamp() + "", KeyAlreadyExistAction.REPLACE);
            map.Put("version", "1.0", KeyAlreadyExistAction.REPLACE);
            // signType must agree with the sign below, which GetRsaSign produces as an RSA
            // signature over a SHA-1 hash.
            map.Put("signType", "RSA", KeyAlreadyExistAction.REPLACE);
            var sign = GetRsaSign(map);
            map.Put("sign", sign, KeyAlreadyExistAction.REPLACE);
            var reqJsonStr = JsonUtils.ToJson(map).Replace(@"[\s\t\n\r]", "");
            try
            {
                // 使用 HttpClient 发送请求
                using (var client = new HttpClient())
                {
                    var content = new StringContent(reqJsonStr, Encoding.UTF8, "application/json");
                    var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
                    var response = client.SendAsync(request);
                    if (response.Result.IsSuccessStatusCode)
                    {
                        // 读取响应内容
                        var readAsStringAsyncTask = response.Result.Content.ReadAsStringAsync();
                        string responseBody = readAsStringAsyncTask.Result;

                        // 反序列化响应数据
                        var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(responseBody);
                        var codeStr = (string)jsonObject["code"];
                        // This endpoint reports success as code "200" rather than "0000".
                        if (codeStr.Equals("200"))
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
                        string message = $"网络不给力:请求天阙通道接口失败";
                        throw new Exception(message);
                    }
                }
            }
            catch (Exception e)
            {
                // The rethrown message names the operation, apply or status query, instead of the
                // underlying error. Nothing is logged here.
                string msg = "网络不给力";
                string des = isApplyQrc ? "获取二维码异常": "查询二维码状态异常";
                if (!object.ReferenceEquals(e.Message, null))
                {
                    msg += "：" + des;
                }
                throw new Exception(msg);
            }
        }

        public static string GetRsaSign(Map<string, object> map)
        {
            string queryStr = "";
            // A null map yields a null sign.
            if (map is null)
            {
                return null;
            }
            // Keys are visited in sorted order and sign is skipped. reqData is serialized to JSON
            // and keeps its quotes, plain strings have double quotes stripped, and other values
            // use ToString. For example, this gives
            // reqData=<json>&reqId=…&signType=RSA&timestamp=…&version=1.0.
            SortedDictionary<string, object> dictionary = new SortedDictionary<string, object>(map);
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
                if ("reqData".Equals(key))
                {
                    var val = JsonUtils.ToJson(value);
                    sb.Append(key).Append("=").Append(val);
                    continue;
                }
                if (value is string str)
                {
                    var str2 = str.Replace("\"", "");
                    sb.Append(key).Append("=").Append(str2);
                }
                else
                {
                    sb.Append(key).Append("=").Append(value);
                }
            }
            queryStr = sb.ToString();
            return EncryptData(queryStr, Constant.ZALVERIX_PRIVATE_KEY_MINE);
        }


        /// <summary>
        /// 自带RSA签名方法
        /// </summary>
        /// <param name="content"></param>
        /// <param name="privateKey"></param>
        /// <param name="inputCharset"></param>
        /// <returns></returns>
        public static string EncryptData(string content, string privateKey, string inputCharset = "utf-8")
        {   // signType:RSA
            try
            {
                // Any failure, including a key that GetPrivateKeyFromPKCS8 cannot parse, is
                // swallowed and null is returned. That null then becomes the request's sign.
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(GetPrivateKeyFromPKCS8(privateKey));

                    using (SHA1 sha1 = new SHA1CryptoServiceProvider())
                    {
                        byte[] contentBytes = Encoding.UTF8.GetBytes(content);
                        byte[] hash = sha1.ComputeHash(contentBytes);

                        // 使用 RSA 私钥进行签名
                        byte[] signature = rsa.SignHash(hash, CryptoConfig.MapNameToOID("SHA1"));

                        return Convert.ToBase64String(signature);
                    }
                }
            }
            catch (Exception )
            {
            }
            return null;
        }

        /// <summary>
        /// Strips whitespace, then expects Base64 of a PKCS#8 RSA private key. The cast to
        /// RsaPrivateCrtKeyParameters fails for other key types, and every failure is rethrown with
        /// the cause as the inner exception.
        /// </summary>
        public static RSAParameters GetPrivateKeyFromPKCS8(string privateKey)
        {
            try
            {
                // 移除换行符和空格
                privateKey = privateKey.Replace(" ", "").Replace("\t", "").Replace("\n", "").Replace("\r", "");

                // 将Base64字符串转换为字节数组
                byte[] keyBytes = Convert.FromBase64String(privateKey);

                // 使用 Bouncy Castle 读取 PKCS#8 格式的私钥
                var keyInfo = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(keyBytes);

                // 将 Bouncy Castle 的 RSA 参数转换为 .NET 的格式
                return DotNetUtilities.ToRSAParameters(keyInfo);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to parse private key", ex);
            }
        }

    }
}
