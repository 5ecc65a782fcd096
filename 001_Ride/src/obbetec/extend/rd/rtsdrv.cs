using System.Runtime.InteropServices;

namespace obbetec.extend.rd
{
    /// <summary>
    /// 容大条码秤驱动. Every call returns 0 on success. The path is relative to the working
    /// directory, beside the other scale-sync libraries under sync_scale\extend.
    /// </summary>
    public class rtsdrv
    {
        private const string DLL_PATH = "sync_scale\\extend\\rd\\rtsdrv.dll";

        //连接电子秤，前两个参数传空，0成功 -1失败 -3异常
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int rtscaleConnectEx(string szParam1, string szParam2, string szIPAddr);

        //断开电子秤
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int rtscaleDisConnectEx(string szIPAddr);

        //下发PLU，每次4个
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int rtscaleTransferPLUCluster(PLU[] pluArray);

        //下发热键，每页84个PLU编号，nTable为页号
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int rtscaleTransferHotkey(int[] hotkeys, int nTable);
    }
}
