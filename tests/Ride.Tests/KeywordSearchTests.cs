using System.Linq;
using Ride.module.product;
using Ride.module.product.model;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Selling by typed code or keyword: the cashier window's FindProByCode(code, false) runs
    /// ProPool.SearchProByKeyword, i.e. SearchProByKeywordTask, and DimQueryPro adds a single hit
    /// typed as the full barcode, its last six digits, a 7-character code or a scale code, lists
    /// several hits to pick from, and shows "not found" for a failed result.
    /// </summary>
    public class KeywordSearchTests
    {
        private static Product Pepsi() => new Product
        {
            proid = "104", no = "A104", name = "百事可乐", cn_py = "BSKL", bar_code = "6901234000009", type = "普通",
            cate_id = "1", unit_name = "瓶", price = "3.00"
        };

        [Fact]
        public void KeywordListsEveryProductWhoseBarcodeNameOrPinyinHoldsItIgnoringCase()
        {
            var bread = new Product
            {
                proid = "301", no = "M301", name = "手工面包", cn_py = "SGMB", bar_code = "", type = "普通",
                cate_id = "3", unit_name = "个", price = "5.00"
            };
            SaleShop.Open(SaleShop.Cola(), SaleShop.Chips(), Pepsi(), bread);
            string[] Found(string keyword) =>
                new SearchProByKeywordTask(keyword).Exec().Data.ProList.Select(p => p.name).OrderBy(n => n.Length).ToArray();

            Assert.Equal(new[] { "可乐" }, Found("567892"));
            Assert.Equal(new[] { "可乐", "百事可乐" }, Found("可乐"));
            Assert.Equal(new[] { "可乐", "百事可乐" }, Found("kl"));
            Assert.Equal(new[] { "手工面包" }, Found("面包"));
        }

        [Fact]
        public void TypedScaleCodeGivesTheWeighedProduct()
        {
            SaleShop.Open();

            var result = new SearchProByKeywordTask("2000001007501").Exec();

            var pro = Assert.Single(result.Data.ProList);
            Assert.Equal("苹果", pro.name);
            Assert.Equal("0.5", pro.num);
            Assert.True(pro.is_loose);
        }

        [Fact]
        public void NoMatchOrOnlyDeprecatedMatchesFail()
        {
            var pepsi = Pepsi();
            pepsi.deprecated = true;
            SaleShop.Open(SaleShop.Cola(), pepsi);

            var none = new SearchProByKeywordTask("饼干").Exec();
            var deprecated = new SearchProByKeywordTask("百事").Exec();

            Assert.False(none.IsSucceed);
            Assert.False(deprecated.IsSucceed);
        }
    }
}
