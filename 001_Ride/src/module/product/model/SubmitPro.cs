namespace Ride.module.product.model
{
    /// <summary>
    /// AI 秤学习商品的请求数据
    /// </summary>
    public class SubmitPro
    {
        public string code { get; set; }
        public string name { get; set; }
    }
}
