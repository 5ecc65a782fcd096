/*
 * Drives barcode lookups against a shop that every test opens with SaleShop.Open, then checks cart
 * lines, not-found hints, server traffic and the product pool. LocalServer answers the program's
 * server calls through a handler that maps request path and form to reply text, and it records
 * each request so a test can check what was sent. The pool, the LocalData keys and
 * Global.sOfflineMode are shared between tests, so each test begins by opening the shop, and the
 * offline flag is put back in a finally block.
 */
using System.Collections.Generic;
using Ride.@global;
using Ride.module.order.model;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Selling by barcode as the cashier window does it: FindProByCode(code, scanGun) asks
    /// ProPool.FindProByCode, AccurateQueryPro takes a single hit, and Add2ShoppingCart builds the
    /// cart line with new OrderPro(product). The pool is the one LoadProListTask fills at login
    /// (SaleShop.Open).
    /// </summary>
    public class BarcodeSaleTests
    {
        [Fact]
        public void ProductListLoadedAtLoginIsScannedIntoACartLine()
        {
            SaleShop.Open();
            TaskResult<FindProTaskResult> found = null;
            // The test needs the callback to have run before FindProByCode returns; otherwise
            // found is still null and the next line throws.
            ProPool.Get().FindProByCode("6901234567892", r => found = r);

            Assert.True(found.IsSucceed);
            var pro = Assert.Single(found.Data.ProList);
            // A newly built cart line is expected to start at quantity 1 with a unit price of 3.5
            // for the cola.
            var line = new OrderPro(pro);
            Assert.Equal("可乐", line.Name);
            Assert.Equal("6901234567892", line.Barcode);
            Assert.Equal("101", line.ProId);
            Assert.Equal(1f, line.Num);
            Assert.Equal(3.5f, line.GetSingleRealPrice());
        }

        [Fact]
        public void OfflineAnUnknownOrDeprecatedCodeGivesTheNotFoundHintAndAsksNoServer()
        {
            var cola = SaleShop.Cola();
            // The cola is marked deprecated before the pool is filled, so its real barcode
            // 6901234567892 must give the same hint as the unknown 6905550001115.
            cola.deprecated = true;
            SaleShop.Open(cola, SaleShop.Chips());
            using var server = new LocalServer((path, form) => "");

            // Offline mode is a static flag, so it is reset in finally; otherwise later tests
            // would also run offline.
            Global.sOfflineMode = true;
            try
            {
                foreach (var code in new[] { "6905550001115", "6901234567892" })
                    Assert.Equal("未找到商品，请检查条码是否正确：" + code, new FindProByCodeTask(code).Exec().ErrMsg);
                // Neither offline lookup may reach the server, so the handler's empty reply is
                // never used.
                Assert.Empty(server.Requests);
            }
            finally
            {
                Global.sOfflineMode = false;
            }
        }

        [Fact]
        public void OnlineAnUnknownCodeIsFetchedFromTheServerAndKeptInThePool()
        {
            SaleShop.Open();
            var found = true;
            // found switches the handler. While it is true, the barcode endpoint returns the water
            // product. Once it is set false, every path returns errcode 0 with an empty result,
            // and that must read as not found.
            using var server = new LocalServer((path, form) => !found ? "{\"errcode\":\"0\",\"result\":{}}"
                : path == "/api/Product/getProductInfoByBarCode"
                ? "{\"errcode\":\"0\",\"result\":{\"pro\":{\"proid\":\"103\",\"no\":\"A103\",\"name\":\"矿泉水\"," +
                  "\"bar_code\":\"6905550001115\",\"type\":\"普通\",\"cate_id\":\"1\",\"price\":\"2.00\"}}}"
                : "");
            var result = new FindProByCodeTask("6905550001115").Exec();

            Assert.True(result.IsSucceed, result.ErrMsg);
            Assert.Equal("矿泉水", Assert.Single(result.Data.ProList).name);
            // Exactly one request is expected, and it carries the scanned code in the bar_code
            // form field.
            Assert.Equal("6905550001115", Assert.Single(server.Requests).Value["bar_code"]);
            // The fetched product must now be retrievable from the pool by its barcode, without a
            // further request.
            Assert.Equal("矿泉水", ProPool.Get().GetProduct("6905550001115").name);

            found = false;
            // An empty result gives the same not-found hint as the offline case, even though the
            // call itself succeeded.
            Assert.Equal("未找到商品，请检查条码是否正确：6905550001116", new FindProByCodeTask("6905550001116").Exec().ErrMsg);
        }

        /// <summary>
        /// The version query (QueryAndReportVerIdTask, run by the cashier window's timer) fetches the
        /// products changed since the pool's version and only then stores the new version.
        /// </summary>
        [Fact]
        public void AFailedProductDiffFetchKeepsTheOldVersionSoTheNextQueryFetchesItAgain()
        {
            SaleShop.Open();
            // The stored product version starts at 7 and the promotion version at 5. The version
            // endpoint reports 8 and 5, so only the product version differs.
            LocalData.Put("PRO_VER_ID_TEMP", "7");
            LocalData.Put("PROMOTION_VER_ID", "5");
            var online = false;
            // Every path other than productUpdateVersion counts as the diff fetch. It fails with
            // code 1 while online is false and then returns the water product; note that it uses
            // code rather than errcode.
            using var server = new LocalServer((path, form) => path.EndsWith("/productUpdateVersion")
                ? "{\"errcode\":\"0\",\"latest_version_id\":\"8\",\"promotion_version_id\":\"5\",\"prolist\":[]}"
                : !online ? "{\"code\":\"1\",\"msg\":\"busy\"}"
                : "{\"code\":\"0\",\"data\":[{\"proid\":\"103\",\"no\":\"A103\",\"name\":\"矿泉水\"," +
                  "\"bar_code\":\"6905550001115\",\"type\":\"普通\",\"cate_id\":\"1\",\"price\":\"2.00\"}]}");

            new QueryAndReportVerIdTask().Exec();
            // After the failed diff the stored version is still 7, so the second run asks for the
            // same changes again.
            Assert.Equal("7", LocalData.Get("PRO_VER_ID_TEMP"));

            online = true;
            new QueryAndReportVerIdTask().Exec();
            // With the diff served, the version moves to 8 and the diff's product is in the pool.
            Assert.Equal("8", LocalData.Get("PRO_VER_ID_TEMP"));
            Assert.Equal("矿泉水", ProPool.Get().GetProduct("6905550001115").name);
        }

        [Fact]
        public void SharedCodeListsEveryProductItStandsFor()
        {
            SaleShop.Open();
            // The shared code 6900000000017 is mapped to the cola's and the chips' barcodes, and
            // the names are expected back in that same order.
            ProPool.Get().ReplaceMultiCode(new Dictionary<string, List<string>>
            {
                ["6900000000017"] = new List<string> { "6901234567892", "6909876543212" }
            });

            var result = new FindProByCodeTask("6900000000017").Exec();

            Assert.True(result.IsSucceed, result.ErrMsg);
            Assert.Equal(new[] { "可乐", "薯片" }, result.Data.ProList.ConvertAll(p => p.name));

            // A deprecated product is not offered, whether its group is scanned by the shared code
            // or by the barcode of a product in it.
            var chips = SaleShop.Chips();
            chips.deprecated = true;
            SaleShop.Open(SaleShop.Cola(), chips);
            // The second entry keys a group by the cola's own barcode. Scanning the cola therefore
            // also reaches the deprecated chips, which must be left out.
            ProPool.Get().ReplaceMultiCode(new Dictionary<string, List<string>>
            {
                ["6900000000017"] = new List<string> { "6901234567892", "6909876543212" },
                ["6901234567892"] = new List<string> { "6909876543212" }
            });
            Assert.Equal(new[] { "可乐" }, new FindProByCodeTask("6900000000017").Exec().Data.ProList.ConvertAll(p => p.name));
            TaskResult<FindProTaskResult> found = null;
            ProPool.Get().FindProByCode("6901234567892", r => found = r);
            Assert.Equal(new[] { "可乐" }, found.Data.ProList.ConvertAll(p => p.name));
        }

        [Fact]
        public void DiscountCodePrefixDiscountsOnlyTheProductScannedWithIt()
        {
            SaleShop.Open();
            var scanned = new List<Product>();
            // Callbacks append in call order, so scanned[0] is the copy found with the z8500
            // prefix and scanned[1] is the one from the plain scan.
            ProPool.Get().FindProByCode("z8500" + "6901234567892", r => scanned.Add(r.Data.ProList[0]));
            ProPool.Get().FindProByCode("6901234567892", r => scanned.Add(r.Data.ProList[0]));

            // Only the prefixed scan carries discount 0.85. The plain scan and the pooled product
            // looked up by proid 101 keep 1, so the discount sits on the scanned copy alone.
            Assert.Equal(0.85f, scanned[0].discount);
            Assert.Equal("散称编码折扣", scanned[0].discount_from);
            Assert.Equal(1f, scanned[1].discount);
            Assert.Equal(1f, ProPool.Get().GetProByProId("101").discount);
        }
    }
}
