namespace Ride.module.product.model
{
    /// <summary>
    /// Links a multi-product barcode to the barcode of one product it stands for.
    /// </summary>
    public class MultiBarcodeProRelation
    {
        public string multi_bar_code { get; set; }
        public string bar_code { get; set; }
    }
}
