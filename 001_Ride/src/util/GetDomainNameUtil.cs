/*
 * Keeps the API host pool up to date and uploads records of pool changes. InitTimer fetches the
 * pool once on the caller's thread, then repeats on a timer whose period comes from the server
 * response. Each fetch tries the current endpoint up to three times, then the alternate endpoint,
 * and finally installs a built-in fallback pool. Every outcome is written as DomainNameLog rows. A
 * second timer started by InitTimerV2 uploads those rows, deletes them once the server accepts
 * them, and switches endpoint when it does not.
 */
using System.Security.Cryptography;

namespace Ride.util
{
	

	using System.Net.NetworkInformation;
	using System.Timers;
	using Newtonsoft.Json;
    using Ride.module.database.dbhelper;
	using net;
	using net.RestCsharp;
    using System.Linq;
	using @global;
	using net.util;
    using System;
    using System.Collections.Generic;

	
	public static class GetDomainNameUtil
	{
		/// <summary>
		/// Seconds between pool fetches, taken from the server response; 0 means it is not known
		/// yet.
		/// </summary>
		private static int       Intercal            = 0;
        /// <summary>
        /// Seconds between log uploads, also taken from the server response.
        /// </summary>
        private static int       Report_interval           = 0;
        /// <summary>
        /// The pool endpoint in use. It toggles between V1 and V2 after a failure and keeps that
        /// value for later ticks.
        /// </summary>
        private static string    GetDOMAINNAMEINFO   = ApiClient.GetDOMAINNAMEINFOV1;
        private static string    REPORTEDLOG         = ApiClient.REPORTEDLOGV1;
		private static Timer     mTimer;
		private static Timer     mTimerLog;
		
		/// <summary>
		/// Does nothing when Debug.debug is set. The first fetch runs synchronously so that
		/// Intercal holds the server value before the timer is built.
		/// </summary>
		public static void InitTimer()
		{
            if (Debug.debug)
            {
                return;
            }
			Intercal = 0;
            Report_interval = 0;
            GetDomainName();
           
            // A missing or zero interval falls back to 60 seconds.
            if (Intercal <= 0)
                Intercal = 60;
            // The timer takes milliseconds, so seconds are multiplied by 1000; a server interval
            // of 300 gives 300000 ms. A later change to Intercal does not alter this timer's
            // period.
            mTimer = new Timer(Intercal * 1000);
            mTimer.Elapsed += (o, e) =>
            {
                GetDomainName();
            };
			mTimer.Start();
		}
		
        /// <summary>
        /// Uses whatever Report_interval a previous fetch set; if no fetch has supplied one,
        /// uploads run every 60 seconds.
        /// </summary>
        public static void InitTimerV2()
        {
            if (Report_interval <= 0)
                Report_interval = 60;
            // Stops the previous log timer so that calling this again does not leave two timers
            // uploading.
            mTimerLog?.Stop();
            mTimerLog = new Timer(Report_interval * 1000);
            mTimerLog.Elapsed += (o, e) =>
            {
                ReportedLog();
            };
            mTimerLog.Start();
        }

		/// <summary>
		/// Treats the network as usable only when all three checks pass: the OS reports a network,
		/// at least one interface is up, and a ping to HOST_NET_CHECK succeeds.
		/// </summary>
		private static bool CheckNetStatus()
		{
			bool networkAvailable = NetworkInterface.GetIsNetworkAvailable();
			NetworkInterface[] networkList = NetworkInterface.GetAllNetworkInterfaces();
			bool isNetworkOk;
			
			if (!networkAvailable) {
				isNetworkOk = false;
			}
			else if (networkList.All(networkInterface => networkInterface.OperationalStatus != OperationalStatus.Up)) {
				isNetworkOk = false;
			}
			else {
				Ping pingSender = new Ping();
				
				try {
					PingReply pingReply = pingSender.Send(DomainUtils.HOST_NET_CHECK);
					isNetworkOk = pingReply.Status == IPStatus.Success;
				} catch (Exception exception) {
					isNetworkOk = false;
				}
			}

			return isNetworkOk;
		}

		private static void GetDomainName()
		{
            List<DomainNameLog> logRecords = new List<DomainNameLog>();
            bool status = false;
            // When offline, nothing is fetched and no log rows are written.
            if (CheckNetStatus()) {

                //先调用第一个url
                status = LoadDomainName(GetDOMAINNAMEINFO);
                // Because the field is switched permanently, the next tick starts with the
                // endpoint that was tried last.
                if (!status)
                {
                    GetDOMAINNAMEINFO = GetDOMAINNAMEINFO == ApiClient.GetDOMAINNAMEINFOV1 ? ApiClient.GetDOMAINNAMEINFOV2 : ApiClient.GetDOMAINNAMEINFOV1;
                    status = LoadDomainName(GetDOMAINNAMEINFO);
                }

                // Both endpoints failed, so a hard-coded pool is installed instead; its main entry
                // has the highest weight, 100.
                if (!status)
                {
                    var preHttp = new GetDomainNameInfo
                    {
                        main = new HttpRequestInfo
                        {
                            protocol = "https",
                            domain = "www.pos-main.example",
                            is_active = "1",
                            weight = 100// 兜底域名默认为权重最高
                        },
                        pool = new List<HttpRequestInfo> { 
                            new HttpRequestInfo
                            {
                                protocol = "https",
                                domain = "pool1.pos-backup.example",
                                is_active = "1",
                                weight = 90
                            },
                            new HttpRequestInfo
                            {
                                protocol = "https",
                                domain = "pool2.pos-backup.example",
                                is_active = "1",
                                weight = 80
                            },
                            new HttpRequestInfo
                            {
                                protocol = "https",
                                domain = "api.pos-service.example",
                                is_active = "1",
                                weight = 50
                            }
                        }
                    };
                    DomainUtils.HOST_WWJ = preHttp.main.protocol + "://" + preHttp.main.domain;
                    DomainNameDao domainNameDao = DaoManager.Get().DomainNameDao();
                    // Deleting everything before inserting leaves the stored table holding only
                    // the current pool.
                    domainNameDao.DeleteAll();
                    domainNameDao.Insert(preHttp.main);
                    domainNameDao.Insert(preHttp.pool);
                    Global.mDomainNameInfo = preHttp;
                    // Each newly installed pool starts with an empty list of used inactive
                    // requests.
                    Global.mIsUsedNotActiveHttpRequest = new List<HttpRequestInfo>();
                    logRecords.Add(new DomainNameLog()
                    {
                        type = "域名池更新",
                        desc = "使用兜底域名池",
                        domain = "",
                        request_url = "",
                        pool = JsonUtils.ToJson(Global.mDomainNameInfo),
                        create_time = DateUtils.GetCurFormatDate()
                    });
                }
            }
			if (logRecords != null && logRecords.Count > 0)
				DaoManager.Get().DomainNameLogDao().Insert(logRecords);
		}

		/// <summary>
		/// Makes up to three attempts, with count running from 1 to 3, and returns true only when
		/// one of them is accepted. Each attempt writes at most one failure record, and only on the
		/// third attempt, so a failed call logs a single row.
		/// </summary>
		private static bool LoadDomainName(string url)
		{
			int count = 1;
			bool status = false;
            List<DomainNameLog> logRecords = new List<DomainNameLog>();
			while (count < 4) {
				try {
                    var preHttp = GetHttpDomainNameRequester.PostSync<GetDomainNameInfo>(url, 2);

                    if (preHttp != null) {
                        //成功获取域名信息
                        var domainHttp = preHttp;
                        //域名池拉取间隔
                        Intercal = domainHttp.interval;
                        //日志上报频率
                        Report_interval = domainHttp.report_interval;
                        Global.mDomainNameInfo = domainHttp;
                        Global.mIsUsedNotActiveHttpRequest = new List<HttpRequestInfo>();
                        // If main is null, reading its fields throws; the catch below handles it
                        // as a failed attempt.
                        if (StringExtensions.NotEmpty(domainHttp.main.protocol) && StringExtensions.NotEmpty(domainHttp.main.domain))
                        {
                            status = true;
                            logRecords.Add(new DomainNameLog()
                            {
                                type = "域名池更新",
                                desc = "域名池通过接口动态获取更新成功",
                                domain = "",
                                request_url = url,
                                pool = JsonUtils.ToJson(domainHttp),
                                create_time = DateUtils.GetCurFormatDate()
                            });
                            DomainUtils.HOST_WWJ = domainHttp.main.protocol + "://" + domainHttp.main.domain;
                        }
                        else
                        {
                            status = false;
                            if (count == 3)
                            {
                                logRecords.Add(new DomainNameLog()
                                {
                                    type = "域名池获取失败",
                                    desc = "主域名返回为空",
                                    domain = "",
                                    request_url = url,
                                    pool = "",
                                    create_time = DateUtils.GetCurFormatDate()
                                });
                            }
                            // continue skips the database write below, so a rejected response
                            // never replaces the stored pool.
                            count++;
                            continue;
                        }
                        // Reached only for an accepted response; the stored pool is replaced, and
                        // break ends the retries.
                        DomainNameDao domainNameDao = DaoManager.Get().DomainNameDao();
                        domainNameDao.DeleteAll();
                        domainNameDao.Insert(domainHttp.main);
                        domainNameDao.Insert(domainHttp.pool);
                        break;
                    }
                    else
                    {
                        //获取失败
                        if (count == 3)
                        {
                            logRecords.Add(new DomainNameLog()
                            {
                                type = "域名池获取失败",
                                desc = "域名池通过接口动态获取更新失败",
                                domain = "",
                                request_url = url,
                                pool = "",
                                create_time = DateUtils.GetCurFormatDate()
                            });
                        }

                        LogHelper.Warn($"第{count}次获取域名池失败,接口返回接口错误");
                        count++;
                    }
                   
				} catch (Exception e) {
					// The exception message is appended to the description, so the stored row says
					// why the last attempt failed.
					if (count == 3)
                    {
                        logRecords.Add(new DomainNameLog()
                        {
                            type = "域名池获取失败",
                            desc = "域名池通过接口动态获取更新失败："+e.Message,
                            domain = "",
                            request_url = url,
                            pool = "",
                            create_time = DateUtils.GetCurFormatDate()
                        });
                    }
					LogHelper.Warn(e, $"第{count}次获取域名池失败");
					count++;
				}
			}
            // All records gathered during the attempts are written together after the loop.
            if (logRecords != null && logRecords.Count > 0)
                DaoManager.Get().DomainNameLogDao().Insert(logRecords);
            return status;
		}

		/// <summary>
		/// Skips the upload when offline or when no rows are stored. The post is asynchronous, and
		/// its callback decides whether the rows are cleared.
		/// </summary>
		private static void ReportedLog()
		{
			if (!CheckNetStatus())
				return;
			
			DomainNameLogDao logDao = DaoManager.Get().DomainNameLogDao();
			List<DomainNameLog> logRecords = logDao.QueryAll();

			if (logRecords == null || logRecords.Count <= 0)
				return;
			// 主域名上报请求
			
			GetHttpDomainNameRequester.Post<bool>(REPORTEDLOG, logRecords, (bool data) =>
				{
                    if (data)
					{
						// DeleteAll removes every stored row once the server returns true.
						logDao.DeleteAll();
					}
                    else
                    {
                        //上报失败切换域名池请求
                        REPORTEDLOG = REPORTEDLOG == ApiClient.REPORTEDLOGV1 ? ApiClient.REPORTEDLOGV2 : ApiClient.REPORTEDLOGV1;
                        ReportedLogV2();
                    }
				}, null);
		}
        /// <summary>
        /// 切换上报域名池后再次上传日志,上传成功则删除本地日志
        /// </summary>
        private static void ReportedLogV2()
        {
            DomainNameLogDao logDao = DaoManager.Get().DomainNameLogDao();
            List<DomainNameLog> logRecords = logDao.QueryAll();
            GetHttpDomainNameRequester.Post<bool>(REPORTEDLOG, logRecords, (bool data) =>
            {
                if (data)
                    logDao.DeleteAll();
            }, null);
        }
        /// <summary>
        /// 关闭定时服务
        /// 唯一调用处---账号登出
        /// </summary>
        public static void CloseTimer()
        {
            // Stops and disposes both timers, leaving the fields pointing at the disposed
            // instances.
            mTimer?.Stop();
            mTimer?.Dispose();

            mTimerLog?.Stop();
            mTimerLog?.Dispose();
        }
	}
}
