/*
 * Data shapes for the SDK server's JSON messages. AiProcessParameter holds process settings.
 * DeviceGetInfoResult and its nested types mirror the device-info reply that SQNAI uses only as a
 * success probe. ProInfo and SQNPro mirror the matching reply.
 */
using System.Collections.Generic;

namespace Ride.hardware.scale.aiscale.sqnai;

/// <summary>
/// 进程参数
/// </summary>
public class AiProcessParameter
{
    public int Port { get; set; }
    public string VendorCode { get; set; }
    public string VendorKey { get; set; }

}

public class DeviceGetInfoResult
{
    public DeviceInfo deviceInfo { get; set; }
    public DeviceShop shop { get; set; }
}

public class DeviceInfo
{
    public string deviceSN { get; set; }
    public ActivateInfo activateInfo { get; set; }
}

public class ActivateInfo
{
    public string activateCode { get; set; }
    public string activateExpireTime { get; set; }
    public string activateCodeType { get; set; }
}

public class DeviceShop
{
    public string code { get; set; }
    public string name { get; set; }
    public string scaleAlias { get; set; }
    public string externalCode { get; set; }
}

public class ProInfo
{
    /// <summary>
    /// This id is returned as requestId and later sent back as the learning request's id.
    /// </summary>
    public string id { get; set; }
    public string transparentData { get; set; }
    /// <summary>
    /// SQNAI reads only code from each entry.
    /// </summary>
    public List<SQNPro> skuList { get; set; }
}

public class SQNPro
{
    public string code { get; set; }
    public string name { get; set; }
    public string spuCode { get; set; }
}
