namespace Ride.hardware.led
{
    /// <summary>
    /// The values are fixed numbers and are likely sent to the display hardware, so keep them as
    /// they are.
    /// </summary>
    public enum ShowType
    {
        Clear = 0, // 清空文字
        Price = 1, // 显示价格
        Total = 2, // 显示合计
        Recive = 3, // 显示实收
        Change = 4, // 显示找零
    }
}
