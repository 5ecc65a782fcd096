/*
 * Declares P/Invoke entry points of a native scale SDK. They cover connecting on a named port and
 * disconnecting, zero and net-weight commands, tare control, animal and stable modes, and weight
 * reads into byte arrays or StringBuilders. There are also raw send and read calls and a parameter
 * query. Functions return int codes: ZqScale treats 1 from EB_Connect as success and a negative
 * EB_GetWeight2 result as an error.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Ride.hardware.scale.zq
{
    /// <summary>
    /// Every import states StdCall explicitly, where the other scale bindings in this document
    /// mostly rely on the default.
    /// </summary>
    public class ZqDll
    {
        /// <summary>
        /// 中崎电子秤DLL
        /// </summary>
        private const string DLL_PATH = "extend/scale/ZQEBSDK.dll";

        //端口，波特率
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int EB_Connect(string strPort, int nBaudrate);
        //断开
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int EB_Disconnect();
        //置成重量清零状态，下次称重时会将当次称重结果设置成零
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int EB_SetNetWeight();
        //置零
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int EB_SetZero();
        //去皮
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int EB_ClearTare();
        //设置皮
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int EB_SetTare(double dTare);
        //设置动物模式
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int EB_SetAnimal(int bOn);
        //设置稳定模式
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int EB_SetStable(int bOn);

        //获取重量
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int EB_GetWeight(byte[] pstrWeight, byte[] pstrTare);

        //获取重量
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int EB_GetWeight2(StringBuilder pstrWeight, StringBuilder pstrTare);
        /// <summary>
        /// Raw byte transfer bounded by nLen; the reading form also takes a timeout argument.
        /// </summary>
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int SendData(byte[] psz, int nLen);
        [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadData(byte[] psz, int nLen, int nTimeout);
        /// <summary>
        /// EntryPoint maps this second ReadData overload to the native EB_GetParameter. Calls with
        /// two arguments resolve to it, and calls with three reach the native ReadData.
        /// </summary>
        [DllImport(DLL_PATH, EntryPoint = "EB_GetParameter", CallingConvention = CallingConvention.StdCall)]
        public static extern int ReadData(byte[] pstrParam, int type);
    }
}
