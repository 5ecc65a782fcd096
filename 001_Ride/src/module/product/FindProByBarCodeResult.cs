/*
 * Response shape for the barcode lookup request, carrying the found product under result.
 */
using Ride.net.Result;

namespace Ride.module.product {
    public class FindProByBarCodeResult : BaseResult {
        public Result result { get; set; }
    }
}
