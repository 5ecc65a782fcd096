/*
 * Serial-port setting enums. Each member's value is its ordinal position from 0, not the physical
 * setting, so BaudRate.B9600 is 12, DataBits.Eight is 3 and StopBits.Two is 1.
 */
namespace Ride.hardware.scale.qh
{
    public enum BaudRate
    {
        B50 = 0,
        B75,
        B110,
        B134,
        B150,
        B300,
        B600,
        B1200,
        B1800,
        B2400,
        B4800,
        B7200,
        B9600,
        B19200,
        B38400,
        B57600,
        B115200,
        B23040,
        B460800,
        B921600,
    }

    public enum DataBits
    {
        Five = 0,
        Six,
        Seven,
        Eight
    };

    public enum FlushTypes
    {
        In = 0,
        Out,
        Both
    };

    public enum Parity
    {
        None = 0,
        Even,
        Odd,
        Mark,
        Space
    };

    public enum StopBits
    {
        One = 0,
        Two
    };
}
