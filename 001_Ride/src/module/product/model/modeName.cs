/*
 * Holds one delivery option as a single name string.
 */
namespace Ride.module.product.model
{
    /// <summary>
    /// 配送方式选项
    /// </summary>
    public class modeName
    {
        public string name { get; set; }
    }
}
