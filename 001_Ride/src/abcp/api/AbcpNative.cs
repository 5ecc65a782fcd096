/*
 * Loads a native API library at run time through kernel32 and forwards each ABCP request to one of
 * its exports. InitAPIDylib first loads every .dll in a fixed dependency folder, then the API
 * library itself, keeping only the API handle. Each request method looks up its export by name,
 * wraps the pointer in a matching Cdecl delegate, and passes the seed id and callbacks through
 * unchanged. A request fails when the library is not loaded, the export is missing or the call
 * throws a SystemException. The method then reports the failure itself: response-style calls call
 * finish with code 3 and subcode E69001, and string calls pass "{}".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Ride.abcp.api
{
    public class AbcpNative
    {
        /// <summary>
        /// Native code uses this signature to report progress or completion. Strings arrive as ANSI
        /// null-terminated text (LPStr), and the seed id ties each reply to its request.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackAbcpResponse(int seedId, int code,
            [MarshalAs(UnmanagedType.LPStr)] string subCode,
            [MarshalAs(UnmanagedType.LPStr)] string subMsg,
            [MarshalAs(UnmanagedType.LPStr)] string result);

        /// <summary>
        /// This is the signature for single-string replies, used by the biz tid and test-init
        /// exports.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CallbackAbcpString(int seedId, [MarshalAs(UnmanagedType.LPStr)] string result);

        /// <summary>
        /// The type_ delegates mirror the export signatures. Marshal.GetDelegateForFunctionPointer
        /// needs one of them to call a raw function pointer, and their Cdecl convention must match
        /// the exports'.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_abcp_init(int seendId,
            [MarshalAs(UnmanagedType.LPStr)] string appId,
            [MarshalAs(UnmanagedType.LPStr)] string appVersion,
            [MarshalAs(UnmanagedType.LPStr)] string json,
            CallbackAbcpResponse process,
            CallbackAbcpResponse finish);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_abcp_get_meta_info(int seendId,
            [MarshalAs(UnmanagedType.LPStr)] string appId,
            [MarshalAs(UnmanagedType.LPStr)] string json,
            CallbackAbcpResponse process,
            CallbackAbcpResponse finish);

        /// <summary>
        /// The int after the seed id is a mode; GetBizTid always passes 0.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_abcp_get_biztid(int seendId, int mode, CallbackAbcpString callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_abcp_start_service(int seendId,
            [MarshalAs(UnmanagedType.LPStr)] string appId,
            [MarshalAs(UnmanagedType.LPStr)] string serviceCode,
            [MarshalAs(UnmanagedType.LPStr)] string json,
            CallbackAbcpResponse process,
            CallbackAbcpResponse finish);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_abcp_stop_service(int seendId,
            [MarshalAs(UnmanagedType.LPStr)] string appId,
            [MarshalAs(UnmanagedType.LPStr)] string serviceCode,
            [MarshalAs(UnmanagedType.LPStr)] string json,
            CallbackAbcpResponse process,
            CallbackAbcpResponse finish);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_abcp_zimid_init_for_test(int seendId,
            [MarshalAs(UnmanagedType.LPStr)] string zimmetainfo,
            [MarshalAs(UnmanagedType.LPStr)] string smileType,
            [MarshalAs(UnmanagedType.LPStr)] string smileFlag,
            CallbackAbcpString callback);

        /// <summary>
        /// These kernel32 imports tie this class to Windows. LoadLibrary and GetProcAddress both
        /// return IntPtr.Zero on failure, which is the value every check below tests for.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpLibFileName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Handle of the API library. It stays IntPtr.Zero until a successful load, and each
        /// request method checks it before anything else.
        /// </summary>
        private IntPtr mDylibAPI = IntPtr.Zero;
        /// <summary>
        /// The path as given to InitAPIDylib, kept only to build failure messages.
        /// </summary>
        private string mDylibFile = "";

        /// <summary>
        /// Gives the relative dependency folder for 32- and 64-bit processes, and an empty string
        /// for any other pointer size.
        /// </summary>
        private string PathFolderSysDepends()
        {
            string folder = "";
            switch (IntPtr.Size)
            {
                case 4:
                case 8:
                    folder = "extend/abcp/sysOSLibs/x86";
                    break;
            }

            return folder;
        }

        public void InitAPIDylib(string dylib)
        {
            mDylibFile = dylib;
            // Resolved against the working directory at entry, before that directory is changed
            // below.
            string folderDepends = Path.GetFullPath(PathFolderSysDepends());
            string currentDirectory = Directory.GetCurrentDirectory();
            // A null or empty path is kept as is; File.Exists then returns false for it, and the
            // missing-library message is logged.
            string dylibPath = string.IsNullOrEmpty(dylib) ? dylib : Path.GetFullPath(dylib);
            // Changes the working directory to the dependency folder. The folder path was made
            // absolute beforehand. If the folder is missing this call throws, and the
            // directory is not restored.
            Directory.SetCurrentDirectory(folderDepends);
            // Every .dll in the folder is loaded before the API library, so its dependencies are
            // already in the process when it loads. The returned handles are not kept, and files
            // with any other extension are only logged.
            if (Directory.Exists(folderDepends))
            {
                IEnumerable<string> files = Directory.EnumerateFiles(folderDepends);
                foreach (string file in files)
                {
                    if (Path.GetExtension(file) != ".dll")
                    {
                        Console.WriteLine("### NOT dylib file! [{0}]", file);
                    }
                    else
                    {
                        IntPtr handle = LoadLibrary(file);
                        if (handle == IntPtr.Zero)
                        {
                            Console.WriteLine("### LoadLibrary failed! [{0}]", file);
                        }
                    }
                }
            }

            // A missing file leaves mDylibAPI unchanged, while a failed LoadLibrary sets it to
            // IntPtr.Zero. Either way, later requests fail through their callbacks instead of
            // throwing.
            if (File.Exists(dylibPath))
            {
                mDylibAPI = LoadLibrary(dylibPath);
            }
            else
            {
                Console.WriteLine("### ERROR: NO API lib file to load! [{0}]", dylib);
            }

            // Puts back the directory saved before the change. A relative dylib path is taken from
            // the original directory.
            Directory.SetCurrentDirectory(currentDirectory);
        }

        public void BPCallInit(int seendId, string appId, string appVersion, string json, CallbackAbcpResponse process, CallbackAbcpResponse finish)
        {
            // Without a loaded library the request ends here. finish is called synchronously with
            // the caller's seed id, code 3, subcode E69001 and an empty result, and process is
            // never called.
            if (mDylibAPI == IntPtr.Zero)
            {
                string msg = "[api] load failed! libFile=" + mDylibFile;
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            // The export is looked up on every call, so nothing is cached between requests, and a
            // library loaded later by InitAPIDylib is used at once.
            IntPtr func = GetProcAddress(mDylibAPI, "abcp_init");
            if (func == IntPtr.Zero)
            {
                string msg = "[api] abcp_init NOT exist! libFile=" + mDylibFile;
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            // Only SystemException is caught. The failure is logged and, like the early returns,
            // reported through finish, so every failure path here ends with a finish callback.
            try
            {
                type_abcp_init call = (type_abcp_init)Marshal.GetDelegateForFunctionPointer(func, typeof(type_abcp_init));
                // The managed process and finish delegates are marshalled to function pointers for
                // native code; AbcpInvoke keeps them in static fields so they remain alive.
                call(seendId, appId, appVersion, json, process, finish);
            }
            catch (SystemException ex)
            {
                string msg = "[api] abcp_init run exception!" + ex.ToString();
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);
                finish(seendId, 3, "E69001", msg, "");
            }
        }

        /// <summary>
        /// Follows the same flow as BPCallInit for the abcp_get_meta_info export, without the
        /// appVersion argument.
        /// </summary>
        public void BPGetMetaInfo(int seendId, string appId, string json, CallbackAbcpResponse process, CallbackAbcpResponse finish)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                string msg = "[api] load failed! libFile=" + mDylibFile;
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            IntPtr func = GetProcAddress(mDylibAPI, "abcp_get_meta_info");
            if (func == IntPtr.Zero)
            {
                string msg = "[api] abcp_get_meta_info NOT exist! libFile=" + mDylibFile;
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            try
            {
                type_abcp_get_meta_info call = (type_abcp_get_meta_info)Marshal.GetDelegateForFunctionPointer(func, typeof(type_abcp_get_meta_info));
                call(seendId, appId, json, process, finish);
            }
            catch (SystemException ex)
            {
                string msg = "[api] abcp_get_meta_info run exception!" + ex.ToString();
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);
                finish(seendId, 3, "E69001", msg, "");
            }
        }

        /// <summary>
        /// String-reply form of the request pattern. Every failure hands "{}" with the same seed id
        /// to the callback, instead of an error code.
        /// </summary>
        public void GetBizTid(int seendId, CallbackAbcpString callback)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                callback(seendId, "{}");
                return;
            }

            IntPtr func = GetProcAddress(mDylibAPI, "iotsdk_get_biztid");
            if (func == IntPtr.Zero)
            {
                callback(seendId, "{}");
                return;
            }

            try
            {
                type_abcp_get_biztid call = (type_abcp_get_biztid)Marshal.GetDelegateForFunctionPointer(func, typeof(type_abcp_get_biztid));
                call(seendId, 0, callback);
            }
            catch (SystemException ex)
            {
                string msg = "[api] iotsdk_get_biztid run exception!" + ex.ToString();
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);
                callback(seendId, "{}");
            }
        }

        /// <summary>
        /// Follows the same flow as BPCallInit for the abcp_start_service export, with serviceCode
        /// added.
        /// </summary>
        public void BPStartService(int seendId, string appId, string serviceCode, string json, CallbackAbcpResponse process, CallbackAbcpResponse finish)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                string msg = "[api] load failed! libFile=" + mDylibFile;
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            IntPtr func = GetProcAddress(mDylibAPI, "abcp_start_service");
            if (func == IntPtr.Zero)
            {
                string msg = "[api] abcp_start_service NOT exist! libFile=" + mDylibFile;
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            try
            {
                type_abcp_start_service call = (type_abcp_start_service)Marshal.GetDelegateForFunctionPointer(func, typeof(type_abcp_start_service));
                call(seendId, appId, serviceCode, json, process, finish);
            }
            catch (SystemException ex)
            {
                string msg = "[api] abcp_start_service run exception!" + ex.ToString();
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);
                finish(seendId, 3, "E69001", msg, "");
            }
        }

        /// <summary>
        /// Mirrors BPStartService for the abcp_stop_service export.
        /// </summary>
        public void BPStopService(int seendId, string appId, string serviceCode, string json, CallbackAbcpResponse process, CallbackAbcpResponse finish)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                string msg = "[api] load failed! libFile=" + mDylibFile;
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            IntPtr func = GetProcAddress(mDylibAPI, "abcp_stop_service");
            if (func == IntPtr.Zero)
            {
                string msg = "[api] abcp_stop_service NOT exist! libFile=" + mDylibFile;
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            try
            {
                type_abcp_stop_service call = (type_abcp_stop_service)Marshal.GetDelegateForFunctionPointer(func, typeof(type_abcp_stop_service));
                call(seendId, appId, serviceCode, json, process, finish);
            }
            catch (SystemException ex)
            {
                string msg = "[api] abcp_stop_service run exception!" + ex.ToString();
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);
                finish(seendId, 3, "E69001", msg, "");
            }
        }

        /// <summary>
        /// Test init follows the GetBizTid pattern: each failure returns "{}" through the string
        /// callback.
        /// </summary>
        public void ZimIdInitTest(int seendId, string zimmetainfo, string smileType, string smileFlag, CallbackAbcpString callback)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                callback(seendId, "{}");
                return;
            }

            IntPtr func = GetProcAddress(mDylibAPI, "abcp_zimid_init_for_test");
            if (func == IntPtr.Zero)
            {
                callback(seendId, "{}");
                return;
            }

            try
            {
                type_abcp_zimid_init_for_test call = (type_abcp_zimid_init_for_test)Marshal.GetDelegateForFunctionPointer(func, typeof(type_abcp_zimid_init_for_test));
                // The callback receives the raw reply, which QuickZimIdFetch parses for zimId and
                // zimInitClientData.
                call(seendId, zimmetainfo, smileType, smileFlag, callback);
            }
            catch (SystemException ex)
            {
                string msg = "[api] abcp_zimid_init_for_test run exception!" + ex.ToString();
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);
                callback(seendId, "{}");
            }
        }
    }
}
