/*
 * Prints price labels and weighed-package labels on the USB label printer named in device
 * settings, using System.Drawing.Printing. CreateAndPrintTag and CreateAndPrintTagV2 both load a
 * label template through GetTageDetail, which asks the server and falls back to the local
 * print-tag store. They then size the page from the template and, inside each PrintPage handler,
 * walk the template's android_config_value entries, turning each key into text or a CODE_128
 * barcode drawn at that entry's position. CreateAndPrintTag prints each product num times using
 * device settings, while V2 prints one label from a supplied config. LabelPrintPackage draws a
 * fixed 40mm by 30mm layout for each weighed product, with the total price built into its barcode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Ride.module.database.dbhelper;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.module.shop;
using Ride.util;
using Ride.view;
using ZXing;
using ZXing.Common;

namespace Ride.hardware.printer {
    /// <summary>
    /// 打印标签
    /// </summary>
    public class CreateAndPrintTagFormat {
            
        /// <summary>
        /// 标签打印：重打印
        /// </summary>
        public static void CreateAndPrintTag(List<LabelPrintProduct> productList, List<Product> products = null) {
            // Products are converted only when productList is null or empty; a non-empty
            // productList is printed as it is and products is ignored. An empty list passed in is
            // filled in place, and when both arguments are empty the method returns without
            // printing.
            if (productList == null || productList.Count <= 0) {
                if (products != null && products.Count > 0) {   // 重打印逻辑
                    if (productList == null) productList = new List<LabelPrintProduct>();
                    productList.AddRange(products.Select((product)=> new LabelPrintProduct(product)));
                }else{
                    return;
                }
            }
            // Each setting check shows a warning toast and stops before any page is sent, so a
            // missing template id or printer name prints nothing.
            var tempId = GlobalSetting.Get().DeviceSetting.TEemplateId;
            if (tempId.IsEmpty()) {
                Toast.WaringGlobal("请先选择打印模版");
                return;
            }
            var labelName = GlobalSetting.Get().DeviceSetting.UsbPriceTagPrinterName;
            if (labelName.IsEmpty()) {
                Toast.WaringGlobal("请先选择价签打印机");
                return;
            }
            // A null template means both the server request and the local lookup gave nothing, and
            // it also stops the print.
            var printTagList = GetTageDetail(tempId);
            if (printTagList == null) {
                Toast.WaringGlobal("获取价签模版异常，请重新登录后重试");
                return;
            }
            var priceFontSize = GlobalSetting.Get().DeviceSetting.PrintPriceSizeFontSize; // 零售价字体大小
            var vipPriceFontSize = GlobalSetting.Get().DeviceSetting.PrintVipPriceSizeFontSize; //会员价字体大小
            var printDirection = GlobalSetting.Get().DeviceSetting.PrintDirection; //打印方向
            var printProductBarCode = GlobalSetting.Get().DeviceSetting.PrintProductBarCode; //打印商品条码
            var printZZType = GlobalSetting.Get().DeviceSetting.PrintProductZZType; //打印种植类型
            // PaperSize takes hundredths of an inch, so the template's millimetre sizes are scaled
            // by roughly 3.94: width by 4 and height by 100/26. A 40 by 30 template gives 160 by
            // 115, because 3000/26 is truncated by integer division.
            var width = DecimalUtils.ParseInt(printTagList.config.width.ToString(CultureInfo.InvariantCulture)) * 4;
            var height = DecimalUtils.ParseInt(printTagList.config.height.ToString(CultureInfo.InvariantCulture)) * 100 / 26;
            // One PaperSize is shared by every document created in this call.
            var customSize = new PaperSize($"{width}mm * {height}mm", width, height);
            foreach (var product in productList) {
                // 打印数量
                for (var i = 0; i < DecimalUtils.Parse(product.num); i++) {
                    // A new PrintDocument is built for every copy, so a product with num 3 sends
                    // three separate one-page jobs. The loop bound is parsed again from
                    // product.num on each pass.
                    var docToPrint = new PrintDocument {
                        PrinterSettings = {
                            PrinterName = labelName,
                        },
                        DefaultPageSettings = {
                            PaperSize = customSize
                        }
                    };
                    // The handler never sets HasMorePages, so each document prints exactly one
                    // page. The product it draws is the current foreach variable, which is
                    // captured separately on each iteration.
                    docToPrint.PrintPage += delegate(object sender, PrintPageEventArgs args) {
                        var g = args.Graphics;
                        // 非正向时先旋转画布，再绘制内容
                        if (printDirection.NotEmpty() && !printDirection.Equals("正向") ) {
                            // RotateTransform is prepended to the translation, so a point (x, y)
                            // lands at (width - x, height - y) and the whole label is drawn upside
                            // down within the page bounds. Any direction value other than empty or
                            // "正向" turns this on.
                            g.TranslateTransform(args.PageBounds.Width, args.PageBounds.Height);
                            g.RotateTransform(180);
                        }
                        // Entries are drawn in template order. An entry whose key is empty or
                        // matches no case keeps its text empty and is skipped by the check after
                        // the switch.
                        foreach (var tag in printTagList.android_config_value) {
                            var text = "";
                            var key = tag.key;
                            if (TextUtils.isEmpty(key)) continue;
                            switch (key) {
                                case "{$price}":
                                    // The retail price goes through Format2 here, while the
                                    // {$vipprice} case below uses the raw strings.
                                    text = product?.price.Format2();
                                    break;
                                case "{$qgp}":
                                    text = product?.qgp;
                                    break;
                                case "{$shop_name}":
                                    text = ShopConfigUtils.Get()?.GetShop()?.name;
                                    break;
                                case "{$name}":
                                    text = product?.name;
                                    break;
                                case "{$text}":
                                    text = tag.text;
                                    break;
                                case "{$bar_code}":
                                    text = product?.bar_code;
                                    //打印条码编号
                                    if (printProductBarCode.NotEmpty() && printProductBarCode.Equals("显示")) {
                                        // When the caption is shown, the barcode takes the top
                                        // three quarters of the entry's height and the number is
                                        // printed beneath it. For example, an entry 40 high gives
                                        // a 30-high image with the text at top + 30. Barcodes are
                                        // placed at half of tag.left, while plain text uses
                                        // tag.left unchanged.
                                        var writer = new BarcodeWriter();
                                        writer.Format = BarcodeFormat.CODE_128;
                                        writer.Options =
                                            new EncodingOptions() {
                                                PureBarcode = true,
                                                Width = (int) Math.Floor(tag.width),
                                                Height = (int) Math.Floor(tag.height*3/4)
                                            };
                                        Bitmap bm = writer.Write(text);
                                        g.DrawImage(bm,
                                            new Point((int) Math.Floor(tag.left*0.5), (int) Math.Floor(tag.top))
                                        );
                                        // The caption font uses tag.font at full size, unlike the
                                        // 0.7 factor applied to the other text.
                                        g.DrawString(text, new Font(tag.fontFamily, tag.font),
                                            Brushes.Black, tag.left*0.5f, tag.top+tag.height*3/4);
                                    } else {
                                        // Without the caption, the image fills the entry's full
                                        // width and height.
                                        var writer = new BarcodeWriter();
                                        writer.Format = BarcodeFormat.CODE_128;
                                        writer.Options =
                                            new EncodingOptions() {
                                                Height = (int) Math.Floor(tag.height),
                                                PureBarcode = true,
                                                Width = (int) Math.Floor(tag.width)
                                            };
                                        Bitmap bm = writer.Write(text);
                                        g.DrawImage(bm, new Point((int) Math.Floor(tag.left*0.5), (int) Math.Floor(tag.top)));
                                    }
                                    // The continue skips the shared text drawing, so the barcode
                                    // number appears only through the caption branch or through a
                                    // separate {$bar_code_text} entry.
                                    continue;
                                case "{$bar_code_text}":
                                    text = product?.bar_code;
                                    break;
                                case "{$serialnum}":
                                    text = product?.serial_num;
                                    break;
                                case "{$specification}":
                                    text = product?.specification;
                                    break;
                                case "{$unit_name}":
                                    text = product?.unit_name;
                                    break;
                                case "{$vipprice}":
                                    // The retail price is used only when vip_price is null. An
                                    // empty vip_price is kept and then skipped as empty text.
                                    text = product?.vip_price ?? product?.price;
                                    break;
                                case "{$origin}":
                                    text = product?.origin;
                                    break;
                                // The {$brand}, {$num} and {$promotion_time} keys leave text
                                // empty, so these entries print nothing.
                                case "{$brand}":
                                    break;
                                case "{$level}":
                                    text = product?.level;
                                    break;
                                case "{$supplier_name}":
                                    text = product?.supplier_name;
                                    break;
                                case "{$supplier_no}":
                                    text = product?.supplier_id;
                                    break;
                                case "{$promotion_time}":
                                    text = "";
                                    break;
                                case "{$original_price}":
                                    text = DecimalUtils.Format(product?.price);
                                    break;
                                case "{num}":
                                case "{$num}":
                                    break;
                                case "{$print_time}":
                                case "{@print_time}":
                                    // The print time is the current date when the page is drawn.
                                    text = DateUtils.GetCurDate();
                                    break;
                            }
                            if (text.IsEmpty()) continue;
                            // Text is drawn at 70 percent of the template font size, so a font of
                            // 20 prints at 14 points.
                            var font = new Font(tag.fontFamily, (float)(tag.font * 0.7));
                            // 绘制文本
                            g.DrawString(text, font, Brushes.Black, new PointF(tag.left, tag.top));
                        }
                    };
                    // Print runs the PrintPage handler for this copy before the loop moves on.
                    docToPrint.Print();
                }
            }
        }

        /// <summary>
        /// 标签打印: 按配置的模版打印
        /// </summary>
        public static void CreateAndPrintTagV2(PriceLabelConfigModel model , LabelPrintProduct product = null) {
            // The template comes from model.template_id, and the barcode caption switch comes from
            // model.print_product_bar_code rather than device settings. Only the printer name is
            // read from GlobalSetting.
            if(model == null) return ;
            var printProductBarCode = model.print_product_bar_code;
            PrintTagList queryPrintTagById = null;
            var labelName = GlobalSetting.Get().DeviceSetting.UsbPriceTagPrinterName;
            if (labelName.IsEmpty()) {
                Toast.WaringGlobal("请先选择价签打印机");
                return;
            }
            // This is the same server-then-local lookup as in CreateAndPrintTag; a null result
            // stops with a warning.
            queryPrintTagById = GetTageDetail(model.template_id);
            if (queryPrintTagById == null) {
                Toast.WaringGlobal("获取价签模版异常，请重新登录后重试");
                return;
            }
            var width = queryPrintTagById.config.width;
            var height = queryPrintTagById.config.height;
            // As in CreateAndPrintTag, the width is scaled by 4, e.g. a 40 mm template gives 160;
            // the height uses the same 100/26 scale.
            var customSize = new PaperSize($"{width}mm * {height}mm", (int)(width * 4), (int)(height * 100 / 26));

            // Only one document is printed here, with no copy count and no rotation for the print
            // direction setting.
            var docToPrint = new PrintDocument {
                PrinterSettings = {
                    PrinterName = labelName
                },
                DefaultPageSettings = {
                    PaperSize = customSize
                }
            };
            docToPrint.PrintPage += delegate(object sender, PrintPageEventArgs args) {
                var g = args.Graphics;
                foreach (var tag in queryPrintTagById.android_config_value) {
                    var text = "";
                    var key = tag.key;
                    if (TextUtils.isEmpty(key)) continue;
                    switch (key) {
                        case "{$price}":
                            // When product is null, fixed values fill the price, name, barcode and
                            // VIP price, so a label can be printed from the template alone. Other
                            // keys stay empty and are skipped.
                            text = product?.price ?? "50.00";
                            break;
                        case "{$qgp}":
                            text = product?.qgp;
                            break;
                        case "{$shop_name}":
                            text = ShopConfigUtils.Get()?.GetShop()?.name;
                            break;
                        case "{$name}":
                            text = product?.name ?? "测试商品";
                            break;
                        case "{$text}":
                            text = tag.text;
                            break;
                        case "{$bar_code}":
                            text = product?.bar_code ?? "6295411456456";
                            //打印条码编号
                            if (printProductBarCode.NotEmpty() && printProductBarCode.Equals("显示")) {
                                var writer = new BarcodeWriter();
                                writer.Format = BarcodeFormat.CODE_128;
                                writer.Options =
                                    new EncodingOptions() {
                                        //高度、宽度只要没有大于大标签的尺寸就可以
                                        PureBarcode = true,
                                        Width = (int) Math.Floor(tag.width),
                                        Height = (int) Math.Floor(tag.height*3/4)
                                    };
                                Bitmap bm = writer.Write(text);
                                g.DrawImage(bm,
                                    new Point((int) Math.Floor(tag.left*0.5), (int) Math.Floor(tag.top))
                                );
                                //给编码加上文字，易于识别
                                g.DrawString(text, new Font(tag.fontFamily, tag.font),
                                    Brushes.Black, tag.left*0.5f, tag.top+tag.height*3/4);
                            } else {
                                var writer = new BarcodeWriter();
                                writer.Format = BarcodeFormat.CODE_128;
                                writer.Options =
                                    new EncodingOptions() {
                                        Height = (int) Math.Floor(tag.height),
                                        PureBarcode = true,
                                        Width = (int) Math.Floor(tag.width)
                                    };
                                Bitmap bm = writer.Write(text);
                                g.DrawImage(bm, new Point((int) Math.Floor(tag.left*0.5), (int) Math.Floor(tag.top)));
                            }
                            continue;
                        case "{$bar_code_text}":
                            text = product?.bar_code;
                            break;
                        case "{$serialnum}":
                            text = product?.serial_num;
                            break;
                        case "{$specification}":
                            text = product?.specification;
                            break;
                        case "{$unit_name}":
                            text = product?.unit_name;
                            break;
                        case "{$vipprice}":
                            // The VIP price falls back first to the retail price and then to the
                            // fixed value, so a null product still prints a VIP price.
                            text = product?.vip_price ?? product?.price ?? "50.00";
                            break;
                        case "{$origin}":
                            text = product?.origin;
                            break;
                        case "{$brand}":
                            break;
                        case "{$level}":
                            text = product?.level;
                            break;
                        case "{$supplier_name}":
                            text = product?.supplier_name;
                            break;
                        case "{$supplier_no}":
                            text = product?.supplier_id;
                            break;
                        case "{$promotion_time}":
                            text = "";
                            break;
                        case "{$original_price}":
                            text = DecimalUtils.Format(product?.price);
                            break;
                        case "{num}":
                        case "{$num}":
                            break;
                        case "{$print_time}":
                        case "{@print_time}":
                            text = DateUtils.GetCurDate();
                            break;
                    }
                    if (text.IsEmpty()) continue;
                    // Text here uses 60 percent of the template font size, smaller than the 70
                    // percent in CreateAndPrintTag, so a size of 20 prints at 12.
                    var font = new Font(tag.fontFamily, (float)(tag.font * 0.6));
                    // 绘制文本
                    g.DrawString(text, font, Brushes.Black, new PointF(tag.left, tag.top));
                }
            };
            docToPrint.Print();
        }

        /// <summary>
        /// 打印打包标签：电子秤
        /// </summary>
        public static void LabelPrintPackage(List<LabelPrintProduct> products) {
            // A null or empty list shows a warning and prints nothing.
            if (!(products != null && products.Count > 0)) {
                Toast.WaringGlobal("请先选择打印商品");
                return;
            }
            foreach (var product in products) {
                // Settings are read again for each product. A missing printer name returns from
                // the whole method, so products already printed stay printed and the rest are
                // skipped.
                var deviceSetting = GlobalSetting.Get().DeviceSetting;
                var labelName = deviceSetting.UsbPriceTagPrinterName;
                if (labelName.IsEmpty()) {
                    Toast.WaringGlobal("请选择USB价签打印机");
                    return;
                }
                // The weight is trimmed to 3 decimals and the unit price to 2 before they are
                // multiplied, so the printed and encoded total is based on those trimmed values.
                var proNum = DecimalUtils.Trim(product.num, 3); //产品数量电子秤数量
                var proPrice = product.price; //产品价格
                var proQgp = product.qgp;
                var mDate = product.packageDate;
                var printNum = product.printNum; // 打印数量
                var writer = new BarcodeWriter();
                writer.Format = BarcodeFormat.CODE_128;
                writer.Options =
                    new EncodingOptions() {Height = 30, Width = 90, PureBarcode = true};
                var barcode = product.bar_code;
                // A barcode shorter than 7 characters gets the shop config's scatter barcode
                // prefix before the price digits are added.
                if (barcode.Length < 7) barcode = ShopConfigUtils.Get().GetShopConfigList().scatter_barcode_rule_customize_prefix + barcode;
                var price = (DecimalUtils.Trim(proPrice, 2) * DecimalUtils.Trim(proNum, 3)).Format();
                // The total loses its decimal point and is left-padded to 5 digits. For example,
                // if it formats as "12.50", s5 is "01250". A string already 5 or more characters
                // long is neither padded nor cut.
                var s5 = price.Replace(".", "").PadLeft(5, '0');
                barcode += s5;
                // The EAN-13 check code is computed over the code plus the price digits and
                // appended last. The whole string is then encoded as CODE_128 into a 90 by 30
                // image, built once and reused for every copy.
                var ean13CheckCode = EncryptUtils.GetEAN13CheckCode(barcode);
                barcode += ean13CheckCode;
                var bm = writer.Write(barcode);
                // This is a fixed page of 157 by 118 hundredths of an inch, about 40 by 30 mm.
                var customSize = new PaperSize("40mm * 30mm", 157, 118);
                var docToPrint = new PrintDocument {
                    PrinterSettings = {
                        PrinterName = labelName,
                    }, DefaultPageSettings = {PaperSize = customSize}
                };
                var productName = product?.name;
                var font = new Font("宋体", 8);
                var shopName = ShopConfigUtils.Get().GetShop()?.name;
                float leftDistance = 0;
                // Names under 12 characters are centred on the 157-wide page, with each character
                // subtracting 13.9. A 6-character name gives (157 - 83.4) / 2 = 36.8, and 11
                // characters still leave 4.1. Longer or null names start at 0.
                if (shopName?.Length < 12) {  //据小票的第一位字，左边距
                    leftDistance = (float)(157 - shopName?.Length * 13.9 ?? 0)/2; //名字超过长度 不能取负值
                }
                float leftDistance1 = 0;
                if (productName?.Length < 12) {  //据小票的第一位字，左边距
                    leftDistance1 = (float)(157 - productName?.Length * 13.9 ?? 0)/2;
                }
                // With a shelf life, the third line also carries the package date and the total is
                // drawn at x 90 and 80. Without one, the date is left out and the total moves to x
                // 100.
                if (proQgp.NotEmpty() ) {
                    docToPrint.PrintPage += delegate(object sender, PrintPageEventArgs args) {
                        var g = args.Graphics;
                        g.DrawString(productName ?? "", font, Brushes.Black, new PointF(leftDistance1, 3));
                        g.DrawString("净重(Kg) 单价/Kg 包装日期", font, Brushes.Black, new PointF(2, 16));
                        g.DrawString(DecimalUtils.Format3(proNum) + " " + DecimalUtils.Format(proPrice) + "  " +
                                     mDate, font, Brushes.Black, new PointF(2, 29));
                        g.DrawImage(bm, 2,42,90,30);
                        g.DrawString("总价", new Font("宋体", 10), Brushes.Black, new PointF(90, 42));
                        g.DrawString("￥" + price, new Font("宋体", 9), Brushes.Black, new PointF(80, 60));
                        g.DrawString(barcode ?? "", font, Brushes.Black, new PointF(2, 74));
                        g.DrawString("保质期：" + proQgp + "天", font, Brushes.Black, new PointF(2, 86));
                        g.DrawString(shopName ?? "", font, Brushes.Black, new PointF(leftDistance, 98));
                        g.ResetTransform();
                    };
                } else {
                    docToPrint.PrintPage += delegate(object sender, PrintPageEventArgs args) {
                        var g = args.Graphics;
                        g.DrawString(productName??"", font, Brushes.Black, new PointF(leftDistance1, 3));
                        g.DrawString("净重(Kg) 单价/Kg" , font, Brushes.Black, new PointF(2, 16));
                        g.DrawString(DecimalUtils.Format3(proNum) + " " + DecimalUtils.Format(proPrice) ,
                            font, Brushes.Black, new PointF(2, 29));
                        g.DrawImage(bm, 2,42,90,30);
                        g.DrawString("总价",new Font("宋体", 10), Brushes.Black, new PointF(100, 42));
                        g.DrawString("￥" + price, new Font("宋体", 9), Brushes.Black, new PointF(100, 60));
                        g.DrawString(barcode??"", font, Brushes.Black, new PointF(2, 74));
                        g.DrawString("保质期：" + proQgp +"天" , font, Brushes.Black, new PointF(2, 86));
                        g.DrawString(shopName??"", font, Brushes.Black, new PointF(leftDistance, 98));
                        g.ResetTransform();
                    };
                }
                // The same document, with its one-page handler, is printed printNum times; a count
                // of zero or less prints nothing for this product.
                for (var i = 0; i < printNum; i++) {
                    docToPrint.Print();
                }
            }
        }

        private static PrintTagList GetTageDetail(string id) {
            // An empty id returns null, which both template callers treat as a missing template.
            if (id.IsEmpty()) return null;
            var getPriceTageDetailResult =
                HttpRequester.PostSync<GetPriceTageDetailResult>(
                    ApiClient.PRODUCT_PRICE_TAGEDRTAIL, new ParamsMap().Put("id", id), 10, "");
            // When the request fails, the copy stored locally under the same id is returned, and
            // that may be null. On success, the server copy is saved before it is returned, so
            // later calls can fall back to it if their request fails.
            if (!getPriceTageDetailResult.IsSucceed()) return DaoManager.Get().PrintTagDao().QueryPrintTagById(id);
            //网络保存到本地
            DaoManager.Get().PrintTagDao().Insert(getPriceTageDetailResult.result);
            return getPriceTageDetailResult.result;
        }
    }
}
