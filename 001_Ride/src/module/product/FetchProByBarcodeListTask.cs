/*
 * Looks up a list of barcodes in the shared product pool as a background task and returns a map
 * from each barcode to the copy made by Copy of its product. Barcodes with no pooled product are
 * skipped, and a null or empty list is reported through Error with code "1".
 */
using System.Collections.Generic;
using Ride.module.product.model;
using Ride.module.runnable.task;
using Ride.util;

namespace Ride.module.product {
    public class FetchProByBarcodeListTask : BaseTask<Map<string, Product>> {
        private readonly List<string> mListBarcode;

        public FetchProByBarcodeListTask(List<string> barcodeList) {
            mListBarcode = barcodeList;
        }

        protected override Map<string, Product> Go() {
            var list = mListBarcode;
            if (list == null || list.Count == 0) {
                Error("搜索条码不能为空", "1");
            }
            var mapResult = new Map<string, Product>();
            foreach (var barcode in list) {
                var pro = ProPool.Get().GetProduct(barcode);
                if (pro == null) {
                    continue;
                }

                // A barcode that appears twice in the input overwrites its earlier entry through
                // REPLACE, so the map holds one product per distinct barcode.
                mapResult.Put(barcode, pro.Copy(), KeyAlreadyExistAction.REPLACE);
            }
            return mapResult;
        }
    }
}
