/*
 * Declares P/Invoke entry points into a native scale library loaded from a relative path. The
 * entry points cover reading the stable or current weight, reading base information, zeroing,
 * tare, preset tare, tare by key and opening a cash drawer. Every entry uses stdcall with ANSI
 * marshalling. The byte arrays are passed to the native side as raw buffers, so callers must size
 * them. Each call returns an int status defined by the native library.
 */
using System.Runtime.InteropServices;

namespace Ride.hardware.scale.hs
{
    /// <summary>
    /// Holds only static externs and no state. The library is loaded on the first call to any of
    /// them, so a missing or unloadable DLL fails at that call rather than at startup.
    /// </summary>
    public class HsDll
    {
        private const string DLL_PATH = "extend/scale/pos_hs_dll.dll";

        //读取稳定重量
        [DllImport("extend/scale/pos_hs_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "read_standard_stdcall")]
        public static extern int read_standard_stdcall(byte[] str);

        //读取称名，按键列表，重量辅币兑换率，保留小数位数
        [DllImport("extend/scale/pos_hs_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "read_baseinfo")]
        public static extern int read_baseinfo(byte[] str);

        //读取重量
        [DllImport("extend/scale/pos_hs_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "read_standard")]
        public static extern int read_standard(byte[] buf);

        //置零
        [DllImport("extend/scale/pos_hs_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "send_zero")]

        public static extern int send_zero();
        //去皮
        [DllImport("extend/scale/pos_hs_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "send_tare")]

        public static extern int send_tare(byte[] buf);

        //预设皮
        [DllImport("extend/scale/pos_hs_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "send_pre_tare")]

        public static extern int send_pre_tare(byte[] buf);

        //按键
        [DllImport("extend/scale/pos_hs_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "set_tare_bykey")]

        public static extern int set_tare_bykey(byte[] buf);

        //开钱箱
        [DllImport("extend/scale/pos_hs_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "OpenCashDrawerEx")]
        public static extern int OpenCashDrawerEx();

        //回零
        [DllImport("extend/scale/pos_hs_dll.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "clear_tare")]
        public static extern int clear_tare(byte[] buf);
    }
}
