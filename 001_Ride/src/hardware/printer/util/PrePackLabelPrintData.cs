/*
 * Reads a PrePackPrintData into locals: print count, product, real and original prices, quantity,
 * name, type, barcode, unit, package date and qgp. From these it derives whether the unit is a
 * weight unit and whether the item is a bulk-weighed ("散称") product with a 7-character barcode,
 * and it reads the shop name. getDefualt then returns null, so callers receive no label bytes.
 */
using System.Collections.Generic;
using Ride.hardware.printer.model;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.shop;
using Ride.util;

namespace Ride.hardware.printer.util
{
    public class PrePackLabelPrintData
    {
        public static byte[] getDefualt(PrePackPrintData data, Printer printer)
        {
            var list = new List<byte[]>();
            var num = data.printNum;
            var pro = data.pro;
            var realPrice = data.realPrice;
            var originPrice = data.originPrice;
            var quantity = data.num;
            var name = pro.name;
            var type = pro.type;
            var barCode = pro.bar_code;
            var unit = pro.unit_name;
            var date = data.packageDate;
            var qgp = data.qgp;

            var hasWeight = ProductUtils.isUnitOfWeight(unit);
            var isLabeledProduct = type.NotEmpty() && type.Equals("散称") && barCode.Length == 7;
            var stationery = ShopConfigUtils.Get().GetShop().name;
            return null;
        }
    }
}
