using System.Runtime.InteropServices;

namespace Ride.hardware.scale.ariva;

/// <summary>
/// Bindings for the Ariva scale library; every call reports success as 1. The path is relative to
/// the working directory.
/// </summary>
public class ArivaDll
{
    private const string DLL_PATH = "extend/scale/ArivaDll.dll";

    //串口号，波特率，数据位，停止位，校验位
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
    public static extern int MtArivaComm_Init(int port, int baudRate, int dataBits, int stopBits, int parity);

    //关闭串口
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
    public static extern int MtArivaComm_Cleanup();

    //稳定标志(0为稳定)，重量，小数位
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
    public static extern int MtProtocol_GetWgtInfoData(ref int nStableFlag, ref int nWeightVal, ref int nDecimalPlace);

    //去皮
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
    public static extern int MtProtocol_DoScalePushbuttonTare();

    //置零
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.StdCall)]
    public static extern int MtProtocol_DoScaleZero();
}
