/*
 * Bridges managed callers to the native calls in AbcpNative by giving each request an integer seed
 * id and parking the caller's delegates in a static map under that id. Native code only ever
 * receives the three static bridge delegates, and it calls back with the seed id, which
 * OnAbcpString, OnAbcpProcess and OnAbcpFinish use to find and run the caller's delegates. One
 * lock guards the id counter and both maps. String requests and finish reports remove their entry,
 * so each runs at most once per id, while process reports leave it in place and can arrive many
 * times first.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace IoTDetectionAssistant
{
    public class AbcpInvoke
    {
        /// <summary>
        /// The caller's delegates for one response-style request: process may run any number of
        /// times, and finish ends the request and drops the map entry.
        /// </summary>
        private struct ABCPCallback
        {
            public AbcpInvoke.CallbackResponse process;
            public AbcpInvoke.CallbackResponse finish;
        }

        public delegate void CallbackResponse(int code, string subCode, string subMsg, string result);

        public delegate void CallbackString(string result);

        /// <summary>
        /// Next request id, read and then incremented under msLockObj, so the first request gets
        /// 256, the next 257, and so on; both maps draw from this one counter.
        /// </summary>
        private static int msSeedId = 256;

        private static object msLockObj = new object();

        private static Dictionary<int, AbcpInvoke.CallbackString> msMapAbcpString = new Dictionary<int, AbcpInvoke.CallbackString>();

        private static Dictionary<int, AbcpInvoke.ABCPCallback> msMapAbcpCallback = new Dictionary<int, AbcpInvoke.ABCPCallback>();

        /// <summary>
        /// Created once, when the type is first used; its constructor loads the native library, so
        /// every request goes through this single instance.
        /// </summary>
        private static AbcpNative msAbcpNative = new AbcpNative();

        /// <summary>
        /// Runs when native code delivers the result of an AbcpZimIdInitTest request. The entry is
        /// taken out under the lock and the caller's delegate then runs outside it, so an unknown
        /// or already used id does nothing.
        /// </summary>
        public static void OnAbcpString(int seedId, string result)
        {
            AbcpInvoke.CallbackString value = null;
            lock (AbcpInvoke.msLockObj)
            {
                bool flag = AbcpInvoke.msMapAbcpString.ContainsKey(seedId);
                if (flag)
                {
                    value = AbcpInvoke.msMapAbcpString[seedId];
                    AbcpInvoke.msMapAbcpString.Remove(seedId);
                }
            }
            bool flag2 = value != null;
            if (flag2)
            {
                // Called after the lock is released, so caller code never runs while other threads
                // are blocked on msLockObj.
                value(result);
            }
        }

        /// <summary>
        /// Static fields keep these delegates alive for the program's lifetime, so the garbage
        /// collector cannot reclaim them while native code still holds the function pointers made
        /// from them.
        /// </summary>
        private static AbcpNative.CallbackAbcpString msCallbackAbcpString = new AbcpNative.CallbackAbcpString(AbcpInvoke.OnAbcpString);

        private static AbcpNative.CallbackAbcpResponse msCallbackAbcpProcess = new AbcpNative.CallbackAbcpResponse(AbcpInvoke.OnAbcpProcess);

        private static AbcpNative.CallbackAbcpResponse msCallbackAbcpFinish = new AbcpNative.CallbackAbcpResponse(AbcpInvoke.OnAbcpFinish);

        public static void AbcpZimIdInitTest(string metainfo, string smileType, string smileFlag, AbcpInvoke.CallbackString callback)
        {
            int num = 0;
            // The callback is stored before the native call because a failed load or missing
            // export makes AbcpNative call back synchronously, before ZimIdInitTest returns.
            lock (AbcpInvoke.msLockObj)
            {
                num = AbcpInvoke.msSeedId++;
                AbcpInvoke.msMapAbcpString[num] = callback;
            }
            // This delegate is passed straight into native code, and a static field keeps a
            // reference to it.
            AbcpNative.CallbackAbcpString callbackAbcpString = AbcpInvoke.msCallbackAbcpString;
            AbcpInvoke.msAbcpNative.ZimIdInitTest(num, metainfo, smileType, smileFlag, callbackAbcpString);
        }

        public static void OnAbcpProcess(int seedId, int code, [MarshalAs(UnmanagedType.LPStr)] string subCode, [MarshalAs(UnmanagedType.LPStr)] string subMsg, [MarshalAs(UnmanagedType.LPStr)] string result)
        {
            // Both fields start as null, so a seed id with no entry leaves nothing to call.
            AbcpInvoke.ABCPCallback aBCPCallback;
            aBCPCallback.process = null;
            aBCPCallback.finish = null;
            lock (AbcpInvoke.msLockObj)
            {
                bool flag = AbcpInvoke.msMapAbcpCallback.ContainsKey(seedId);
                if (flag)
                {
                    // Process reports leave the entry in place so later process and finish reports
                    // for the same id still find it.
                    aBCPCallback = AbcpInvoke.msMapAbcpCallback[seedId];
                }
            }
            bool flag2 = aBCPCallback.process != null;
            if (flag2)
            {
                aBCPCallback.process(code, subCode, subMsg, result);
            }
        }

        public static void OnAbcpFinish(int seedId, int code, [MarshalAs(UnmanagedType.LPStr)] string subCode, [MarshalAs(UnmanagedType.LPStr)] string subMsg, [MarshalAs(UnmanagedType.LPStr)] string result)
        {
            AbcpInvoke.ABCPCallback aBCPCallback;
            aBCPCallback.process = null;
            aBCPCallback.finish = null;
            lock (AbcpInvoke.msLockObj)
            {
                bool flag = AbcpInvoke.msMapAbcpCallback.ContainsKey(seedId);
                if (flag)
                {
                    aBCPCallback = AbcpInvoke.msMapAbcpCallback[seedId];
                    // Removing the entry releases the caller's delegates; any report for this id
                    // arriving afterwards finds nothing and is dropped.
                    AbcpInvoke.msMapAbcpCallback.Remove(seedId);
                }
            }
            bool flag2 = aBCPCallback.finish != null;
            if (flag2)
            {
                aBCPCallback.finish(code, subCode, subMsg, result);
            }
        }

        /// <summary>
        /// Registers process and finish under a fresh seed id, then starts the native call with the
        /// shared bridge delegates; the request ends when a finish report for that id arrives.
        /// </summary>
        public static void AbcpInit(string appId, string appVersion, string json, AbcpInvoke.CallbackResponse process, AbcpInvoke.CallbackResponse finish)
        {
            int num = 0;
            AbcpInvoke.ABCPCallback value;
            value.process = process;
            value.finish = finish;
            // Registration comes first, as in AbcpZimIdInitTest, because AbcpNative's error paths
            // call finish inside the call.
            lock (AbcpInvoke.msLockObj)
            {
                num = AbcpInvoke.msSeedId++;
                AbcpInvoke.msMapAbcpCallback[num] = value;
            }
            AbcpNative.CallbackAbcpResponse process2 = AbcpInvoke.msCallbackAbcpProcess;
            AbcpNative.CallbackAbcpResponse finish2 = AbcpInvoke.msCallbackAbcpFinish;
            AbcpInvoke.msAbcpNative.BPCallInit(num, appId, appVersion, json, process2, finish2);
        }

        public static void AbcpGetMetaInfo(string appId, string json, AbcpInvoke.CallbackResponse process, AbcpInvoke.CallbackResponse finish)
        {
            int num = 0;
            AbcpInvoke.ABCPCallback value;
            value.process = process;
            value.finish = finish;
            // Same register-then-call order as AbcpInit.
            lock (AbcpInvoke.msLockObj)
            {
                num = AbcpInvoke.msSeedId++;
                AbcpInvoke.msMapAbcpCallback[num] = value;
            }
            AbcpNative.CallbackAbcpResponse process2 = AbcpInvoke.msCallbackAbcpProcess;
            AbcpNative.CallbackAbcpResponse finish2 = AbcpInvoke.msCallbackAbcpFinish;
            AbcpInvoke.msAbcpNative.BPGetMetaInfo(num, appId, json, process2, finish2);
        }

        public static void AbcpStartService(string appId, string serviceCode, string json, AbcpInvoke.CallbackResponse process, AbcpInvoke.CallbackResponse finish)
        {
            int num = 0;
            AbcpInvoke.ABCPCallback value;
            value.process = process;
            value.finish = finish;
            // Same register-then-call order as AbcpInit.
            lock (AbcpInvoke.msLockObj)
            {
                num = AbcpInvoke.msSeedId++;
                AbcpInvoke.msMapAbcpCallback[num] = value;
            }
            AbcpNative.CallbackAbcpResponse process2 = AbcpInvoke.msCallbackAbcpProcess;
            AbcpNative.CallbackAbcpResponse finish2 = AbcpInvoke.msCallbackAbcpFinish;
            AbcpInvoke.msAbcpNative.BPStartService(num, appId, serviceCode, json, process2, finish2);
        }

        public static void AbcpStopService(string appId, string serviceCode, string json, AbcpInvoke.CallbackResponse process, AbcpInvoke.CallbackResponse finish)
        {
            int num = 0;
            AbcpInvoke.ABCPCallback value;
            value.process = process;
            value.finish = finish;
            // Same register-then-call order as AbcpInit.
            lock (AbcpInvoke.msLockObj)
            {
                num = AbcpInvoke.msSeedId++;
                AbcpInvoke.msMapAbcpCallback[num] = value;
            }
            AbcpNative.CallbackAbcpResponse process2 = AbcpInvoke.msCallbackAbcpProcess;
            AbcpNative.CallbackAbcpResponse finish2 = AbcpInvoke.msCallbackAbcpFinish;
            AbcpInvoke.msAbcpNative.BPStopService(num, appId, serviceCode, json, process2, finish2);
        }
    }
}
