/*
 * Keeps a small stock of prepared zimId replies so callers can get one without waiting for the
 * two-step native round trip. A fetch first drops cached replies older than 24 minutes, then
 * either hands out the oldest cached reply at once or queues the caller. Whenever the cache ends
 * up empty, it starts another preparation. Preparation asks AbcpInvoke for meta info, adds
 * serviceId and serviceParams to it and requests a test zimId init, whose reply arrives in
 * OnZimIdInit. There a valid reply is cached and paired with the oldest waiting caller, while an
 * invalid one goes straight to that caller.
 */
using Ride.abcp.api;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ride.abcp.task
{
    public class QuickZimIdFetch
    {
        private string mAppId;
        private string mSmileType;
        private string mMetaParam;

        private string mServiceId;
        private string mServiceParams;

        private object mLockObj = new Object();


        /// <summary>
        /// FIFO of ZimIdCache items and FIFO of waiting callbacks. Both are non-generic, so items
        /// are cast on dequeue, and both are read or replaced only under mLockObj.
        /// </summary>
        private Queue mZimIdCache = new Queue();
        private Queue mZimIdCallbacks = new Queue();

        public QuickZimIdFetch(string appId, string smileType, string metaParam, string serviceId, string serviceParams)
        {
            mAppId = appId;
            mSmileType = smileType;
            mMetaParam = metaParam;
            mServiceId = serviceId;
            mServiceParams = serviceParams;

        }

        public void ZimIdFetch(AbcpInvoke.CallbackString callback)
        {
            DoZimIdFetch(callback);
        }
        /// <summary>
        /// Each call starts one preparation, so repeated calls can stock more than one reply.
        /// </summary>
        public void ZimIdPreload()
        {
            DoZimIdPrepare();
        }


        /// <summary>
        /// Any parse failure, or JSON that is not an object, gives an empty JObject. Callers can
        /// then index it and get null for missing keys instead of handling errors.
        /// </summary>
        private static Newtonsoft.Json.Linq.JObject JObjectParse(string jstr)
        {
            Newtonsoft.Json.Linq.JObject ret = new Newtonsoft.Json.Linq.JObject();
            try
            {
                Newtonsoft.Json.Linq.JToken jsonToken = Newtonsoft.Json.Linq.JToken.Parse(jstr);
                if (jsonToken.Type == Newtonsoft.Json.Linq.JTokenType.Object)
                {
                    ret = (Newtonsoft.Json.Linq.JObject)jsonToken;
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }

        /// <summary>
        /// tickCount holds Environment.TickCount at the moment the reply was cached. zimIdInfo
        /// holds the whole raw reply string, which is handed to callers unchanged.
        /// </summary>
        private struct ZimIdCache
        {
            //[zimId zimInitClientData] context time
            public int tickCount;
            public string zimIdInfo;
        }

        /// <summary>
        /// Rebuilds the cache, keeping only entries at most 1,440,000 ms old (24 * 60 * 1000) in
        /// their original order. For example, an entry stored at tick 1,000,000 is dropped at tick
        /// 2,500,000, since the difference of 1,500,000 exceeds the limit.
        /// </summary>
        private void AdjustZimIdCache(int tickCountCurrent)
        {
            lock (mLockObj)
            {
                Queue cacheTemp = new Queue();
                foreach (Object item in mZimIdCache)
                {
                    ZimIdCache cacheItem = (ZimIdCache)item;
                    // 缓存 最多保存24分钟
                    if (tickCountCurrent - cacheItem.tickCount > 24 * 60 * 1000)
                    {
                        // nothing
                    }
                    else
                    {
                        cacheTemp.Enqueue(cacheItem);
                    }
                }

                mZimIdCache = cacheTemp;
            }
        }

        private void OnZimIdInit(string result)
        {
            int tickCountCurrent = Environment.TickCount;
            AdjustZimIdCache(tickCountCurrent);

            string retResult = "";
            AbcpInvoke.CallbackString execCallback = null;

            string zimId = "";
            string zimInitClientData = "";
            Newtonsoft.Json.Linq.JObject jobjRet = JObjectParse(result);
            zimId = (string)jobjRet["zimId"];
            zimInitClientData = (string)jobjRet["zimInitClientData"];
            zimId = zimId == null ? "" : zimId;
            zimInitClientData = zimInitClientData == null ? "" : zimInitClientData;

            // A reply counts as valid only if both fields are non-empty strings, and the cached
            // value is the full reply, not the two fields.
            if (zimId.Length > 0 && zimInitClientData.Length > 0)
            {
                ZimIdCache cacheItem;
                cacheItem.tickCount = tickCountCurrent;
                cacheItem.zimIdInfo = result;

                bool bDoPrepare = false;
                lock (mLockObj)
                {
                    mZimIdCache.Enqueue(cacheItem);
                    // With a caller waiting, the oldest caller gets the oldest cached reply, which
                    // may be an earlier one rather than the one just added.
                    if (mZimIdCallbacks.Count > 0)
                    {
                        execCallback = (AbcpInvoke.CallbackString)(mZimIdCallbacks.Dequeue());
                        retResult = ((ZimIdCache)(mZimIdCache.Dequeue())).zimIdInfo;
                    }

                    // Refills when the cache was emptied at once. For example, caller A waits on
                    // an empty cache; the reply arrives and goes to A, the cache is empty again,
                    // so a new preparation starts and the next caller is served immediately.
                    bDoPrepare = mZimIdCache.Count > 0 ? false : true;
                }

                if (bDoPrepare)
                {
                    DoZimIdPrepare();
                }

            } else
            {
                // An invalid reply is given raw to the oldest waiter, and no new preparation
                // starts here. With no waiter, it is dropped.
                retResult = result;
                lock (mLockObj)
                {
                    if (mZimIdCallbacks.Count > 0)
                    {
                        execCallback = (AbcpInvoke.CallbackString)(mZimIdCallbacks.Dequeue());
                    }
                }
            }

            if (execCallback != null)
            {
                execCallback(retResult);
            }

        }

        private void DoZimIdFetch(AbcpInvoke.CallbackString callback)
        {
            int tickCountCurrent = Environment.TickCount;
            AdjustZimIdCache(tickCountCurrent);

            bool bDoPrepare = false;
            bool zimIdFount = false;
            string zimIdInfo = "";
            lock(mLockObj)
            {
                if (mZimIdCache.Count > 0)
                {
                    zimIdInfo = ((ZimIdCache)(mZimIdCache.Dequeue())).zimIdInfo;
                    zimIdFount = true;

                    bDoPrepare = mZimIdCache.Count > 0 ? false : true;
                }
                else
                {
                    // With an empty cache the caller waits, and each such fetch starts its own
                    // preparation, so several waiters mean several requests in flight.
                    mZimIdCallbacks.Enqueue(callback);
                    bDoPrepare = true;
                }
            }

            // A null callback still consumes a cached reply; a queued null callback likewise
            // consumes one later without any call.
            if (zimIdFount && callback != null)
            {
                callback(zimIdInfo);
            }

            if (bDoPrepare)
            {
                DoZimIdPrepare();
            }
        }

        private void DoZimIdPrepare()
        {
            // Meta info is fetched first, and only its finish callback continues to the init step;
            // the process callback just logs.
            AbcpInvoke.AbcpGetMetaInfo(
                    mAppId,
                    mMetaParam,
                    (code, subCode, subMsg, result) =>
                    {
                        Console.Out.WriteLine("process: [{0}:{1}] ", code, subCode);
                    },
                    (code, subCode, subMsg, result) =>
                    {
                        Console.Out.WriteLine("finish: [{0}:{1} {2} {3}] ", code, subCode, subMsg, result);
                        // The result is parsed leniently. A missing or non-JSON metainfo gives an
                        // empty object, and serviceId and serviceParams are still added to it.
                        Newtonsoft.Json.Linq.JObject jobjRet = JObjectParse(result);
                        string metainfo = (string)jobjRet["metainfo"];
                        Newtonsoft.Json.Linq.JObject jobjMeta = JObjectParse(metainfo);
                        jobjMeta.Add("serviceId", mServiceId);
                        jobjMeta.Add("serviceParams", mServiceParams);
                        metainfo = jobjMeta.ToString();

                        Console.Out.WriteLine("start [DoZimIdPrepare]");
                        // This local fills the smileFlag parameter of AbcpZimIdInitTest, while
                        // mSmileType fills its smileType parameter.
                        string smileType = "fix_11";
                        AbcpInvoke.CallbackString callback = new AbcpInvoke.CallbackString(OnZimIdInit);

                        AbcpInvoke.AbcpZimIdInitTest(
                            metainfo,
                            mSmileType,
                            smileType,
                            callback
                            );
                    }
                );


        }


    }
}
