/*
 * Resolves a scanned code to one or more products as a background task, first from the in-memory
 * pool and then from the server. The multi-code group for the code is tried first, then the code
 * itself in the pool. Outside offline mode, a synchronous POST fetches the product, which is
 * stored in the pool and read back through GetProduct. Results are wrapped in FindProTaskResult,
 * which holds a list even when a single product matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.@global;
using Ride.module.product.model;
using Ride.module.runnable.task;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.util;

namespace Ride.module.product {
    public class FindProByCodeTask : BaseTask<FindProTaskResult> {
        private readonly string inputCode;
        public FindProByCodeTask(string inputCode) {
            this.inputCode = inputCode;
        }

        protected override FindProTaskResult Go() {
            if (IsEmpty(inputCode))
                Error("搜索条码不能为空", "1");

            var pool = ProPool.Get();
            var multiProductMap = pool.MapMultiCode;
            if (multiProductMap != null && multiProductMap.ContainsKey(inputCode)) {
                var list = multiProductMap[inputCode];
                if (list.Count != 0) {
                    // Barcodes in a multi-code group that no longer resolve, or whose product is
                    // deprecated, are dropped; if none are left, lookup falls through to the single code.
                    var multiProducts = list.Select(barCodee => pool.GetProduct(barCodee)).Where(product => product != null && !product.deprecated).ToList();
                    if (multiProducts.Count != 0) {
                        return new FindProTaskResult(multiProducts);
                    }
                }
            }
            // Contains also accepts loose-weigh codes whose base product is pooled, so GetProduct
            // may return a priced copy decoded from the scanned code.
            var contains = pool.Contains(inputCode);
            if (contains) {
                var proWithBarcode = pool.GetProduct(inputCode);
                if (proWithBarcode != null && !proWithBarcode.deprecated) {
                    return new FindProTaskResult(proWithBarcode);
                }
            }

            // In offline mode no request is sent, so a pool miss ends with the not-found error.
            if (Global.sOfflineMode) {
                Error("未找到商品，请检查条码是否正确：" + inputCode, "1");
            }
            ParamsMap paramsMap = new ParamsMap {
                {"bar_code", inputCode}
            };
            // Blocking request with a timeout argument of 10. A null response is treated as a
            // network failure, and a missing product is checked before the success flag, so a
            // failed call that returns no product shows the not-found message.
            var result = HttpRequester.PostSync<FindProByBarCodeResult>(ApiClient.GET_PRODUCT_BY_BARCODE, paramsMap, 10);
            if (result == null) {
                Error("获取商品数据失败，请检查网络后重试。\r\n条码：" + inputCode, "1");
            }

            else if(result.result?.pro == null) {
                Error("未找到商品，请检查条码是否正确：" + inputCode, "1");
            }

            else if(!result.IsSucceed()) {
                Error(result.getErrMsg(), "1");
            }

            var pro = result.result.pro;
            // The fetched product is indexed under its barcode, number and product id, then read
            // back by the input code so the loose-code and pending-discount handling in GetProduct
            // applies. Only the barcode and number indexes are searched there, so a code matching
            // neither reports the error below.
            pool.Put(pro);
            var fetchedPro = pool.GetProduct(inputCode);
            if (fetchedPro == null) {
                Error("找不到商品，请检查条码后重试。" + inputCode, "1");
            }

            return new FindProTaskResult(fetchedPro);
        }
    }

    /// <summary>
    /// Holds the matched products as a list, so single and multi-code lookups reach the caller in
    /// one shape.
    /// </summary>
    public class FindProTaskResult {
        public List<Product> ProList { get; set; } = new List<Product>();

        public FindProTaskResult(Product pro) {
            ProList.Add(pro);
        }

        public FindProTaskResult(IEnumerable<Product> listPro) {
            ProList.AddRange(listPro);
        }
    }
}
