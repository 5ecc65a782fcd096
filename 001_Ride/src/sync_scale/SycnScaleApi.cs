/*
 * Runs a product sync to one scale. It first rejects any scale.type it cannot handle. It then
 * downloads the full scattered-product list from the backend page by page, prefixes short
 * barcodes, and hands the list to the importer class chosen by scale.type. Some types carry their
 * model or pricing mode inside the type string, so Imort writes scale.model or
 * scale.sync_original_price on the caller's object before dispatch. The return value is whatever
 * the importer returns, null for an unsupported type, or for the SgApi branch a result built from
 * its fail map when import throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ride.module.product.model;
using Ride.module.shop;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view;

namespace Ride.sync_scale
{
    public class SycnScaleApi
    {
        /// <summary>
        /// An unknown scale.type gets a warning toast and a log entry, and the method returns null.
        /// Exceptions from every importer except SgApi are not caught here and reach the caller.
        /// </summary>
        public static ImportResult Imort(SyncScale scale)
        {
            // The type is checked before GetSyncProduct runs, so an unsupported scale never
            // triggers the paged product download.
            switch (scale.type)
            {
                case "托利多bPlus":
                case "托利多RL00":
                case "托利多bCOM":
                    break;
                case "佰伦斯原价传称":
                case "佰伦斯实价传称":
                    break;
                case "顶尖":
                    break;
                case "大华":
                    break;
                case "壹佳一":
                    break;
                case "容大":
                    break;
                case "寺冈sm80-sm110":
                case "寺冈sm110n":
                    break;
                default:
                    Toast.Waring("不支持同步的电子秤类型" + scale.type);
                    LogHelper.Info("不支持同步的电子秤类型" + scale.type);
                    return null;
            }

            ImportResult result = null;
            // The product list is fetched once per call and passed unchanged to whichever importer
            // the second switch picks.
            List<SyncProduct> prolist = GetSyncProduct();
            switch (scale.type)
            {
                case "托利多bPlus":
                case "托利多RL00":
                case "托利多bCOM":
                    // ToledoApi writes scale.model into its device file as the scale type, so the
                    // suffix of the type string is copied there. The default arm cannot be reached
                    // because only the three matching cases get here.
                    scale.model = scale.type switch
                    {
                        "托利多bPlus" => "bPlus",
                        "托利多RL00" => "RL00",
                        "托利多bCOM" => "bCOM",
                        _ => scale.model,
                    };
                    Toast.Info("托利多传称开始");
                    LogHelper.Info("托利多传称开始");
                    result = new ToledoApi().importProduct(scale, prolist);
                    break;
                case "顶尖":
                    Toast.Info("顶尖传称开始");
                    LogHelper.Info("顶尖传称开始");
                    result = new AclasApi().importProduct(scale, prolist);
                    break;
                case "大华":
                    Toast.Info("大华传称开始");
                    LogHelper.Info("大华传称开始");
                    result = DhApi.importProduct(scale, prolist);
                    break;
                case "容大":
                    Toast.Info("容大传称开始");
                    LogHelper.Info("容大传称开始");
                    result = new RDApi().importProduct(scale, prolist);
                    break;
                case "壹佳一":
                    Toast.Info("壹佳一传称开始");
                    LogHelper.Info("壹佳一传称开始");
                    result = new YjyApi().importProduct(scale, prolist);
                    break;
                case "佰伦斯原价传称":
                case "佰伦斯实价传称":
                    // Original-price mode maps to 1 and actual-price mode to 0. scale.type is then
                    // overwritten on the caller's object before the scale is wrapped in a
                    // one-element list for BlsApi.
                    scale.sync_original_price = scale.type switch
                    {
                        "佰伦斯原价传称" => 1,
                        "佰伦斯实价传称" => 0,
                        _ => 0,
                    };
                    scale.type = "佰伦斯";
                    Toast.Info("佰伦斯传称开始");
                    LogHelper.Info("佰伦斯传称开始");
                    result = new BlsApi().importProduct(new List<SyncScale>() { scale }, prolist);
                    break;
                case "寺冈sm80-sm110":
                case "寺冈sm110n":
                    // The sm80-sm110 type maps to model sm110, and sm110n maps to sm110n.
                    scale.model = scale.type switch
                    {
                        "寺冈sm80-sm110" => "sm110",
                        "寺冈sm110n" => "sm110n",
                        _ => scale.model,
                    };
                    Toast.Info("寺冈传称开始");
                    LogHelper.Info("寺冈传称开始");
                    // The fail map is read before import so that, if import throws, every scale
                    // still without a message gets the exception text. In that case the result
                    // carries that map.
                    SgApi sgApi = new SgApi(new List<SyncScale>() { scale }, prolist);
                    Map<string, string> failScaleMap = sgApi.fail_scale_map;
                    try
                    {
                        result = sgApi.import();
                    }
                    catch (Exception e)
                    {
                        String message = e.Message;
                        foreach (var key in failScaleMap.Keys.ToList().Where(key => string.IsNullOrEmpty(failScaleMap.Get(key))))
                        {
                            failScaleMap.Put(key, message, KeyAlreadyExistAction.REPLACE);
                        }
                        result = new ImportResult { fail_scale_map = failScaleMap };
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Requests Product/getScatterProlist 500 rows per page and appends each page's data array
        /// to one list. Barcodes are prefixed only after every page is loaded.
        /// </summary>
        private static List<SyncProduct> GetSyncProduct()
        {
            List<SyncProduct> prolist = new List<SyncProduct>();
            //  预处理，商品条码小于7位数，则加前缀
            int pageNum = 1;
            while (true)
            {
                var prolistParam = new List<KeyValuePair<string, string>>()
                {
                    new("_page", pageNum.ToString()),
                    new("_page_size", "500")
                };
                var result = (JObject)LorsaliaApi.request("Product/getScatterProlist", prolistParam);
                var products = JsonConvert.DeserializeObject<SyncProduct[]>(result["data"].ToString());
                prolist.AddRange(products);
                // Paging stops when current_page equals last_page as strings. If both fields are
                // absent, each side is null and the test holds, so only the first page is read.
                if (result["current_page"]?.ToString() == result["last_page"]?.ToString())
                {
                    break;
                }

                pageNum++;
            }

            // 如果小于7位数，则加前缀
            String customer_prefix = ShopConfigUtils.Get().GetShopConfigList().scatter_barcode_rule_customize_prefix;
            // Only non-empty barcodes shorter than 7 characters get the shop's custom prefix; for
            // example, prefix 20 and barcode 12345 give 2012345. ToledoApi later rejects any
            // barcode whose length is not exactly 7.
            foreach (var product in prolist.Where(product => product.bar_code.NotEmpty() && product.bar_code.Length < 7))
            {
                product.bar_code = customer_prefix + product.bar_code;
            }

            return prolist;
        }
    }
}
