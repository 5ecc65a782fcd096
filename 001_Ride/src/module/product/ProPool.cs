/*
 * Keeps the process-wide in-memory product catalog: products indexed by barcode, product number,
 * product id, category and loose-weigh category, plus multi-barcode groups and a category name
 * map. Bulk Replace loads the indexes, Put adds or updates one product in each index, and
 * Deprecate withdraws one. Lookups go through Contains and GetProduct, which also decode
 * weigh-scale barcodes into a priced copy of the base product. FindProByCode answers through its
 * callback from the pool when it can, and otherwise queues a FindProByCodeTask. A discount taken
 * from a "z" code is held in a field and applied to the next product GetProduct returns.
 */
using Ride.module.order;
using Ride.module.product.model;
using Ride.module.promotion.promotionplan;
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.net;
using Ride.net.Result;
using Ride.util;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Ride.module.product {
    public class ProPool {


        /// <summary>
        /// Created lazily by Get without locking. SetEmpty drops it, so the next Get starts with
        /// empty maps.
        /// </summary>
        private static ProPool sInstance;
        /// <summary>
        /// Loose-weigh products keyed by barcode, exposed as LooseProMap. It is filled by the bulk
        /// Replace and by Put for products of type 散称.
        /// </summary>
        private Map<string, Product> CasualProMap { get; set; }
        private Map<string, string> mCateMap;
        private Map<string, Product> mMapPro { get; set; }
        private Map<string, Product> mMapProIdPro { get; set; }
        /// <summary>
        /// Category id to its product list. Put keeps at most one entry per proid in each list and
        /// creates the list when it is missing or empty.
        /// </summary>
        private Map<string, List<Product>> mMapCatePro { get; set; }
        /// <summary>
        /// Category id to its 散称-style product list, maintained by LoosePut the same way and
        /// trimmed by Deprecate for 散称 products.
        /// </summary>
        private Map<string, List<Product>> mMapLooseCatePro { get; set; }
        /// <summary>
        /// Product number to product. GetProduct and Contains fall back to it when the barcode
        /// index misses.
        /// </summary>
        private Map<string, Product> mMapNoPro { get; set; }
        /// <summary>
        /// Barcode to the barcodes of its multi-code group, used by FindProByCode and
        /// FindProByCodeTask to return several products for one scan.
        /// </summary>
        private Map<string, List<string>> mMapMultiCode { get; set; }

        private bool mLoaded;
        /// <summary>
        /// Four-character discount taken from a "z" code by FindProByCode. The next GetProduct call
        /// that applies it resets it to empty, and a pool miss in FindProByCode also resets it.
        /// </summary>
        private string NowProDiscount = "";

        public Map<string, Product> LooseProMap => CasualProMap;
        public Map<string, Product> MapPro => mMapPro;
        public Map<string, Product> MapProIdPro => mMapProIdPro;
        public Map<string, List<Product>> MapCatePro => mMapCatePro;
        public Map<string, List<Product>> MapLooseCatePro => mMapLooseCatePro;
        public Map<string, Product> MapNoPro => mMapNoPro;
        public Map<string, List<string>> MapMultiCode => mMapMultiCode;
        public Map<string, string> MapCate => mCateMap;

        private ProPool() {
            CasualProMap = new Map<string, Product>();
            mMapPro = new Map<string, Product>();
            mMapProIdPro = new Map<string, Product>();
            mMapCatePro = new Map<string, List<Product>>();
            mMapLooseCatePro = new Map<string, List<Product>>();
            mMapNoPro = new Map<string, Product>();
            mMapMultiCode = new Map<string, List<string>>();
            mCateMap = new Map<string, string>();
            mLoaded = false;
        }

        public static ProPool Get() {
            if (sInstance == null) {
                sInstance = new ProPool();
            }
            return sInstance;
        }

        /// <summary>
        /// Swaps in the multi-barcode groups under a lock on the pool instance. A null map leaves
        /// the current groups untouched.
        /// </summary>
        public void ReplaceMultiCode(Dictionary<string, List<string>> multi_barcode_pro_relation_map)
        {
            lock (this)
            {
                if (multi_barcode_pro_relation_map != null)
                {
                    mMapMultiCode.Replace(multi_barcode_pro_relation_map);
                }
            }
        }

        /// <summary>
        /// Reloads every index from a full catalog download and marks the pool as loaded. Only the
        /// multi-code swap is done under the lock.
        /// </summary>
        public void Replace(Dictionary<string, Product> pro_map, 
            Dictionary<string, List<Product>> cate_map, 
            Dictionary<string, Product> no_pro_map, 
            Dictionary<string, List<string>> multi_barcode_pro_relation_map, 
            Dictionary<string, Product> looseProMap,
            Dictionary<string, List<Product>> loosecate_map,
            Dictionary<string, Product> proId_map)
        {
            mMapPro.Replace(pro_map);
            mMapProIdPro.Replace(proId_map);
            mMapCatePro.Replace(cate_map);
            mMapLooseCatePro.Replace(loosecate_map);
            mMapNoPro.Replace(no_pro_map);
            ReplaceMultiCode(multi_barcode_pro_relation_map);
            //更新该包含商品的商品类表
            CasualProMap.Replace(looseProMap);
            mLoaded = true;
        }

        /// <summary>
        /// Merges category names into the existing map instead of clearing it, so ids absent from
        /// cateMap keep their earlier names.
        /// </summary>
        public void Replace(Map<string, string> cateMap) {
            mCateMap.PutAll(cateMap, KeyAlreadyExistAction.REPLACE);
        }

        /// <summary>
        /// 根据proid 或者 barcode 搜索商品
        /// </summary>
        public Product GetProByBarcode(string proId) {
            // Tries the key as a barcode first and, on a miss, as a product id, so either kind of
            // code finds the product.
            var pro = MapPro?.Get(proId);
            if (pro == null) {
                pro = MapProIdPro?.Get(proId);
            }

            return pro;
        }

        public Product GetProByProId(string proId) {
            if (StringExtensions.IsEmpty(proId)) return null;

            return MapProIdPro?.Get(proId);
        }

        /// <summary>
        /// Answers synchronously through the listener when the code resolves to a live pooled
        /// product; otherwise it queues FindProByCodeTask, whose result reaches the same listener.
        /// Every non-empty search is logged through OpDetailUtils first.
        /// </summary>
        public void FindProByCode(string inputCode, Action<TaskResult<FindProTaskResult>> listener) {
            if (!StringExtensions.IsEmpty(inputCode)) {
                OpDetailUtils.Get().SearchProByBarCode(inputCode);
            }

            //处理金额码折扣信息
            if(StringExtensions.NotEmpty(inputCode) && (inputCode.StartsWith("z") || inputCode.StartsWith("Z")) && inputCode.Length > 5) {
                NowProDiscount = inputCode.Substring(1, 4);
                inputCode = inputCode.Substring(5);
            }

            if (Contains(inputCode)) {
                var product = GetProduct(inputCode);
                // For a multi-code barcode, the directly matched product is put first, followed by
                // the other products in its group; deprecated ones are left out, as for a single
                // product.
                if (MapMultiCode != null && MapMultiCode.ContainsKey(inputCode)) {
                    var list = MapMultiCode[inputCode];
                    if (list.Count != 0) {
                        var multiProducts = list.Select(GetProduct).Where(pro => pro != null && !pro.deprecated).ToList();
                        if (product is { deprecated: false }) multiProducts.Insert(0, product);
                        if (multiProducts.Count != 0) {
                            var taskResult = new TaskResult<FindProTaskResult>() {
                                Data = new FindProTaskResult(multiProducts)
                            };
                            listener.Invoke(taskResult);
                            return;
                        }
                    }
                }
                if (product != null && !product.deprecated) {
                    var taskResult = new TaskResult<FindProTaskResult>() {
                        Data = new FindProTaskResult(product)
                    };
                    listener.Invoke(taskResult);
                    return;
                }
            }
            else {
                // A pool miss drops any pending discount, so the server lookup's GetProduct call
                // does not apply it.
                NowProDiscount = "";
            }
            // Reached on a pool miss, or when the matched product and all of its group are
            // deprecated; the task then retries the pool and falls back to the server.
            TaskManager.Get().Enqueue(new FindProByCodeTask(inputCode), listener);
        }

        /// <summary>
        /// 商品池中是否存在商品
        /// </summary>
        public Product GetProduct(string inputCode) {
            if (StringExtensions.IsEmpty(inputCode)) return null;

            // Exact match by barcode, then by product number. Only when both miss is the code
            // decoded as a loose-weigh barcode.
            var product = mMapPro.Get(inputCode) ?? mMapNoPro.Get(inputCode);
            if (product == null) {
                if (IsLooseCode(inputCode)) {
                    int codeLen = inputCode.Length;

                    // The base product is found by the first seven characters, or failing that by
                    // the five characters after the first two. For "2012345006782" these are
                    // "2012345" and "12345". The five characters after the seventh give all_price
                    // in cents, so "00678" becomes 6.78.
                    var code7 = inputCode.Substring(0, 7);
                    var code5 = inputCode.Substring(2, 5);
                    if (mMapPro.ContainsKey(code7) || mMapPro.ContainsKey(code5)) {
                        product = mMapPro.Get(code7)?.Copy() ?? mMapPro.Get(code5).Copy();
                        float all_price = DecimalUtils.Trim(DecimalUtils.Parse(inputCode.Substring(7, 5)) / 100, 2);

                        float p_price = DecimalUtils.Trim(product.price, 2);

                        //判断该商品是否参加了散件特价活动
                        float special = PromotionUtils.get().onSale(product);
                        // A result within 0.01 of -1 means no loose special price applies. Any
                        // other value replaces the unit price used below.
                        if(Math.Abs(special - -1.0f) > 0.01)
                            p_price = special;

                        // A zero unit price can't divide the encoded amount, so the quantity is
                        // fixed at 1. The price becomes the zero-price promotion price when one
                        // applies, or else the encoded amount.
                        if (p_price == 0.0f) {
                            //散称价格为0的商品，给1kg来算
                            product.num = "1";

                            //散称价格为0的商品的，判断是否象素活动享受零售到0元
                            float price = PromotionUtils.get().ZeroPriceCasualGood(product);
                            if (Math.Abs(price - -1.0f) > 0.01)
                            {
                                product.price = price + "";
                            }
                            else {
                                product.price = all_price + "";
                            }

                        } else {
                            // Decimal places kept for the 13-digit quantity: 5, or 6 when the unit
                            // price is over 100.
                            int zero = 5;
                            if (p_price > 100) zero = 6;
                            switch (codeLen) {
                                case 13:
                                    // In amount mode, quantity = amount / unit price, for example
                                    // 6.78 / 13.56 = 0.5, and the amount becomes the line total.
                                    // Otherwise the quantity is the decoded amount / 10, for
                                    // example 0.678, and the price is left unchanged.
                                    if(GlobalSetting.Get().CommonSetting.IsLooseCode13.Equals("13位金额码")) {
                                        product.num = DecimalUtils.Trim(all_price / p_price, zero) + "";
                                        product.total_price = all_price;
                                    }
                                    else
                                    {
                                        product.num = (all_price / 10) + "";
                                    }
                                    
                                    break;
                                case 18:
                                    //先计算出数量
                                    float num = 0;
                                    // An 18-digit code carries a second five-digit field starting
                                    // at the thirteenth character. In amount-plus-weight mode,
                                    // quantity = that field / 1000 and the first field stays the
                                    // total. Otherwise quantity = first field / 1000 (for example
                                    // "00678" gives 0.678) and the total becomes second field /
                                    // 100.
                                    float weigth = DecimalUtils.Parse(inputCode.Substring(12, 5));
                                    if(GlobalSetting.Get().CommonSetting.IsLooseCode18.Equals("18位重量码(金额 + 重量)"))
                                    {
                                        num = DecimalUtils.Trim(weigth / 1000, 3);

                                        product.total_price = all_price;
                                    }
                                    else
                                    {
                                        num = DecimalUtils.Trim(all_price / 10, 3);

                                        product.total_price = all_price = weigth / 100;
                                    }

                                    // Converts the quantity from the scale's unit (kg by default,
                                    // 500g, or grams for any other setting) into the product's own
                                    // unit. For example, 0.678 kg for a product sold per 斤 becomes
                                    // 1.356. Unit names not listed leave the quantity unchanged.
                                    switch (GlobalSetting.Get().CommonSetting.LooseCode18NumUnit ?? "kg")
                                    {
                                        case "kg":
                                            switch (product.unit_name)
                                            {
                                                case "斤":
                                                case "500g":
                                                case "500克":
                                                    num *= 2;
                                                    break;
                                                case "两":
                                                    num *= 20;
                                                    break;
                                                case "克":
                                                case "g":
                                                    num *= 1000;
                                                    break;
                                            }
                                            break;
                                        case "500g":
                                            switch (product.unit_name)
                                            {
                                                case "公斤":
                                                case "kg":
                                                case "Kg":
                                                case "kG":
                                                case "KG":
                                                    num /= 2;
                                                    break;
                                                case "两":
                                                    num *= 10;
                                                    break;
                                                case "克":
                                                case "g":
                                                    num *= 500;
                                                    break;
                                            }
                                            break;
                                        default:
                                            switch (product.unit_name)
                                            {
                                                case "公斤":
                                                case "kg":
                                                case "Kg":
                                                case "kG":
                                                case "KG":
                                                    num /= 1000;
                                                    break;
                                                case "斤":
                                                case "500g":
                                                case "500克":
                                                    num /= 500;
                                                    break;
                                                case "两":
                                                    num /= 50;
                                                    break;
                                            }
                                            break;
                                    }

                                    product.num = DecimalUtils.Trim2Str(num, 3);
                                    // When unit price × quantity, to two places, differs from the
                                    // encoded total, the unit price is rewritten as total /
                                    // quantity and intercept_promotion is set, so the line still
                                    // adds up to the scanned amount.
                                    if(!DecimalUtils.Trim(p_price * num, 2).Eq(all_price)) {
                                        product.price = DecimalUtils.Trim(all_price/ num, 2).Format() ;
                                        product.intercept_promotion = true;
                                    }

                                    break;
                            }
                        }
                        // The decoded copy keeps the full scanned code and is flagged as loose.
                        product.loose_bar_code = inputCode;
                        product.is_loose = true;
                    }
                }
            }

            // Callers receive the result of Copy, not the object held in the maps.
            product = product?.Copy();
            //处理折扣
            if (StringExtensions.NotEmpty(NowProDiscount)) {
                product.discount = DecimalUtils.Trim(NowProDiscount, 4) / 10000f;
                product.discount_from = "散称编码折扣";
                NowProDiscount = "";
            }
            return product;
        }

        public bool Contains(string barCode) {
            // Follows GetProduct's lookup order without building a product: barcode, then product
            // number, then the seven- or five-character base of a loose code.
            if (string.IsNullOrEmpty(barCode))
                return false;

            if (mMapPro.ContainsKey(barCode))
                return true;
            if (mMapNoPro.ContainsKey(barCode))
                return true;


            if (!IsLooseCode(barCode))
                return false;
            var code7 = barCode.Substring(0, 7);
            return mMapPro.ContainsKey(code7) || mMapPro.ContainsKey(barCode.Substring(2, 5));
        }

        //存实际商品版
        public bool ContainsBarcode(string barCode)
        {
            // Checks the barcode index only, without the number or loose-code fallbacks that
            // Contains uses.
            if (string.IsNullOrEmpty(barCode))
                return false;

            return mMapPro.ContainsKey(barCode);
        }
        public bool IsLooseCode(string barCode) {
            // A loose code has 13 or 18 characters and starts with "2", "300" or "10". A
            // 13-character code must also pass the EAN-13 check-digit test; 18-character codes are
            // not checked.
            if (StringExtensions.IsEmpty(barCode))
                return false;
            var length = barCode.Length;
            var is13 = length == 13;
            var is18 = length == 18;
            var is1X = is13 || is18;
            if (!is1X) return false;
            if (!barCode.StartsWith("2") && !barCode.StartsWith("300") && !barCode.StartsWith("10"))
                return false;
            return !is13 || EncryptUtils.CheckEAN13Code(barCode);
        }

        public static void SetEmpty() {
            // Clears the current instance's maps and marks it unloaded, then drops it so the next
            // Get builds a new empty pool.
            if (sInstance != null) {
                sInstance.mMapPro.Clear();
                sInstance.mMapCatePro.Clear();
                sInstance.mMapNoPro.Clear();
                sInstance.mMapMultiCode.Clear();
                sInstance.CasualProMap.Clear();
                sInstance.mCateMap.Clear();
                sInstance.mLoaded = false;
            }
            sInstance = null;
        }

        /// <summary>
        /// 通过商品类型ID 获取商品集合
        /// </summary>
        /// <returns></returns>
        public List<Product> GetProListByCateId(string cateId) {
            // Category "-9998" is the preset list kept in local settings. Only presets answered
            // synchronously from the cache are added before the list is returned; those that need
            // the server arrive after it has already been returned, and one the server can't find
            // is left out.
            if (!StringExtensions.NotEmpty(cateId) || !cateId.Equals("-9998"))
                return MapCatePro?.Get(cateId);
            else {
                string preset = LocalData.Get("SET_PRESET_PRODUCT");
                List<PresetProduct> list_preset = JsonUtils.FromJson<List<PresetProduct>>(preset, false) ?? new List<PresetProduct>();
                List<Product> listProduct = new List<Product>();
                foreach (PresetProduct presetProduct in list_preset)
                {
                    // Takes only the first product of each result. For a multi-code preset, that
                    // is the directly matched product when it is live.
                    FindProByCode(presetProduct.bar_code, delegate (TaskResult<FindProTaskResult> result)
                    {
                        if (result.Data?.ProList?.Count > 0) listProduct.Add(result.Data.ProList[0]);
                    });
                }
                return listProduct;
            }
        }

        /// <summary>
        /// 通过散称类目ID 获取散称商品集合
        /// </summary>
        /// <returns></returns>
        public List<Product> GetLooseProListByCateId(string cateId) {
            // Works like GetProListByCateId but reads the loose-category index. The "-9998" preset
            // list is built the same way and can hold any product type.
            if (!StringExtensions.NotEmpty(cateId) || !cateId.Equals("-9998"))
                return mMapLooseCatePro?.Get(cateId);
            else
            {
                string preset = LocalData.Get("SET_PRESET_PRODUCT");
                List<PresetProduct> list_preset = JsonUtils.FromJson<List<PresetProduct>>(preset, false) ?? new List<PresetProduct>();
                List<Product> listProduct = new List<Product>();
                foreach (PresetProduct presetProduct in list_preset)
                {
                    FindProByCode(presetProduct.bar_code, delegate (TaskResult<FindProTaskResult> result)
                    {
                        if (result.Data?.ProList?.Count > 0) listProduct.Add(result.Data.ProList[0]);
                    });
                }
                return listProduct;
            }
        }

        /// <summary>
        /// 废除
        /// </summary>
        public void Deprecate(PatchPro p) {
            // Withdraws a product by barcode and returns early if the barcode is not indexed. It
            // removes the first entry with the same proid from its category list, and from its
            // loose-category list for 散称 products. It flags the stored product and its loose-map
            // entry as deprecated and drops the number entry. The barcode and product-id entries
            // stay, so lookups skip the product through the flag.
            string barCode = p.bar_code;
            if (!mMapPro.ContainsKey(barCode)) return;
            Product old = mMapPro.Get(barCode);
            string cateId = old?.cate_id;
            if (StringExtensions.NotEmpty(cateId)) {
                List<Product> list = mMapCatePro.Get(cateId);
                int i = 0;
                while (i < list.Count) {
                    Product product = list[i];
                    if (!product.proid.Equals(p.proid)) {
                        i++;
                        continue;
                    }
                    list.RemoveAt(i);
                    break;
                }

                if (old.type.Equals("散称")) {
                    List<Product> looseList = mMapLooseCatePro.Get(cateId);
                    int j = 0;
                    while (j < looseList.Count) {
                        Product product = looseList[j];
                        if (!product.proid.Equals(p.proid)) {
                            j++;
                            continue;
                        }
                        looseList.RemoveAt(j);
                        break;
                    }
                }
            }
            Product casualProduct = CasualProMap?.Get(barCode);
            if (casualProduct != null)
                casualProduct.deprecated = true;
            old.deprecated = true;
            mMapNoPro.Remove(old.no);
        }

        public void Put(Product product) {
            // Indexes one product under its barcode, number and product id, replacing earlier
            // entries, and adds 散称 products to the loose map. When the product has a category id,
            // its category and loose-category lists are also updated.
            if (product == null) return;

            string barcode = product.bar_code;
            if (!string.IsNullOrEmpty(barcode))
                mMapPro.Put(barcode, product, KeyAlreadyExistAction.REPLACE);
            string no = product.no;
            if (!string.IsNullOrEmpty(no))
                mMapNoPro.Put(no, product, KeyAlreadyExistAction.REPLACE);
            string proId = product.proid;
            if (!string.IsNullOrEmpty(proId))
                mMapProIdPro.Put(proId, product, KeyAlreadyExistAction.REPLACE);
            if (product.type.Equals("散称"))
                CasualProMap.Put(barcode, product, KeyAlreadyExistAction.REPLACE);
            if (StringExtensions.IsEmpty(product.cate_id)) return;

            Put(mMapCatePro.Get(product.cate_id), product);
            LoosePut(mMapLooseCatePro.Get(product.cate_id), product);
        }

        /// <summary>
        /// 存类目商品散称商品
        /// </summary>
        public void LoosePut(List<Product> list, Product product)
        {
            // Products of type 普通 are never listed in loose categories.
            if (product.type.Equals("普通"))
                return;

            // A missing or empty list is replaced by a new list stored for the category, so the
            // product becomes its only entry.
            if (list == null || list.Count <= 0) {
                list = new List<Product>();
                mMapLooseCatePro.Put(product.cate_id, list, KeyAlreadyExistAction.REPLACE);
            }
            if (list.Count <= 0) {
                list.Add(product);
                return;
            }
            bool found = true;
            // A product with the same proid is swapped in at the same position, keeping the list
            // order. Only when none matches is the product appended.
            foreach (Product pro in list.Where(pro => pro.proid.Equals(product.proid))) {
                int index = list.IndexOf(pro);
                list.Remove(pro);
                try {
                    list.Insert(index, product);
                }
                catch (Exception) {
                    list.Add(product);
                }
                found = false;
                break;
            }
            if (found)
                list.Add(product);
        }
        /// <summary>
        /// 存类目商品
        /// </summary>
        public void Put(List<Product> list, Product product) {
            // A missing or empty list is replaced by a new list stored for the category, so the
            // product becomes its only entry.
            if (list == null || list.Count <= 0) {
                list = new List<Product>();
                mMapCatePro.Put(product.cate_id, list, KeyAlreadyExistAction.REPLACE);
            }
            if (list.Count <= 0) {
                list.Add(product);
                return;
            }
            bool found = true;
            // Only the first entry with the same proid is replaced in place. The loop breaks after
            // it, so removing from the list does not disturb the enumeration.
            foreach (Product pro in list.Where(pro => pro.proid.Equals(product.proid))) {
                int index = list.IndexOf(pro);
                list.Remove(pro);
                try {
                    list.Insert(index, product);
                }
                catch (Exception) {
                    list.Add(product);
                }
                found = false;
                break;
            }
            if (found)
                list.Add(product);
        }

        public void SearchProByKeyword(string keyword, Action<TaskResult<FindProTaskResult>> callback) {
            // Keyword search always goes to a queued task; the pool is not consulted here.
            TaskManager.Get().Enqueue(new SearchProByKeywordTask(keyword), callback);
        }

    }
}
