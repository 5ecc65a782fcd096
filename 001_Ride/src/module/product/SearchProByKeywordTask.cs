using System.Linq;
using Ride.module.product.model;
using Ride.module.runnable.task;

namespace Ride.module.product {
    /// <summary>
    /// Search typed by hand: an exact code (scale codes included) wins; otherwise every pooled
    /// product whose barcode, code, name or pinyin initials contain the keyword, ignoring case.
    /// </summary>
    public class SearchProByKeywordTask : BaseTask<FindProTaskResult> {
        private readonly string keyword;
        public SearchProByKeywordTask(string keyword) {
            this.keyword = keyword;
        }

        protected override FindProTaskResult Go() {
            if (IsEmpty(keyword))
                Error("搜索内容不能为空", "1");

            var pool = ProPool.Get();
            if (pool.Contains(keyword)) {
                var pro = pool.GetProduct(keyword);
                if (pro != null && !pro.deprecated) {
                    return new FindProTaskResult(pro);
                }
            }

            var key = keyword.ToUpper();
            var found = pool.MapPro.Values.Concat(pool.MapNoPro.Values).Distinct()
                .Where(p => !p.deprecated && (Has(p.bar_code, key) || Has(p.no, key) || Has(p.name, key) || Has(p.cn_py, key)))
                .Select(p => p.Copy()).ToList();
            if (found.Count == 0)
                Error("未找到商品：" + keyword, "1");
            return new FindProTaskResult(found);
        }

        private static bool Has(string value, string key) {
            return value != null && value.ToUpper().Contains(key);
        }
    }
}
