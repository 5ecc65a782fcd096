/*
 * Declares P/Invoke entry points into a native weighing protocol library. They cover
 * initialisation, a version query, building tare, zero and clear-tare commands into a caller
 * buffer, and parsing raw weight bytes into a result buffer.
 */
using System.Runtime.InteropServices;

namespace Ride.hardware.scale.qh
{
    public class QhDll
    {
        const string DllPath = "extend\\scale\\QiHuaWeightProtocalDll_32bit.dll";

        [DllImport(DllPath)]
        public static extern int initLib(int protocalType);

        [DllImport(DllPath)]
        public static extern void getLibVersion(ref byte str);

        /// <summary>
        /// A ref byte parameter takes the first element of a caller-owned array, so the native side
        /// works on that array, bounded by the length argument.
        /// </summary>
        [DllImport(DllPath)]
        public static extern int getKeyTare(ref byte b, int length);

        [DllImport(DllPath)]
        public static extern int getKeyZero(ref byte b, int length);

        [DllImport(DllPath)]
        public static extern int getKeyClearTare(ref byte b, int length);

        [DllImport(DllPath)]
        public static extern int paraseWeight(ref byte data, int length, ref byte result);
    }
}
