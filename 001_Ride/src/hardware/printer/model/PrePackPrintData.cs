/*
 * Holds the values for one prepacked label print: the product, the number of copies, the original
 * and actual price, the package date, the qgp text and the quantity. It is made of settable
 * properties and has no logic.
 */
using Ride.module.product.model;

namespace Ride.hardware.printer.model
{
    public class PrePackPrintData
    {
        public Product pro { get; set; }

        public int printNum { get; set; }

        public float originPrice { get; set; }

        public float realPrice { get; set; }

        public string packageDate { get; set; }

        public string qgp { get; set; }

        public float num { get; set; }
    }
}
