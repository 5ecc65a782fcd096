/*
 * Declares the StdCall entry points of the native overlay library, loaded from a relative path
 * under extend/osd. Each function returns a 16-bit code, and DiJieOsd treats 1 as success for init
 * and set. The string parameters use the default P/Invoke string marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace Ride.hardware.osd
{
    public  class DjOsdDll
    {
        private const string DLL_PATH = "extend/osd/djosd.dll";
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 initWfSDK(string ip, int port);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 WFOSD_setOsdDisplayLineNum(int num);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 WFOSD_set(string ip, int port, string content, int len, int x, int y);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 WFOSD_clear(string ip, int port, string code);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 exitWfSDK(string ip, int port);
    }
}
