using System.Runtime.InteropServices;
using System.Text;

namespace Ride.hardware.scale.lf
{
    /// <summary>
    /// Only read_standard is declared Cdecl. The others use the DllImport default calling
    /// convention.
    /// </summary>
    public class LFDll
    {
        /// <summary>
        /// Each StringBuilder must already have enough capacity for the library's reply. LFScale
        /// passes 256.
        /// </summary>
        private const string DllPath = "extend\\scale\\lf_pos_dll.dll";

        // DLL_API int STDCALL init_escale(int port,int baud);
        [DllImport(DllPath, EntryPoint = "init_escale")]
        public static extern int init_escale(int port, int baud);

        // DLL_API int STDCALL send_zero();
        [DllImport(DllPath, EntryPoint = "send_zero")]
        public static extern int send_zero();

        //DLL_API int STDCALL OpenCashDrawerEx(); 旧
        [DllImport(DllPath, EntryPoint = "OpenCashDrawerEx")]
        public static extern int OpenCashDrawerEx();

        //   DLL_API int STDCALL read_standard(char* buf);
        [DllImport(DllPath, EntryPoint = "read_standard", CallingConvention = CallingConvention.Cdecl)]
        public static extern int read_standard(StringBuilder buf);

        // DLL_API int STDCALL clear_tare(char* buf);
        [DllImport(DllPath, EntryPoint = "clear_tare")]
        public static extern int clear_tare(StringBuilder buf);

        // DLL_API int STDCALL send_tare(char* buf);
        [DllImport(DllPath, EntryPoint = "send_tare")]
        public static extern int send_tare(StringBuilder buf);

    }
}
