namespace Ride.hardware.scale
{
    /// <summary>
    /// Flag bits of the status byte (byte 0) that read_standard_stdcall of the AD scale libraries
    /// writes ahead of the weight text. 0x02 is the stable bit, as TldScale reads it from the same
    /// call.
    /// </summary>
    public enum RdWCode : byte
    {
        E_Wcode_Stable = 0x02,
        E_Wcode_OvWeight = 0x04
    }
}
