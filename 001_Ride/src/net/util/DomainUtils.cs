/*
 * Builds request URLs for three backends, wwj, tp5 and lorsalia, each from a shared static base
 * host, and moves those hosts when one fails. A pool map from backend type to candidate hosts is
 * loaded from LocalData at startup, replaced by RefreshDomainMap from the server, and saved back.
 * SwitchAvailableHost finds the pool holding a failing URL's host and health-checks that pool's
 * hosts in order. It then rewrites the URL and the static host, so later calls go to the host that
 * passed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;

namespace Ride.net.util
{
    public static class DomainUtils
    {
        static DomainUtils() 
        {
            // Runs after the field initializers, so a saved map replaces the empty one and the
            // test switch overrides the initial hosts. With nothing saved, the pool stays empty
            // and SwitchAvailableHost throws until a successful RefreshDomainMap fills it.
            Map<string, List<string>> map = LocalData.Get<Map<string, List<string>>>("DOMAIN_MAP");
            if (map != null) DomainMap = map;
            if (Debug.Is_Test)
            {
                HOST_WWJ = "http://192.168.0.200:8104";
                HOST_TP5 = "http://192.168.0.201:9701";
                HOST_LORSALIA = "http://192.168.0.200:8080";
            }
        }
        /// <summary>
        /// Also the main host of the domain pool (its health check is /FastApi/healthCheck):
        /// GetDomainNameUtil and HttpRequester move it when the pool changes or the host fails.
        /// </summary>
        public static string HOST_WWJ = "http://api.shop.example";
        public static string HOST_TP5 = Debug.debug ? "http://pre.kwyapi.shop.example" : "http://kwyapi.shop.example";
        public static string HOST_LORSALIA = "https://kapi.shop.example";
        /// <summary>
        /// After-sales service queried at login (RequesterMKPostUtils).
        /// </summary>
        public static string HOST_MK = "https://service.example";
        /// <summary>
        /// Host pinged to tell whether the outside network is up before the main host is switched.
        /// </summary>
        public static string HOST_NET_CHECK = "www.baidu.com";
        private static readonly Map<string, List<string>> DomainMap = new Map<string, List<string>>();

        //如果HOST能用，返回原url。不能用返回跳转后的url
        public static string SwitchAvailableHost(string url)
        {
            if (DomainMap == null || DomainMap.Count == 0) throw new Exception("没有可用的域名");

            Uri uri = new Uri(url);

            string host = uri.Scheme + "://" + uri.Authority; //http://host.example
            foreach (KeyValuePair<string, List<string>> item in DomainMap)
            {
                List<string> hosts = item.Value;
                if (!hosts.Contains(host)) continue;
                string type = item.Key;
                // Hosts are tried in list order, the failing host included, so an earlier healthy
                // entry wins even over the original host.
                foreach (var item2 in hosts)
                {
                    if (!HealthCheck(item2, type)) continue;
                    string result = item2 + uri.AbsolutePath;
                    // Switching also moves the shared base address, so later calls of tp5, lorsalia and
                    // wwj go to the new host.
                    switch (type)
                    {
                        // A pool key other than these three still returns the rewritten URL but
                        // moves no static host.
                        case "wwj": HOST_WWJ = item2; break;
                        case "tp5": HOST_TP5 = item2; break;
                        case "lorsalia": HOST_LORSALIA = item2; break;
                    }
                    return result;
                }
            }
            throw new Exception("没有可用的域名");
        }

        public static bool HealthCheck(string host, string type)
        {
            string url = "";
            // Each type's health path is built through the same helpers as real calls, so the
            // prefix matches: tp5 adds /api, lorsalia adds /v2, and wwj adds nothing.
            switch (type)
            {
                case "wwj": url = wwj("/FastApi/healthCheck", host); break;
                case "tp5": url = tp5("/CashApi/healthCheck", host); break;
                case "lorsalia": url = lorsalia("/Client/Pos/healthCheck", host); break;
                // An unknown type is logged and treated as healthy, so SwitchAvailableHost takes
                // that pool's first host unchecked.
                default: LogHelper.Error("健康检查未知的域名类型：" + type); return true;
            }
            try
            {
                CheckPost(url);
            }catch (Exception e) 
            {
                LogHelper.Warn(e, "域名健康检查失败"+url);
                return false;
            }
           return true;
        }

        //连接一个可用域名，服务器返回新的域名列表。 服务器返回的包的域名存进配置，
        public static void RefreshDomainMap()
        {
            try
            {
                string url = DomainUtils.lorsalia("/Client/Pos/spareDomainNameList");
                LorsaliaResult<Dictionary<string, List<string>>> r = HttpRequester.PostSync<LorsaliaResult<Dictionary<string, List<string>>>>(url);
                // The pool is replaced only by a successful reply with at least one entry;
                // otherwise the old pool stays, and it is saved to LocalData either way. Failures
                // are logged and swallowed.
                if (r.IsSucceed()  && r.data.Count > 0)
                {
                    DomainMap.Clear();
                    DomainMap.PutAll(r.data, KeyAlreadyExistAction.REPLACE);
                }
                LocalData.PutObj("DOMAIN_MAP", DomainMap);
            }
            catch (Exception e) 
            {
                LogHelper.Warn(e, "刷新备用域名失败");
            }
        }

        //对连接 抛报错
        private static void CheckPost(string url)
        {
             HttpRequester.PostSync<object>(url);
        }


        //注意大小写
        public static string tp5(string method, string host = null)
        {
            // An omitted host falls back to the current HOST_TP5, so after a switch new URLs use
            // the new host; tp5("/CashApi/healthCheck") gives HOST_TP5 +
            // "/api/CashApi/healthCheck".
            if (host.IsEmpty()) { host = HOST_TP5; }
            return host + "/api" + method;
        }

        public static string lorsalia(string method, string host = null)
        {
            if (host.IsEmpty()) { host = HOST_LORSALIA; }
            return host + "/v2" + method;
        }

        public static string wwj(string method, string host = null)
        {
            if (host.IsEmpty()) { host = HOST_WWJ; }
            return host + method;
        }


        private static string GetHost(string url) 
        {         
            Uri myuri = new Uri(url);
            return myuri.Host;
        }
    }

}
