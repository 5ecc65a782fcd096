using Ride.module.order.model;
using Ride.util;

namespace Ride.module.product.model
{
    /// <summary>
    /// One line of goods being returned. num is the quantity bought and price the unit price
    /// paid; refundNum is the quantity returned, the whole line until the cashier changes it.
    /// Name, Num, Price, RefundNum and TotalPrice are the line as the refund list shows it.
    /// </summary>
    public class RefundGoods
    {
        public int Id { get; set; }
        public string proid { get; set; }
        public string Name { get; set; }
        public string bar_code { get; set; }
        public string sku_no { get; set; }
        public string unit_name { get; set; }
        public string type { get; set; } = "普通";
        public float num { get; set; }
        public float price { get; set; }
        public float original_price { get; set; }
        public float refundNum { get; set; }
        public bool IsSelected { get; set; }

        public string Num => DecimalUtils.Trim2Str(num, 4);
        public string Price => DecimalUtils.Format(price);

        public string RefundNum
        {
            get => DecimalUtils.Trim2Str(refundNum, 4);
            set => refundNum = DecimalUtils.Trim(value, 4);
        }

        /// <summary>
        /// Amount to give back: the returned quantity at the unit price paid, to 2 decimals.
        /// </summary>
        public string TotalPrice => DecimalUtils.Format(DecimalUtils.Trim(price * refundNum, 2));

        public RefundGoods()
        {
        }

        public RefundGoods(OrderPro pro)
        {
            Id = pro.Id;
            proid = pro.ProId;
            Name = pro.Name;
            bar_code = pro.Barcode;
            sku_no = pro.StyleId;
            unit_name = pro.UnitName;
            type = pro.Type;
            refundNum = num = pro.Num;
            price = pro.GetSingleRealPrice();
            original_price = pro.Price;
        }

        public RefundGoods(Product pro)
        {
            Id = pro.id;
            proid = pro.proid;
            Name = pro.name;
            bar_code = pro.bar_code;
            sku_no = pro.sku_no;
            unit_name = pro.unit_name;
            type = pro.type;
            refundNum = num = DecimalUtils.Trim(pro.num, 5);
            original_price = price = DecimalUtils.Trim(pro.price, 2);
        }
    }
}
