/*
 * Produces common request parameters: random nonce strings from a cryptographic generator,
 * millisecond or second timestamps, the device serial and app version, and an uppercase MD5
 * signature. genSign calls sortParams first, so the signed string lists keys in sorted order and
 * ends with the secret.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows.Controls;

using Ride.util;

namespace Ride.net.util
{
    /**
     * 通用参数生成类。
     */
    public static class PubParamUtils
    {
        private const string str = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        private static readonly RandomNumberGenerator rd = RandomNumberGenerator.Create();

        /**
         * 获取指定长度的随机字符串
         *  <br>
         * 使用场景：  nonce nonce_str
         * @param length
         * @return
         */
        public static string getRandomStr(int length)
        {
            StringBuilder sb = new StringBuilder();
            int len = str.Length;
            byte[] bytes = new byte[4];
            for (int i = 0; i < length; i++)
            {
                rd.GetBytes(bytes);
                // Each character uses four fresh random bytes read as an unsigned int, reduced
                // modulo the 62-character alphabet; a length of 0 or below gives an empty string.
                sb.Append(str[(int)(BitConverter.ToUInt32(bytes, 0) % (uint)len)]);
            }
            return sb.ToString();
        }

        /**
         * 获取当前时间戳
         *  <br>
         * 用于：API接口自定义参数中的 requestTime，时间戳的单位一律为毫秒
         *  <br>
         * @return
         */
        public static string getTimeStamp()
        {
            // Milliseconds since the Unix epoch in UTC, as a whole-number string.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds).ToString();
        }

        public static string GetTimeStampSecond() 
        {
            string timestamp = getTimeStamp();
            // Keeps the first 10 digits, which for a 13-digit millisecond stamp drops the
            // milliseconds and leaves whole seconds.
            if(timestamp.Length > 10) timestamp = timestamp.Substring(0, 10);
            return timestamp;
        }



        /**
         * 获取指定产品序列号
         * @return
         */
        public static string getSN()
        {
            return DeviceUtils.getSN();
        }

        /**
         * 获取业务系统的版本
         * @return
         */
        public static string getVerNo()
        {
            return AppInfo.getVerNo();
        }

        //字典排序
        public static Dictionary<string, string> sortParams(Dictionary<string, string> dic)
        {
            // Orders keys with the default culture-aware string comparer and rebuilds a Dictionary
            // in that order. The console lines print the unsorted input, not the result.
            var dicSort = from objDic in dic orderby objDic.Key select objDic;
            Dictionary<string, string> dicRes = dicSort.ToDictionary(p => p.Key, p => p.Value);
            foreach (var item in dic) System.Console.WriteLine(item.Key + " : " + item.Value);
            return dicRes;
        }

        //生成签名
        public static string genSign(Dictionary<string, string> paramsMap, string scrKey)
        {
            Dictionary<string, string> paramsMapSort = sortParams(paramsMap);
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> entry in paramsMapSort)
            {
                string key = entry.Key;
                string val = entry.Value;
                // Pairs with an empty key are skipped, but empty or null values still appear as
                // "name=". For example, {b:"2", a:"1"} with secret "k" signs "a=1&b=2&key=k".
                if (StringExtensions.NotEmpty(key))
                {
                    sb.Append(key + "=" + val + "&");
                }
            }
            sb.Append("key=" + scrKey);
            string result = sb.ToString();
            return EncryptUtils.MD5(result).ToUpper();
        }

    }
}
