/*
 * Sends signed form POST requests to the backend, either asynchronously through Post, whose
 * callbacks are marshalled onto the WPF UI thread, or blocking through PostSync, which returns the
 * result or throws. Both first pass Handle, a per-URL rate limiter kept in MapCache, then lay
 * common parameters (version, timestamp, nonce, session, device serial, shop id) over the
 * caller's, sign the map and build the request with GenRequest. On gateway statuses or an empty
 * response, SwitchAvailableHost checks local connectivity and a health endpoint. If the main host
 * is judged down, ChangeDrarorenDomainName updates the local domain table and
 * DomainUtils.HOST_WWJ, falling back to UsedGuarantee's built-in pool when no candidate is left.
 * RequestApi is a separate plain POST that skips all of this.
 */
using HandyControl.Controls;
using Ride.@global;
using Ride.module.database;
using Ride.module.database.dbhelper;
using Ride.net;
using Ride.net.Result;
using Ride.net.util;
using Ride.util;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Threading;

namespace Ride.net.RestCsharp
{
    static class HttpRequester
    {

        private static readonly ExpiringMap<object> LastHealthCheck = new ExpiringMap<object>();

        /// <summary>
        /// Per-URL allowances that replace LIMIT_COUNT in Handle; a URL gets one only when the
        /// string passed to Post or PostSync equals one of these keys exactly.
        /// </summary>
        private static Map<string, int> SPECIAL_API = new Map<string, int>()
        {
            { ApiClient.SYNC_ORDER,20 },
            { ApiClient.COMMIT_DETAIL_OP_LOG,20 },
            { ApiClient.REPORT_FETCH_TASK_PROGRESS,20 },
            { ApiClient.VERIFY_COUPON_BY_NO_CPT,20 },
            { ApiClient.HISTORY_ORDER_LIST,10 },
            { ApiClient.GET_PROMOTION_PLAN,10 }
        };

        /// <summary>
        /// 5seconds
        /// </summary>
        private const float LIMIT_INTERVAL = 5000;
        /// <summary>
        /// Default allowance per window; Handle rejects only once the counter already exceeds it,
        /// so six calls pass inside one window and the seventh throws.
        /// </summary>
        private const int LIMIT_COUNT = 5;

        /// <summary>
        /// Per-URL rate state: First is the time the current window started (or the time of the
        /// last rejection), and Second is the number of calls counted in it.
        /// </summary>
        private static Map<string, Pair<long, int>> MapCache = new Map<string, Pair<long, int>>();

        /// <summary>
        /// The request is sent asynchronously, and success or err is invoked through the UI
        /// dispatcher from the RestSharp callback; a rate-limit rejection instead calls err at once
        /// on the caller's thread, and no request is made.
        /// </summary>
        public static void Post<T>(string url, Map<string, string> paramsMap = null, Success<T> success = null, Error err = null)
        {
            var client = new RestClient(url);

            // A null map becomes empty so that PutAll below needs no null check.
            if (null == paramsMap) paramsMap = new Map<string, string>();

            try
            {
                Handle(url, paramsMap);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                err?.Invoke(e.Message);
                return;
            }

            var verNo = PubParamUtils.getVerNo();
            var randomStr = PubParamUtils.getRandomStr(15);
            var sn = net.util.PubParamUtils.getSN();
            var ts = net.util.PubParamUtils.GetTimeStampSecond();
             
            // Caller parameters go in first, so each common key below overwrites a caller value of
            // the same name.
            var map = new Map<string, string>();
            map.PutAll(paramsMap, KeyAlreadyExistAction.REPLACE);
            map.Put("ver_no", verNo, KeyAlreadyExistAction.REPLACE);
            map.Put("timestamp", ts, KeyAlreadyExistAction.REPLACE);
            map.Put("from", "fast", KeyAlreadyExistAction.REPLACE);
            map.Put("fromv2", "win", KeyAlreadyExistAction.REPLACE);
            map.Put("nonce_str", randomStr, KeyAlreadyExistAction.REPLACE);
            map.Put("appid", "APP_ID_PLACEHOLDER", KeyAlreadyExistAction.REPLACE);
            map.Put("device_flag", "fast_iot_v2", KeyAlreadyExistAction.REPLACE);
            // The session id is sent only when LocalData holds a non-empty value; otherwise the
            // key is left out rather than sent empty.
            var sessionId = LocalData.Get("SESSIONS_ID", "");
            if (!string.IsNullOrEmpty(sessionId)) map.Put("sessionid", sessionId, KeyAlreadyExistAction.REPLACE);
            map.Put("sn", sn, KeyAlreadyExistAction.REPLACE);

            // A failure while reading the shop config is swallowed, so the request still goes out,
            // just without pos_shop_id.
            try
            {
                var shopId = Ride.module.shop.ShopConfigUtils.Get().GetShopId();
                if (shopId.NotEmpty())
                {
                    map.Put("pos_shop_id", shopId, KeyAlreadyExistAction.REPLACE);
                }
            }
            catch (Exception e)
            {

            }


            // Requests to the current main host are signed with the first key and all others with
            // the second; HOST_WWJ can change at runtime, so this is decided per call.
            var signKey = url.Contains(DomainUtils.HOST_WWJ) ? "PRIMARY_SIGN_KEY_PLACEHOLDER" : "SECONDARY_SIGN_KEY_PLACEHOLDER";
            // The signature covers every parameter put so far, so a key added after this line
            // would not be signed; the signature is then stored under its own key.
            var sign = PubParamUtils.genSign(map, signKey);
            map.Put("sign", sign, KeyAlreadyExistAction.REPLACE);

            Logger.Net("Url    >>>>  " + url);
            Logger.Net("Params >>>>  " + ParamsForLog(map));

            var request = GenRequest(map);
            // The callback runs off the UI thread, which is why every user callback goes through
            // RunOnUIThread.
            client.ExecuteAsync<T>(request, (res, req) =>
            {
                // For 502, 504 and 503 the failover check runs first, and handling falls through
                // to the Data checks below only when it reports success.
                if (res.StatusCode.Equals(HttpStatusCode.BadGateway) || res.StatusCode.Equals(HttpStatusCode.GatewayTimeout) || res.StatusCode.Equals(HttpStatusCode.ServiceUnavailable))
                {
                    BaseResult baseResult = SwitchAvailableHost(url, res);

                    if (!baseResult.IsSucceed())
                    {
                        if (null != err)
                            RunOnUIThread(() =>
                            {
                                String msg = baseResult.getErrMsg();
                                err.Invoke(msg);
                            });
                        return;
                    }
                }

                // Null Data covers transport failures and bodies that could not be deserialised
                // into T; the failover check runs again here, so a gateway status that passed
                // above leads to a second health check.
                if (null == res.Data)
                {
                    Logger.Error("Response >>>>  " + JsonUtils.ToJson(res));
                    BaseResult baseResult = SwitchAvailableHost(url, res);

                    if (null != err)
                        RunOnUIThread(() =>
                        {
                            // Later assignments win: a failed failover result beats RestSharp's
                            // ErrorMessage, which beats the default text.
                            String msg = "网络不给力";
                            if (!String.IsNullOrEmpty(res.ErrorMessage)) msg = res.ErrorMessage;
                            if (!baseResult.IsSucceed()) msg = baseResult.getErrMsg();
                            err.Invoke(msg);

                        });
                }
                else
                {
                    // Bodies of 4000 characters or more are not logged, but success still receives
                    // the data.
                    if(res.Content.Length < 4000) Logger.Net("Response Body >>>>  " + res.Content);
                    if (null != success)
                        RunOnUIThread(() =>
                        {
                            success.Invoke(res.Data);
                        });

                }
            });

        }

        /// <summary>
        /// Copies into a new Dictionary so that masking sessionid does not alter the map that is
        /// sent; all other values, sign included, are logged as they are.
        /// </summary>
        private static string ParamsForLog(Map<string, string> map)
        {
            var copy = new Dictionary<string, string>(map);
            if (copy.ContainsKey("sessionid")) copy["sessionid"] = "***";
            return Newtonsoft.Json.JsonConvert.SerializeObject(copy);
        }

        /// <summary>
        /// Returns errcode "0" when the caller may go on and "1" with a message when it should
        /// fail; only URLs under the current main host are checked, the health check itself aside.
        /// </summary>
        private static BaseResult SwitchAvailableHost(string url,IRestResponse res)
        {
            // Leaving out other hosts and the health-check URL means the nested PostSync health
            // check below returns here with "0" at once and cannot start a check of its own.
            if (!url.StartsWith(DomainUtils.HOST_WWJ) || url.Equals(DomainUtils.wwj("/FastApi/healthCheck"))) return new BaseResult() { errcode = "0" };
            
            // A status of 0 is how RestSharp reports a request that got no HTTP response; this
            // case and the three gateway statuses below take the same steps.
            if (res.StatusCode.ToString().Equals("0"))
            {
                // Without local connectivity the host is not blamed and the domain pool is left
                // alone; only a working network plus a failed health check leads to a switch.
                if (CheckNetStatus())
                {
                    // A one-second health check on the main host; if it succeeds the failure is
                    // treated as passing and no switch is made. A check that gets no answer fails.
                    BaseResult r = null;
                    // The health check goes through PostSync and so is counted by Handle for the
                    // health-check URL; a rate-limit rejection there throws, is swallowed, and
                    // counts as a failed check.
                    try { r = PostSync<BaseResult>(DomainUtils.wwj("/FastApi/healthCheck"),null,1); } catch (Exception) { }
                    if(r != null && r.IsSucceed()) return new BaseResult() { errcode = "0" };
                    else
                    {
                        ChangeDrarorenDomainName(url, res);
                        return new BaseResult() { errcode = "1", errmsg = "请求失败，请重试" };
                    }
                }
                else
                {
                    return new BaseResult() { errcode = "1", errmsg = "网络错误，请检查本地网络是否正常" };
                }

            }
            else if (res.StatusCode.Equals(HttpStatusCode.BadGateway) || res.StatusCode.Equals(HttpStatusCode.GatewayTimeout) || res.StatusCode.Equals(HttpStatusCode.ServiceUnavailable))
            {
                if (CheckNetStatus())
                {
                    BaseResult r = null;
                    try { r = PostSync<BaseResult>(DomainUtils.wwj("/FastApi/healthCheck"), null, 1); } catch (Exception) { }
                    if (r != null && r.IsSucceed()) return new BaseResult() { errcode = "0" };
                    else
                    {
                        ChangeDrarorenDomainName(url, res);

                        return new BaseResult() { errcode = "1", errmsg = "请求失败，请重试" };
                    }
                }
                else
                {
                    return new BaseResult() { errcode = "1", errmsg = "网络错误，请检查本地网络是否正常" };
                }
            }
            else
            {
                // Any other status, including 200 with a body that did not deserialise, is not
                // treated as a host failure.
                return new BaseResult() { errcode = "0" };
            }
        }

        /// <summary>
        /// 改变域名池中域名信息
        /// </summary>
        /// <param name="url"></param>
        /// <param name="res"></param>
        private static void ChangeDrarorenDomainName(string url, IRestResponse res)
        {
            // Works on the local domain table through DomainNameDao and keeps
            // Global.mDomainNameInfo and DomainUtils.HOST_WWJ in step with it; each step taken is
            // collected in domainNameLogs, and the list is written once at the end, even when
            // empty.
            DomainNameDao dao = DaoManager.Get().DomainNameDao();
            List<DomainNameLog> domainNameLogs = new List<DomainNameLog>();
            List<HttpRequestInfo> requestInfos = dao.QueryDomainNameForActive();

            if (requestInfos != null && requestInfos.Count > 0)
            {
                string[] split = url.Split(new string[] { "://" }, StringSplitOptions.None);
                
                IEnumerable<HttpRequestInfo> infos = requestInfos.Where(request => request.protocol.Equals(split[0]) && split[1].StartsWith(request.domain));

                foreach (var requestInfo in infos)
                {
                    /*************** 先将健康域名设置为不健康 ******************/
                    dao.ChangeActiveStatus(requestInfo.id);
                    // After the status change the whole table is reloaded, with its first row as
                    // main and the rest as the pool, so the order QueryAll returns decides which
                    // row counts as main.
                    List<HttpRequestInfo> queryAll = dao.QueryAll();
                    Global.mDomainNameInfo.main = queryAll[0];
                    Global.mDomainNameInfo.pool = queryAll.GetRange(1, queryAll.Count - 1);
                    
                    domainNameLogs.Add(new DomainNameLog()
                    {
                        type = "域名请求失败",
                        desc = $"业务接口请求失败，客户端将{requestInfo.domain}状态更新为不健康;code:{(int)res.StatusCode},body:{res.Content}",
                        domain = requestInfo.domain,
                        request_url = url,
                        pool = JsonUtils.ToJson(Global.mDomainNameInfo),
                        create_time = DateUtils.GetCurFormatDate()
                    });

                    // Only the first matching active row is marked and logged.
                    break;

                }
                
                /**************** 在已经健康的域名里面选取一个主域名 ***********/
                requestInfos = dao.QueryDomainNameForActive();

                // When active domains remain, the first one returned becomes the new main host,
                // and the record of tried inactive domains is cleared.
                if (requestInfos != null && requestInfos.Count > 0)
                {
                    Global.mIsUsedNotActiveHttpRequest = new List<HttpRequestInfo>();
                    

                    HttpRequestInfo requestInfo = requestInfos[0];

                    domainNameLogs.Add(new DomainNameLog()
                    {
                        type = "主域名切换",
                        desc = $"客户端本地将主域名切换为{requestInfo.domain};code:{(int)res.StatusCode},body:{res.Content}",
                        domain = requestInfo.domain,
                        request_url = url,
                        pool = JsonUtils.ToJson(Global.mDomainNameInfo),
                        create_time = DateUtils.GetCurFormatDate()
                    });
                    // Changing HOST_WWJ affects only later calls that build their URLs from it;
                    // the failed request itself is not retried here.
                    DomainUtils.HOST_WWJ = requestInfo.protocol + "://" + requestInfo.domain;

                    

                }
                else
                {
                    
                    /*************** 挑选之前不健康的主域名作为健康的主域名，不健康的域名池中挑一个 ****************/
                    requestInfos = dao.QueryDomainNameForNotActive();

                    // No active domain remains, so a previously inactive one is reused;
                    // mIsUsedNotActiveHttpRequest records those already tried, so repeated
                    // failures move through them one at a time.
                    if (requestInfos != null && requestInfos.Count > 0)
                    {
                        List<HttpRequestInfo> httpRequests = Global.mIsUsedNotActiveHttpRequest;

                        // Once inactive domains have been tried, they are left out of the
                        // candidates.
                        if (httpRequests != null && httpRequests.Count > 0)
                        {
                            List<HttpRequestInfo> httpRequestInfos = new List<HttpRequestInfo>();
                            /*************** 先将已经尝试的不健康域名剔除 *****************/
                            foreach (HttpRequestInfo requestInfo in requestInfos)
                            {

                                // Rows are compared by domain and protocol joined together; for
                                // example, domain "a.example" with protocol "https" becomes
                                // "a.examplehttps".
                                if (!httpRequests.Any(info => (requestInfo.domain + requestInfo.protocol).Equals(info.domain + info.protocol)))
                                    httpRequestInfos.Add(requestInfo);
                            }

                            requestInfos = httpRequestInfos;

                        }

                        if (requestInfos != null && requestInfos.Count > 0)
                        {
                            HttpRequestInfo requestInfo = requestInfos[0];

                            /*************** 记录已经尝试的不健康域名 ********************/
                            httpRequests.Add(requestInfo);

                            domainNameLogs.Add(new DomainNameLog()
                            {
                                type = "主域名切换",
                                desc = $"客户端本地将主域名切换为{requestInfo.domain};code:{(int)res.StatusCode},body:{res.Content}",
                                domain = requestInfo.domain,
                                request_url = url,
                                pool = JsonUtils.ToJson(Global.mDomainNameInfo),
                                create_time = DateUtils.GetCurFormatDate()
                            });
                            DomainUtils.HOST_WWJ = requestInfo.protocol + "://" + requestInfo.domain;
                        }
                        else
                        {

                            // Every inactive domain has already been tried, so the built-in pool
                            // replaces the table.
                            UsedGuarantee(url);

                        }

                        
                    }
                    else
                    {


                        UsedGuarantee(url);


                    }

                }
            }
            else
            {
                // When the table had no active row at all, the first inactive one becomes main
                // without being recorded as tried and without any status change.
                requestInfos = dao.QueryDomainNameForNotActive();

                if (requestInfos != null && requestInfos.Count > 0)
                {
                    HttpRequestInfo requestInfo = requestInfos[0];

                    domainNameLogs.Add(new DomainNameLog()
                    {
                        type = "主域名切换",
                        desc = "客户端本地将主域名切换为" + requestInfo.domain,
                        domain = requestInfo.domain,
                        request_url = url,
                        pool = JsonUtils.ToJson(Global.mDomainNameInfo),
                        create_time = DateUtils.GetCurFormatDate()
                    });
                    DomainUtils.HOST_WWJ = requestInfo.protocol + "://" + requestInfo.domain;

                }
                else
                {

                    UsedGuarantee(url);

                }

            }

           

            LogHelper.Info("域名池相关：" + JsonUtils.ToJson(domainNameLogs));

            // The logs are stored only after all switching is done, so an exception in an earlier
            // step leaves no log rows.
            DaoManager.Get().DomainNameLogDao().Insert(domainNameLogs);

        }

        /// <summary>
        /// 域名池数据不可用，兜底域名池
        /// </summary>
        /// <param name="url"></param>
        private static void UsedGuarantee(string url)
        {
            // Rebuilds the domain table from a fixed pool of four entries: one main host and three
            // backups with descending weights, all marked active.
            DomainNameDao dao = DaoManager.Get().DomainNameDao();

            GetDomainNameInfo domainNameInfo = new GetDomainNameInfo()
            {
                main = new HttpRequestInfo()
                {
                    protocol = "https",
                    domain = "www.main-api.example",
                    is_active = "1",
                    weight = 100
                },
                pool = new List<HttpRequestInfo>()
                {
                    new HttpRequestInfo()
                    {
                        protocol = "https",
                        domain = "backup1.api.example",
                        is_active = "1",
                        weight = 90
                    },
                    new HttpRequestInfo()
                    {
                        protocol = "https",
                        domain = "backup2.api.example",
                        is_active = "1",
                        weight = 80
                    },
                    new HttpRequestInfo()
                    {
                        protocol = "https",
                        domain = "fallback.api.example",
                        is_active = "1",
                        weight = 50
                    }
                }
            };
            // DeleteAll runs before the inserts, so the table ends up holding exactly these four
            // rows; HOST_WWJ, Global.mDomainNameInfo and the tried list are set to match.
            DomainUtils.HOST_WWJ = domainNameInfo.main.protocol + "://" + domainNameInfo.main.domain;
            dao.DeleteAll();
            dao.Insert(domainNameInfo.main);
            dao.Insert(domainNameInfo.pool);
            Global.mDomainNameInfo = domainNameInfo;
            Global.mIsUsedNotActiveHttpRequest = new List<HttpRequestInfo>();
            

            // This entry is inserted on its own, separately from any list the caller is still
            // collecting.
            DaoManager.Get().DomainNameLogDao().Insert(new DomainNameLog()
            {
                type = "域名池更新",
                desc = "客户端本地将主域名切换为" + domainNameInfo.main.domain,
                domain = domainNameInfo.main.domain,
                request_url = url,
                pool = JsonUtils.ToJson(Global.mDomainNameInfo),
                create_time = DateUtils.GetCurFormatDate()
            });
        }

        /// <summary>
        /// Per-URL rate limiter that throws when a URL is called too often within LIMIT_INTERVAL
        /// and otherwise counts the call; one lock covers every URL.
        /// </summary>
        private static void Handle(string url, Map<string, string> paramsMap)
        {
            // One lock on the shared MapCache dictionary serialises every caller that reads or
            // writes it, whatever the URL.
            lock (MapCache)
            {
                var curTs = DateUtils.getTimeStamp();
                // A URL's first call creates its entry with a count of 0 and the window starting
                // now.
                if (!MapCache.ContainsKey(url)) MapCache.Add(url, new Pair<long, int>(curTs, 0));
                var allow = LIMIT_COUNT;
                if (SPECIAL_API.ContainsKey(url))
                {
                    allow = SPECIAL_API.Get(url);
                }
                var pair = MapCache.Get(url);
                // Trace with the default allowance of 5: calls one to six inside the window raise
                // Second from 0 to 6, and the seventh sees 6 > 5 and throws.
                var v = curTs - pair.First;
                if (v < LIMIT_INTERVAL)
                {
                    if (pair.Second > allow)
                    {
                        // A rejection restarts the window at the current time and leaves the count
                        // above the allowance, so calls keep failing until one arrives at least
                        // LIMIT_INTERVAL after the last rejection.
                        pair.First = curTs;
                        throw new Exception("请求次数太过频繁，请稍后再试");
                    }
                    else
                    {
                        pair.Second++;
                    }
                }
                else
                {
                    // Once the window has elapsed, this call opens a new window and counts as its
                    // first call.
                    pair.First = curTs;
                    pair.Second = 1;
                }
            }
        }


        /// <summary>
        /// Blocking counterpart of Post that returns the deserialised result or throws with a
        /// user-facing message; unlike in Post, a rate-limit rejection from Handle reaches the
        /// caller as an exception.
        /// </summary>
        public static TResult PostSync<TResult>(string url, Map<string, string> paramsMap = null, int timeoutSecond = 10,string requestType="") where TResult : new()
        {
            if (null == paramsMap) paramsMap = new Map<string, string>();

            // Client timeouts come from timeoutSecond, so 1 gives 1000 ms; GenRequest also sets a
            // timeout on the request itself.
            var client = new RestClient(url){Timeout = timeoutSecond * 1000,ReadWriteTimeout = timeoutSecond * 1000};

            Handle(url, paramsMap);

            var verNo = PubParamUtils.getVerNo();
            var randomStr = PubParamUtils.getRandomStr(15);
            var sn = net.util.PubParamUtils.getSN();
            var ts = net.util.PubParamUtils.GetTimeStampSecond();

            var map = new Map<string, string>();
            map.PutAll(paramsMap,KeyAlreadyExistAction.REPLACE);
            map.Put("ver_no", verNo, KeyAlreadyExistAction.REPLACE);
            map.Put("timestamp", ts, KeyAlreadyExistAction.REPLACE);
            map.Put("from","fast", KeyAlreadyExistAction.REPLACE);
            map.Put("fromv2", "win", KeyAlreadyExistAction.REPLACE);
            map.Put("nonce_str", randomStr, KeyAlreadyExistAction.REPLACE);
            map.Put("appid", "APP_ID_PLACEHOLDER", KeyAlreadyExistAction.REPLACE);
            var sessionId = LocalData.Get("SESSIONS_ID", "");
            if (!string.IsNullOrEmpty(sessionId)) map.Put("sessionid", sessionId, KeyAlreadyExistAction.REPLACE);
            map.Put("sn", sn, KeyAlreadyExistAction.REPLACE);
           
            try
            {
                var shopId = Ride.module.shop.ShopConfigUtils.Get().GetShopId();
                if (shopId.NotEmpty())
                {
                    map.Put("pos_shop_id", shopId, KeyAlreadyExistAction.REPLACE);
                }
            }
            catch (Exception e)
            {

            }

            // device_flag is put after the shop id here but still before genSign, so it is signed.
            map.Put("device_flag", "fast_iot_v2", KeyAlreadyExistAction.REPLACE);
            var signKey = url.Contains(DomainUtils.HOST_WWJ) ? "PRIMARY_SIGN_KEY_PLACEHOLDER" : "SECONDARY_SIGN_KEY_PLACEHOLDER";
            // A non-empty requestType overrides the URL test; only "DRAROREN" picks the first key.
            if (requestType.NotEmpty()) signKey = requestType.Equals("DRAROREN") ? "PRIMARY_SIGN_KEY_PLACEHOLDER" : "SECONDARY_SIGN_KEY_PLACEHOLDER";
            var sign = PubParamUtils.genSign(map, signKey);
            map.Put("sign", sign, KeyAlreadyExistAction.REPLACE);

            Logger.Net("Url    >>>>  " + url);
            Logger.Net("Params >>>>  " + ParamsForLog(map));

            var request = GenRequest(map);

            try
            {
                var res = client.Execute<TResult>(request);

                // Same gateway-status failover as in Post, except that a failed check throws
                // instead of calling err.
                if (res.StatusCode.Equals(HttpStatusCode.BadGateway) || res.StatusCode.Equals(HttpStatusCode.GatewayTimeout) || res.StatusCode.Equals(HttpStatusCode.ServiceUnavailable))
                {
                    BaseResult baseResult = SwitchAvailableHost(url, res);
                    if (!baseResult.IsSucceed()) throw new Exception(baseResult.getErrMsg());
                }

                TResult result = res.Data;
                if (null != result)
                {
                    if (res.Content.Length < 4000) Logger.Net("Response Body>>>>  " + res.Content);
                    
                }
                else if (!string.IsNullOrEmpty(res.Content))
                {
                    // When RestSharp yields no Data but a body exists, JsonUtils gets a second try
                    // at deserialising it, and whatever it returns is passed back as the result.
                    result = JsonUtils.FromJson<TResult>(res.Content, false);
                }
                else
                {
                    // Only an empty body counts as a failure here; the message order matches
                    // Post's, except that RestSharp's ErrorMessage is used only when
                    // ErrorException is set.
                    Logger.Error("Response >>>>  " + JsonUtils.ToJson(res));
                    BaseResult baseResult = SwitchAvailableHost(url, res);
                    var msg = "网络不给力";
                    if (res.ErrorException != null) msg = res.ErrorMessage;

                    if (!baseResult.IsSucceed()) msg = baseResult.getErrMsg();
                    throw new Exception(msg);
                }

                return result;
            }
            catch (Exception e)
            {
                
                 throw e;
            }
        }

        /// <summary>
        /// Turns each map entry into a parameter of a new POST RestRequest and adds the token
        /// header read from LocalData on each call, with an empty string as the default.
        /// </summary>
        private static RestRequest GenRequest(Dictionary<string, string> paramsMap)
        {
            var request = new RestRequest(Method.POST);

            foreach(var item in paramsMap)
            {
                String key = item.Key;
                String val = item.Value;

                request.AddParameter(key, val);

            }

            request.Timeout = 10000;
            if (Debug.Is_Test) request.Timeout = 20000;

            request.AddHeader("token", LocalData.Get("TOKEN", ""));
            return request;
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the calling thread waits until the UI thread has
        /// run the action; Application.Current must exist.
        /// </summary>
        private static void RunOnUIThread(Action action)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Plain blocking form POST that skips the signing, rate limiting and failover above; it
        /// returns the response body as a string typed as object and lets network errors throw.
        /// </summary>
        public static Object RequestApi(String url, List<KeyValuePair<String, String>> data)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "post";
            req.Timeout = 5000;
            // Pairs are joined as key=value& with keys and values written as given; for example,
            // [(a,1),(b,2)] gives "a=1&b=2&", and TrimEnd then drops the final '&'.
            var str = data.Aggregate("", (current, k) => current + (k.Key + "=" + k.Value + "&"));
            str = str.TrimEnd('&');
            byte[] bs = Encoding.GetEncoding("utf-8").GetBytes(str);
            var stream = req.GetRequestStream();
            stream.Write(bs, 0, bs.Length);
            var resp = (HttpWebResponse)req.GetResponse();
            var s = resp.GetResponseStream();
            var sr = new StreamReader(s, Encoding.GetEncoding("utf-8"));
            var ret = sr.ReadToEnd();
            sr.Close();
            resp.Close();
            return ret;
        }

        /// <summary>
        /// Runs three checks in order: the OS network flag, then whether any adapter is Up, then a
        /// ping to HOST_NET_CHECK; only a successful ping reply returns true, and a ping that
        /// throws returns false.
        /// </summary>
        private static bool CheckNetStatus()
        {
            bool isNetavailable = NetworkInterface.GetIsNetworkAvailable();
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            if (!isNetavailable)
            {
                return false;
            }
            else if (adapters.All(networkInterface => networkInterface.OperationalStatus != OperationalStatus.Up))
            {
                return false;
            }
            else
            {
                Ping ping = new Ping();
                try
                {
                    PingReply pingReply = ping.Send(DomainUtils.HOST_NET_CHECK);
                    return pingReply.Status == IPStatus.Success;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        
    }

    
}
