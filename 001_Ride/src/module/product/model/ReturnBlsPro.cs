/*
 * Plain data holder for one scored candidate, with nothing computed here.
 */
namespace Ride.module.product.model
{
    /// <summary>
    /// AI 秤识别的一个候选商品：编码和得分
    /// </summary>
    public class ReturnBlsPro
    {
        public string id { get; set; }
        public float score { get; set; }
    }
}
