/*
 * Carries the strings an AI scale activation request sends. Every property is a plain settable
 * string with no checks.
 */
namespace Ride.module.product.model
{
    /// <summary>
    /// AI 秤激活的请求数据
    /// </summary>
    public class ActiveData
    {
        public string merchant { get; set; }
        public string shopName { get; set; }
        public string posNo { get; set; }
        public string storeNo { get; set; }
        public string license { get; set; }
    }
}
