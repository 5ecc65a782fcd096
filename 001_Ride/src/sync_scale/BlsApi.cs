using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Ride.module.product.model;
using Ride.util;

namespace Ride.sync_scale
{
    /// <summary>
    /// 佰伦斯条码秤同步. The scales' addresses go into BLSConfig.ini [SETTING] IP, the add commands
    /// into BLSPLUFile\PLUData.txt, one "add,plu,bar_code,name,price,unit,qgp" line per item; the
    /// vendor's sync service picks the file up and writes [RESULT] STATE: "OK" when sent, any other
    /// text is the failure. The ini keys and the line format are assumed, unchecked.
    /// </summary>
    public class BlsApi
    {
        public ImportResult importProduct(List<SyncScale> scales, List<SyncProduct> prolist)
        {
            var result = new ImportResult { succCount = 0, failCount = 0, failInfo = "" };
            if (prolist.Count == 0) throw new Exception("商品列表不能为空");

            // One file serves every scale, so the price choice of the first scale applies to all.
            var originalPrice = scales.Count > 0 && scales[0].sync_original_price == 1;
            var sb = new StringBuilder();
            foreach (var product in prolist)
            {
                var price = originalPrice ? product.price : ComUtils.getRealSalesPrice(product);
                var kgPrice = DecimalUtils.Format(ComUtils.getDoublePriceOfKg(price, product.unit_name));
                var name = (product.name ?? "").Replace(",", " ");
                sb.Append("add,").Append(product.plu).Append(',')
                    .Append(product.bar_code).Append(',')
                    .Append(name).Append(',')
                    .Append(kgPrice).Append(',')
                    .Append(ComUtils.getUnit(product.unit_name)).Append(',')
                    .Append(ComUtils.GetQgp(product.qgp)).Append("\r\n");
            }

            BLSScaleInfoUtile.Set("IP", string.Join(",", scales.Select(s => s.ip)));
            BLSScaleInfoUtile.Set("STATE", "", "RESULT");
            if (!BLSScaleInfoUtile.SetInfoToScale(sb.ToString()))
                throw new Exception("佰伦斯PLU文件写入失败，请检查sync_scale\\extend\\bls\\BLSPLUFile目录");

            // Waits up to 60 s (120 × 0.5 s) for the service to report.
            var state = "";
            for (var i = 0; i < 120 && state == ""; i++)
            {
                Thread.Sleep(500);
                state = BLSScaleInfoUtile.Get("STATE");
            }

            LogHelper.Info("佰伦斯传称结果：" + state);
            if (state != "OK")
            {
                result.failCount = prolist.Count;
                result.failInfo = state == "" ? "佰伦斯传称超时，请确认佰伦斯传称服务已运行" : state;
                return result;
            }

            result.succCount = prolist.Count;
            foreach (var scale in scales) scale.succCount = prolist.Count;
            return result;
        }
    }
}
