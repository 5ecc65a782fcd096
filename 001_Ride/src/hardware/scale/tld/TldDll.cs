/*
 * P/Invoke bindings for a native scale library using stdcall and ANSI marshaling. Most functions
 * take a caller-allocated byte array that the native side fills or reads, and every function
 * returns an int status.
 */
using System.Runtime.InteropServices;

namespace Ride.hardware.scale.tld
{
    public class TldDll
    {
        /// <summary>
        /// 托利多无显示 TY210DN秤dll
        /// </summary>
        private const string DLL_PATH = "extend/scale/pos_ad_dll.dll";

        /// <summary>
        /// TldScale polls this with a 32-byte buffer. It treats 0xF0 as a valid reading and -1 or
        /// -2 as error codes.
        /// </summary>
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int read_standard_stdcall(byte[] str);

        /// <summary>
        /// Called once from TldScale.open with a 128-byte buffer, which is then logged as text.
        /// </summary>
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int read_baseinfo(byte[] str);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int read_standard(byte[] buf);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int send_zero();

        /// <summary>
        /// TldScale.tare passes a fresh 128-byte buffer and ignores the returned status.
        /// </summary>
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int send_tare(byte[] buf);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int send_pre_tare(byte[] buf);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int set_tare_bykey(byte[] buf);

        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int clear_tare(byte[] buf);
    }
}
