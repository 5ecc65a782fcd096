/*
 * Declares the native entry points of the scale SDK, all with ANSI marshaling and the stdcall
 * convention. Each call takes a char array, allocated by the caller, for an error message and
 * returns an int status. Response data is written into buffers the caller allocates, so the caller
 * decides how much room the native side gets.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ride.hardware.scale.bls
{
    /// <summary>
    /// 电子秤库调用导出函数
    /// </summary>
    public class BlsDll
    {

        /// <summary>
        /// The library is located by this relative path when the first call is made, so a missing
        /// file shows up as an exception from that call, not when this class is loaded.
        /// </summary>
        private const string DLL_PATH = @"extend\bls\sdm-ai-sdk.dll";


        /// <summary>
        /// 初始化串口
        /// </summary> 
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int term_init(Char[] errMsg);

        /// <summary>
        /// 获得电子秤的返回值
        /// </summary>
        /// <returns></returns>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int get_term_weight_ad_call_back_data(StringBuilder responseData, Char[] errMsg);

        /// <summary>
        /// 执行归零 去皮命令
        /// </summary> 
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int zero_set_command(Char[] responseData, Char[] errMsg);


        /// <summary>
        /// 执行去皮命令
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int shelling_command(Char[] responseData, Char[] errMsg);

        /// <summary>
        /// 关闭串口连接
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int close_term_init(Char[] errMsg);


        /// <summary>
        /// 获得结算信息
        /// </summary>
        /// <returns></returns>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int get_result(StringBuilder responseData, Char[] errMsg);


        /// <summary>
        /// 提交结算信息
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int result_feedback(StringBuilder responseData1, System.Text.StringBuilder responseData2, Char[] errMsg);
    }
}
