/*
 * Posts requests to a payment service whose fields are signed with RSA over SHA-256. PostSync
 * wraps the caller's parameters as a biz_content JSON string and adds app_id, timestamp and
 * sign_type. GetSign then signs the sorted key=value text plus the app secret. EncryptData hashes
 * that text and signs it with the private key that GetPrivateKeyFromPKCS8 decodes. The request
 * blocks on HttpClient, only a code of "10000" counts as success, and every failure comes back as
 * an Exception with a network prefix.
 */
using Ride.@global;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace Ride.net.RestCsharp
{
    public class RequesterZalverixPostUtils
    {

        public static TResult PostSync<TResult>(string url, Map<string, string> paramsMap = null) where TResult : new()
        {
            // This new map is what gets signed and sent. paramsMap is only serialized into
            // biz_content and is not modified.
            var map = new Map<string, object>();
            map.Put("biz_content", JsonUtils.ToJson(paramsMap), KeyAlreadyExistAction.REPLACE);
            map.Put("app_id", Constant.ZALVERIX_APP_ID, KeyAlreadyExistAction.REPLACE);
            map.Put("timestamp", DateUtils.getTimeStamp() + "", KeyAlreadyExistAction.REPLACE);
            map.Put("sign_type", "RSA", KeyAlreadyExistAction.REPLACE);
            // sign is not in the map yet, so the signature covers exactly the four fields above.
            var sign = GetSign(map); 
            map.Put("sign", sign, KeyAlreadyExistAction.REPLACE);
            var reqJsonStr = JsonUtils.ToJson(map);
            try
            {

                using (var client = new HttpClient())
                {
                    var content = new StringContent(reqJsonStr, Encoding.UTF8, "application/json");
                    var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
                    var response = client.SendAsync(request);
                    if (response.Result.IsSuccessStatusCode)
                    {
                        var readAsStringAsyncTask = response.Result.Content.ReadAsStringAsync();
                        string responseBody = readAsStringAsyncTask.Result;
                        var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(responseBody);
                        var codeStr = (string)jsonObject["code"];
                        // A missing code field leaves codeStr null. The resulting
                        // NullReferenceException is rewrapped by the catch like any other failure.
                        if (codeStr.Equals("10000"))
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
                        throw new Exception($"网络不给力:收钱吧接口失败");
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is logged, then replaced by an exception that holds only the
                // prefixed message.
                LogHelper.Warn(e, "收钱吧请求失败：");
                string msg = "网络不给力";
                if (!object.ReferenceEquals(e.Message, null))
                {
                    msg += "：" + e.Message;
                }
                throw new Exception(msg);
            }
        }
        public static string GetSign(Map<string, object> map)
        {
            // Keys are ordered and joined as key=value& using each value's ToString, then
            // sk=<secret> closes the text. For example:
            // app_id=a&biz_content={…}&sign_type=RSA&timestamp=100&sk=….
            Dictionary<string, object> dictionary = map.OrderBy((KeyValuePair<string, object> parameter) => parameter.Key).ToDictionary((KeyValuePair<string, object> parameter) => parameter.Key, (KeyValuePair<string, object> parameter) => parameter.Value);
            string text = dictionary.Aggregate("", (string current, KeyValuePair<string, object> pair) => current + pair.Key + "=" + pair.Value + "&");
            text = text + "sk=" + Constant.ZALVERIX_APP_SECRET_ZALVERIX;
            return EncryptData(text, Constant.ZALVERIX_PRIVATE_KEY_MINE);
        }


        public static string EncryptData(string content, string privateKey, string inputCharset = "utf-8")
        {
            try
            {
                // On failure the stack trace is printed to the console and null is returned, which
                // PostSync then stores as the sign.
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(GetPrivateKeyFromPKCS8(privateKey));
                    using (SHA256 sha256 = new SHA256CryptoServiceProvider())
                    {
                        byte[] contentBytes = Encoding.UTF8.GetBytes(content);
                        byte[] hash = sha256.ComputeHash(contentBytes);

                        // The SHA-256 digest is signed with PKCS#1 v1.5 padding, and the signature
                        // is returned as Base64.
                        byte[] signature = rsa.SignHash(hash, "SHA256");
                        // 将签名转换为Base64字符串  
                        return Convert.ToBase64String(signature);
                    }
                }
            }
            catch (Exception e)
            {

                Console.WriteLine(e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Expects Base64 of a PKCS#8 RSA private key. A non-RSA key fails the cast, and any error
        /// is rethrown with the cause attached.
        /// </summary>
        public static RSAParameters GetPrivateKeyFromPKCS8(string privateKey)
        {
            try
            {
                // 将Base64字符串转换为字节数组  
                byte[] keyBytes = Convert.FromBase64String(privateKey);
                // 使用 Bouncy Castle 读取 PKCS#8 格式的私钥
                var keyInfo = (Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)
                    Org.BouncyCastle.Security.PrivateKeyFactory.CreateKey(keyBytes);

                // 将 Bouncy Castle 的 RSA 参数转换为 .NET 的格式
                return Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters(keyInfo);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to parse private key", ex);
            }
        }
    }
}
