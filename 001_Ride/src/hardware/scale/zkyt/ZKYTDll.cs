/*
 * P/Invoke bindings for a native scale library, mostly declared in pairs: a plain name and a
 * _stdcall-suffixed name. All use the default calling convention and ANSI marshaling. ZkytScale
 * uses the _stdcall forms to open, close, read, zero, tare and open the cash drawer.
 */
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.util;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;

namespace Ride.hardware.scale.zkyt
{
    public class ZKYTDll
    {
        /// <summary>
        /// 中科英泰衡器dll
        /// </summary>
        private const string DLL_PATH = "extend/zkyt/WintecScale.dll";

        /// <summary>
        /// The plain open takes port and baud as strings, while the stdcall form takes ints. A bool
        /// result is marshaled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport(DLL_PATH)]
        public static extern bool OpenADCom(string port, string baud);

        [DllImport(DLL_PATH)]
        public static extern bool OpenADCom_stdcall(int port, int baud);

        [DllImport(DLL_PATH)]
        public static extern void CloseADCom();

        [DllImport(DLL_PATH)]
        public static extern void CloseADCom_stdcall();

        [DllImport(DLL_PATH)]
        public static extern int send_zero();

        [DllImport(DLL_PATH)]
        public static extern int send_zero_stdcall();

        /// <summary>
        /// A StringBuilder argument is marshaled as a writable character buffer sized by its
        /// capacity.
        /// </summary>
        [DllImport(DLL_PATH)]
        public static extern int read_standard(StringBuilder buf);

        [DllImport(DLL_PATH)]
        public static extern int read_standard_stdcall(StringBuilder buf);

        [DllImport(DLL_PATH)]
        public static extern int send_tare_stdcall(StringBuilder buf);

        [DllImport(DLL_PATH)]
        public static extern int clear_tare_stdcall(StringBuilder buf);

        [DllImport(DLL_PATH)]
        public static extern int OpenCashDrawerEx();

        [DllImport(DLL_PATH)]
        public static extern int OpenCashDrawerEx_stdcall();
    }
}
