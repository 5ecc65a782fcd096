/*
 * Response payload holding the product returned by a barcode lookup.
 */
using Ride.module.product.model;

namespace Ride.module.product {
    public class Result {
        public Product pro { get; set; }
    }
}
