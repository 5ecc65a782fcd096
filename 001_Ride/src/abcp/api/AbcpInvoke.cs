/*
 * Turns the asynchronous native ABCP calls into per-request managed callbacks. Each public request
 * takes the next seed id under msLockObj and files the caller's delegates under that id. It then
 * calls AbcpNative with the shared static native delegates, and native code later reports back by
 * seed id. OnAbcpProcess may fire many times and leaves the entry in place, while OnAbcpFinish and
 * OnAbcpString remove it, so each finish or string result reaches its caller at most once.
 * SetAPIPathFile has to run first; until then every request ends at once through the failure paths
 * of AbcpNative.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ride.abcp.api
{
    public class AbcpInvoke
    {
        public delegate void CallbackResponse(int code, string subCode, string subMsg, string result);
        public delegate void CallbackString(string result);

        /// <summary>
        /// Holds the pair of caller delegates for one response-style request. A default instance
        /// has both fields null, and the handlers treat that as nothing to call, so an unknown seed
        /// id is silently ignored.
        /// </summary>
        private struct ABCPCallback
        {
            public CallbackResponse process;
            public CallbackResponse finish;
        }

        /// <summary>
        /// Next seed id to hand out. It is read and incremented only under msLockObj and starts at
        /// 256, so the first request gets 256, the second 257, and no two pending requests share an
        /// id.
        /// </summary>
        private static int msSeedId = 256;
        private static object msLockObj = new object();
        /// <summary>
        /// Holds pending requests keyed by seed id: string-reply requests here, response-style
        /// requests in the map below. Both are touched only under msLockObj because native replies
        /// can arrive on other threads.
        /// </summary>
        private static Dictionary<int, CallbackString> msMapAbcpString = new Dictionary<int, CallbackString>();
        private static Dictionary<int, ABCPCallback> msMapAbcpCallback = new Dictionary<int, ABCPCallback>();
        private static AbcpNative msAbcpNative = new AbcpNative();
        /// <summary>
        /// The native-facing delegates are created once and kept in static fields, so the same
        /// instances stay reachable for as long as native code may call them.
        /// </summary>
        private static AbcpNative.CallbackAbcpResponse msOnNativeProcess = new AbcpNative.CallbackAbcpResponse(OnAbcpProcess);
        private static AbcpNative.CallbackAbcpResponse msOnNativeFinish = new AbcpNative.CallbackAbcpResponse(OnAbcpFinish);
        private static AbcpNative.CallbackAbcpString msOnNativeAbcpstring = new AbcpNative.CallbackAbcpString(OnAbcpString);

        public static void OnAbcpString(int seedId, string result)
        {
            CallbackString callback = null;
            lock (msLockObj)
            {
                if (msMapAbcpString.ContainsKey(seedId))
                {
                    callback = msMapAbcpString[seedId];
                    msMapAbcpString.Remove(seedId);
                }
            }

            // The caller's delegate runs after the lock is released, so user code never runs while
            // msLockObj is held.
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void OnAbcpProcess(int seedId, int code,
            [MarshalAs(UnmanagedType.LPStr)] string subCode,
            [MarshalAs(UnmanagedType.LPStr)] string subMsg,
            [MarshalAs(UnmanagedType.LPStr)] string result)
        {
            ABCPCallback callback = new ABCPCallback();
            lock (msLockObj)
            {
                // The entry is only read, not removed, because progress can be reported many times
                // before the finish call.
                if (msMapAbcpCallback.ContainsKey(seedId))
                {
                    callback = msMapAbcpCallback[seedId];
                }
            }

            if (callback.process != null)
            {
                callback.process(code, subCode, subMsg, result);
            }
        }

        public static void OnAbcpFinish(int seedId, int code,
            [MarshalAs(UnmanagedType.LPStr)] string subCode,
            [MarshalAs(UnmanagedType.LPStr)] string subMsg,
            [MarshalAs(UnmanagedType.LPStr)] string result)
        {
            ABCPCallback callback = new ABCPCallback();
            lock (msLockObj)
            {
                if (msMapAbcpCallback.ContainsKey(seedId))
                {
                    callback = msMapAbcpCallback[seedId];
                    // Removing the entry here ends the request; any later reply with the same seed
                    // id finds nothing and calls nothing.
                    msMapAbcpCallback.Remove(seedId);
                }
            }

            if (callback.finish != null)
            {
                callback.finish(code, subCode, subMsg, result);
            }
        }

        public static void SetAPIPathFile(string file)
        {
            // Loads the native library and its dependencies. Requests made before this find no
            // loaded library and fail through their finish or string callback.
            msAbcpNative.InitAPIDylib(file);
        }

        public static void AbcpInit(string appId, string appVersion, string json, CallbackResponse process, CallbackResponse finish)
        {
            int seedId = 0;
            ABCPCallback callback;
            callback.process = process;
            callback.finish = finish;
            lock (msLockObj)
            {
                seedId = msSeedId++;
                // The entry is stored before the native call because AbcpNative can call finish
                // synchronously on failure, and OnAbcpFinish must already find it.
                msMapAbcpCallback[seedId] = callback;
            }

            msAbcpNative.BPCallInit(seedId, appId, appVersion, json, msOnNativeProcess, msOnNativeFinish);
        }

        public static void AbcpGetMetaInfo(string appId, string json, CallbackResponse process, CallbackResponse finish)
        {
            int seedId = 0;
            ABCPCallback callback;
            callback.process = process;
            callback.finish = finish;
            lock (msLockObj)
            {
                seedId = msSeedId++;
                msMapAbcpCallback[seedId] = callback;
            }

            msAbcpNative.BPGetMetaInfo(seedId, appId, json, msOnNativeProcess, msOnNativeFinish);
        }

        public static void AbcpGetBizTid(CallbackString callback)
        {
            int seedId = 0;
            lock (msLockObj)
            {
                seedId = msSeedId++;
                // A null callback is stored as is; OnAbcpString later removes the entry and calls
                // nothing.
                msMapAbcpString[seedId] = callback;
            }

            msAbcpNative.GetBizTid(seedId, msOnNativeAbcpstring);
        }

        public static void AbcpStartService(string appId, string serviceCode, string json, CallbackResponse process, CallbackResponse finish)
        {
            int seedId = 0;
            ABCPCallback callback;
            callback.process = process;
            callback.finish = finish;
            lock (msLockObj)
            {
                seedId = msSeedId++;
                msMapAbcpCallback[seedId] = callback;
            }

            msAbcpNative.BPStartService(seedId, appId, serviceCode, json, msOnNativeProcess, msOnNativeFinish);
        }

        public static void AbcpStopService(string appId, string serviceCode, string json, CallbackResponse process, CallbackResponse finish)
        {
            int seedId = 0;
            ABCPCallback callback;
            callback.process = process;
            callback.finish = finish;
            lock (msLockObj)
            {
                seedId = msSeedId++;
                msMapAbcpCallback[seedId] = callback;
            }

            msAbcpNative.BPStopService(seedId, appId, serviceCode, json, msOnNativeProcess, msOnNativeFinish);
        }

        public static void AbcpZimIdInitTest(string metainfo, string smileType, string smileFlag, CallbackString callback)
        {
            int seedId = 0;
            lock (msLockObj)
            {
                seedId = msSeedId++;
                msMapAbcpString[seedId] = callback;
            }

            msAbcpNative.ZimIdInitTest(seedId, metainfo, smileType, smileFlag, msOnNativeAbcpstring);
        }
    }
}
