/*
 * Loads one native library at construction and exposes its exported functions as instance methods.
 * Each method checks that the library handle is set, looks up its export by name with
 * GetProcAddress, turns the address into a matching Cdecl delegate and calls it with the seed id
 * and the caller's callbacks, which native code invokes later with that seed id. When the library
 * failed to load, the export is missing or the call throws a SystemException, the method does not
 * throw; it reports the failure through the callback it was given, synchronously and on the
 * caller's thread.
 */
using System;
using System.Runtime.InteropServices;
 
using Newtonsoft.Json;
 
namespace IoTDetectionAssistant
{
    public class AbcpNative
    {
        /// <summary>
        /// Signature native code uses to report progress and completion; the strings arrive as
        /// null-terminated ANSI strings and are marshaled into managed strings before the delegate
        /// runs.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void CallbackAbcpResponse(int seedId, int code, [MarshalAs(UnmanagedType.LPStr)] string subCode, [MarshalAs(UnmanagedType.LPStr)] string subMsg, [MarshalAs(UnmanagedType.LPStr)] string result);

        /// <summary>
        /// Result callback that carries only the seed id and one result string.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void CallbackAbcpString(int seedId, [MarshalAs(UnmanagedType.LPStr)] string result);

        /// <summary>
        /// SetLastError lets the constructor read the Win32 error code through
        /// Marshal.GetLastWin32Error when loading fails.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpLibFileName);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Each private delegate type mirrors the C signature of one export; parameter order and
        /// types must match the native function, because nothing checks them at run time when the
        /// delegate is built from a raw address.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate void type_abcp_init(int seendId, [MarshalAs(UnmanagedType.LPStr)] string appId, [MarshalAs(UnmanagedType.LPStr)] string appVersion, [MarshalAs(UnmanagedType.LPStr)] string json, AbcpNative.CallbackAbcpResponse process, AbcpNative.CallbackAbcpResponse finish);

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate void type_abcp_get_meta_info(int seendId, [MarshalAs(UnmanagedType.LPStr)] string appId, [MarshalAs(UnmanagedType.LPStr)] string json, AbcpNative.CallbackAbcpResponse process, AbcpNative.CallbackAbcpResponse finish);

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate void type_abcp_start_service(int seendId, [MarshalAs(UnmanagedType.LPStr)] string appId, [MarshalAs(UnmanagedType.LPStr)] string serviceCode, [MarshalAs(UnmanagedType.LPStr)] string json, AbcpNative.CallbackAbcpResponse process, AbcpNative.CallbackAbcpResponse finish);

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate void type_abcp_stop_service(int seendId, [MarshalAs(UnmanagedType.LPStr)] string appId, [MarshalAs(UnmanagedType.LPStr)] string serviceCode, [MarshalAs(UnmanagedType.LPStr)] string json, AbcpNative.CallbackAbcpResponse process, AbcpNative.CallbackAbcpResponse finish);

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate void type_abcp_zimid_init_for_test(int seendId, [MarshalAs(UnmanagedType.LPStr)] string zimmetainfo, [MarshalAs(UnmanagedType.LPStr)] string smileType, [MarshalAs(UnmanagedType.LPStr)] string smileFlag, AbcpNative.CallbackAbcpString callback);

 
        /// <summary>
        /// Module handle from LoadLibrary, set only in the constructor; IntPtr.Zero means loading
        /// failed, and every method checks it before looking up an export.
        /// </summary>
        private IntPtr mDylibAPI;

        private string mDylibFile = "C:/opt/ant-abcp/bpaas_api";

        public AbcpNative()
        {
            // A failure is logged to the console and through LogUtils but not thrown, so the
            // object is still built and each later call reports the failure through its callback
            // instead.
            this.mDylibAPI = AbcpNative.LoadLibrary(this.mDylibFile);
            bool flag = this.mDylibAPI == IntPtr.Zero;
            if (flag)
            {
                System.Console.WriteLine("LoadLibrary: " + this.mDylibFile + " fail. " + Marshal.GetLastWin32Error());
                LogUtils.Info("LoadLibrary: " + this.mDylibFile + " fail. " + Marshal.GetLastWin32Error());
            }
            else
            {
                System.Console.WriteLine("LoadLibrary: " + this.mDylibFile + " success.");
                LogUtils.Info("LoadLibrary: " + this.mDylibFile + " success.");
            }
        }

        /// <summary>
        /// Every failure path calls finish with code 3 and sub-code E69001, puts the message in the
        /// subMsg slot and leaves result empty; on success, process and finish are handed to native
        /// code, which calls them later.
        /// </summary>
        public void BPCallInit(int seendId, string appId, string appVersion, string json, AbcpNative.CallbackAbcpResponse process, AbcpNative.CallbackAbcpResponse finish)
        {
            bool flag = this.mDylibAPI == IntPtr.Zero;
            if (flag)
            {
                string result = "[api] load failed! libFile=" + this.mDylibFile;
                finish(seendId, 3, "E69001", result, "");
            }
            else
            {
                // The export is resolved again on every call rather than cached.
                IntPtr procAddress = AbcpNative.GetProcAddress(this.mDylibAPI, "abcp_init");
                bool flag2 = procAddress == IntPtr.Zero;
                if (flag2)
                {
                    string result = "[api] abcp_init NOT exist! libFile=" + this.mDylibFile;
                    finish(seendId, 3, "E69001", result, "");
                }
                else
                {
                    try
                    {
                        // process and finish are marshaled to function pointers for this call, so
                        // whoever supplies them must keep them reachable for as long as native
                        // code may call them.
                        AbcpNative.type_abcp_init type_abcp_init = (AbcpNative.type_abcp_init)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(AbcpNative.type_abcp_init));
                        type_abcp_init(seendId, appId, appVersion, json, process, finish);
                    }
                    catch (SystemException e)
                    {
                        string str = "[api] abcp_init run exception!" + e.ToString();
                        // Prints as [func:<message>] followed by a space.
                        Console.Out.WriteLine("[{0}:{1}] ", "func", str);

                        finish(seendId, 3, "E69001", str, "");
                    }
                }
            }
        }
        
        /// <summary>
        /// Same checks and failure reporting as BPCallInit, for the abcp_get_meta_info export,
        /// which takes no version argument.
        /// </summary>
        public void BPGetMetaInfo(int seendId, string appId, string json, AbcpNative.CallbackAbcpResponse process, AbcpNative.CallbackAbcpResponse finish)
        {
            bool flag = this.mDylibAPI == IntPtr.Zero;
            if (flag)
            {
                string result = "[api] load failed! libFile=" + this.mDylibFile;
                finish(seendId, 3, "E69001", result, "");
            }
            else
            {
                IntPtr procAddress = AbcpNative.GetProcAddress(this.mDylibAPI, "abcp_get_meta_info");
                bool flag2 = procAddress == IntPtr.Zero;
                if (flag2)
                {
                    string result = "[api] abcp_get_meta_info NOT exist! libFile=" + this.mDylibFile;
                    finish(seendId, 3, "E69001", result, "");
                }
                else
                {
                    try
                    {

                        AbcpNative.type_abcp_get_meta_info type_abcp_get_meta_info = (AbcpNative.type_abcp_get_meta_info)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(AbcpNative.type_abcp_get_meta_info));
                        type_abcp_get_meta_info(seendId, appId, json, process, finish);

                    }
                    catch (SystemException e)
                    {
                        string str = "[api] abcp_get_meta_info run exception!" + e.ToString();
                        Console.Out.WriteLine("[{0}:{1}] ", "func", str);

                        finish(seendId, 3, "E69001", str, "");
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as BPCallInit for abcp_start_service, passing the service code alongside the
        /// app id.
        /// </summary>
        public void BPStartService(int seendId, string appId, string serviceCode, string json, AbcpNative.CallbackAbcpResponse process, AbcpNative.CallbackAbcpResponse finish)
        {
            bool flag = this.mDylibAPI == IntPtr.Zero;
            if (flag)
            {
                string result = "[api] load failed! libFile=" + this.mDylibFile;
                finish(seendId, 3, "E69001", result, "");
            }
            else
            {
                IntPtr procAddress = AbcpNative.GetProcAddress(this.mDylibAPI, "abcp_start_service");
                bool flag2 = procAddress == IntPtr.Zero;
                if (flag2)
                {
                    string result = "[api] abcp_start_service NOT exist! libFile=" + this.mDylibFile;
                    finish(seendId, 3, "E69001", result, "");
                }
                else
                {
                    try
                    {
                        AbcpNative.type_abcp_start_service type_abcp_start_service = (AbcpNative.type_abcp_start_service)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(AbcpNative.type_abcp_start_service));
                        type_abcp_start_service(seendId, appId, serviceCode, json, process, finish);
                    }
                    catch (SystemException e)
                    {
                        string str = "[api] abcp_start_service run exception!" + e.ToString();
                        Console.Out.WriteLine("[{0}:{1}] ", "func", str);

                        finish(seendId, 3, "E69001", str, "");
                    }
                }
            }
        }

        /// <summary>
        /// Takes the same arguments as BPStartService but resolves and calls abcp_stop_service.
        /// </summary>
        public void BPStopService(int seendId, string appId, string serviceCode, string json, AbcpNative.CallbackAbcpResponse process, AbcpNative.CallbackAbcpResponse finish)
        {
            bool flag = this.mDylibAPI == IntPtr.Zero;
            if (flag)
            {
                string result = "[api] load failed! libFile=" + this.mDylibFile;
                finish(seendId, 3, "E69001", result, "");
            }
            else
            {
                IntPtr procAddress = AbcpNative.GetProcAddress(this.mDylibAPI, "abcp_stop_service");
                bool flag2 = procAddress == IntPtr.Zero;
                if (flag2)
                {
                    string result = "[api] abcp_stop_service NOT exist! libFile=" + this.mDylibFile;
                    finish(seendId, 3, "E69001", result, "");
                }
                else
                {
                    try
                    {
                        AbcpNative.type_abcp_stop_service type_abcp_stop_service = (AbcpNative.type_abcp_stop_service)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(AbcpNative.type_abcp_stop_service));
                        type_abcp_stop_service(seendId, appId, serviceCode, json, process, finish);
                    }
                    catch (SystemException e)
                    {
                        string str = "[api] abcp_stop_service run exception!" + e.ToString();
                        Console.Out.WriteLine("[{0}:{1}] ", "func", str);

                        finish(seendId, 3, "E69001", str, "");
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the response methods, each failure here, whether a load failure, a missing export
        /// or an exception, answers with the string {} and no error code, so the callback carries
        /// no failure detail.
        /// </summary>
        public void ZimIdInitTest(int seendId, string zimmetainfo, string smileType, string smileFlag, AbcpNative.CallbackAbcpString callback)
        {
            bool flag = this.mDylibAPI == IntPtr.Zero;
            if (flag)
            {
                callback(seendId, "{}");
            }
            else
            {
                IntPtr procAddress = AbcpNative.GetProcAddress(this.mDylibAPI, "abcp_zimid_init_for_test");
                bool flag2 = procAddress == IntPtr.Zero;
                if (flag2)
                {
                    callback(seendId, "{}");
                }
                else
                {
                    try
                    {
                        AbcpNative.type_abcp_zimid_init_for_test type_abcp_zimid_init_for_test = (AbcpNative.type_abcp_zimid_init_for_test)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(AbcpNative.type_abcp_zimid_init_for_test));
                        // The callback is marshaled to a function pointer, which native code calls
                        // with this seed id and its result string.
                        type_abcp_zimid_init_for_test(seendId, zimmetainfo, smileType, smileFlag, callback);
                    }
                    catch (SystemException e)
                    {
                        // The exception text is only printed; the callback still receives {}.
                        string str = "[api] abcp_zimid_init_for_test run exception!" + e.ToString();
                        Console.Out.WriteLine("[{0}:{1}] ", "func", str);

                        callback(seendId, "{}");
                    }
                }
            }
        }
    }
}
