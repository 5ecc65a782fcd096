namespace Ride.module.product.model
{
    /// <summary>
    /// Product as printed on a price tag or a package label. num is the number of tags to print;
    /// on package labels it is the weight and printNum the number of labels.
    /// </summary>
    public class LabelPrintProduct
    {
        public string name { get; set; }
        public string bar_code { get; set; }
        public string serial_num { get; set; }
        public string specification { get; set; }
        public string unit_name { get; set; }
        public string price { get; set; }
        public string vip_price { get; set; }
        public string qgp { get; set; }
        public string origin { get; set; }
        public string level { get; set; }
        public string supplier_id { get; set; }
        public string supplier_name { get; set; }
        public string num { get; set; }
        public string packageDate { get; set; }
        public int printNum { get; set; }

        public LabelPrintProduct()
        {
        }

        public LabelPrintProduct(Product product)
        {
            name = product.name;
            bar_code = product.bar_code;
            serial_num = product.serial_num;
            specification = product.spe;
            unit_name = product.unit_name;
            price = product.price;
            vip_price = product.UIVipPrice;
            qgp = product.qgp;
            supplier_id = product.supplier_id;
            supplier_name = product.supplier_name;
            num = product.num;
        }
    }
}
