namespace Ride.module.product.model
{
    /// <summary>
    /// One AI scale candidate: the product code (barcode or proid) and how sure the scale is.
    /// </summary>
    public class ReturnPro
    {
        public string code { get; set; }
        public float confidence { get; set; }
    }
}
