/*
 * Uploads products to a scale through the rtsdrv driver functions. importProduct sets a per-call
 * error limit, connects by IP, and runs UploadPlu inside try/finally so that disconnect follows
 * the upload even when it throws. UploadPlu fills a four-slot PLU array from consecutive products
 * and sends each group with rtscaleTransferPLUCluster. It keeps running counts of sent and failed
 * items, reports them through progressAction and returns them. SendHotKey sends PLU numbers in
 * pages of 84 through rtscaleTransferHotkey.
 */
using System;
using System.Collections.Generic;
using obbetec.extend.rd;
using Ride.module.product.model;
using Ride.util;

namespace Ride.sync_scale
{
    public class RDApi
    {
        /// <summary>
        /// Overwritten at the start of every importProduct call and read by UploadPlu, so the two
        /// share it through the instance.
        /// </summary>
        private int maxErrorLimit = 50;

        /// <summary>
        ///     重写了错误上限值
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        public ImportResult importProduct(SyncScale scale, List<SyncProduct> prolist,
            SyncProgressAction progressAction = null)
        {
            maxErrorLimit = prolist.Count;
            if (maxErrorLimit == 0) throw new Exception("商品不能为空");

            // A tenth of the product count, at least 10: 250 products give 25, while 50 products
            // give 5, which is raised to 10.
            maxErrorLimit = maxErrorLimit / 10;
            if (maxErrorLimit < 10) maxErrorLimit = 10;


            var ip = scale.ip;
            var connectResult = connect(ip);
            // connect signals failure with a negative failCount; its result is returned as is,
            // carrying the failure text.
            if (connectResult.failCount < 0) return connectResult;

            try
            {
                return UploadPlu(prolist, progressAction);
            }
            finally
            {
                disconnect(ip);
            }
        }

        private static ImportResult connect(string ipAdr)
        {
            // Only states 0, -1 and -3 are mapped; any other code leaves failCount at 0, so
            // importProduct goes on to upload.
            var state = rtsdrv.rtscaleConnectEx("", "", ipAdr);

            var importResult = new ImportResult { succCount = 0, failCount = 0, failInfo = "容大-连接电子称" };
            switch (state)
            {
                case 0:
                    importResult.failInfo = "连接成功";
                    break;
                case -1:
                    importResult.failInfo = "连接失败";
                    importResult.failCount = state;
                    break;
                case -3:
                    importResult.failCount = state;
                    importResult.failInfo = "异常";
                    break;
            }

            LogHelper.Info("开始-容大-连接IP地址：" + ipAdr + " 状态:" + importResult.failInfo);
            return importResult;
        }

        private static bool disconnect(string IPAddr)
        {
            // Returns whether the driver reported 0; importProduct discards the value, so the
            // outcome is only visible in the log.
            var mCode1 = rtsdrv.rtscaleDisConnectEx(IPAddr);
            if (mCode1 == 0)
            {
                LogHelper.Info("开始-容大-断开IP地址：" + IPAddr + " 成功");
            }
            else
            {
                LogHelper.Info("开始-容大-断开IP地址：" + IPAddr + " 失败");
            }

            return mCode1 == 0;
        }

        private ImportResult UploadPlu(IList<SyncProduct> prolist, SyncProgressAction progressAction = null)
        {
            var result = new ImportResult { succCount = 0, failCount = 0, failInfo = "上传-容大-PLU成功" };
            LogHelper.Info("开始-容大-上传PLU");

            if (prolist == null)
            {
                result.failCount = -1;
                result.failInfo = "容大-生成PLU-商品PLU是空";
                LogHelper.Info(result.failInfo);
                return result;
            }

            var totalNumber = prolist.Count;
            if (prolist.Count == 0)
            {
                result.failCount = -1;
                result.failInfo = "容大-生成PLU-商品PLU数量等于0";
                LogHelper.Info(result.failInfo);
                return result;
            }

            var productList = new PLU[4];

            // loopcount is the number of full groups, and the outer loop runs once more for the
            // remainder, so 10 products are sent as groups of 4, 4 and 2.
            var loopcount = totalNumber / 4;
            // successCount is the index of the next product to read, advanced for skipped items as
            // well as loaded ones. failCount only feeds the summary text, while sendCount and
            // sendSuccCount feed progressAction and the returned counts.
            var successCount = 0;
            var failBarCode = "";
            var failCount = 0;
            var sendCount = 0;
            var sendSuccCount = 0;

            var maxSize = prolist.Count;
            for (var c = 0; c <= loopcount; c++)
            {
                for (var i = 0; i < 4; i++)
                {
                    if (!(successCount < totalNumber)) break;
                    var product = prolist[successCount];
                    var price = ComUtils.getNoDecimalProPrice(product);
                    var intUnit = ComUtils.getUnit(product.unit_name);
                    var intWeightUnit = 4;
                    if (intUnit == "1") intWeightUnit = 10;
                    var depID = ComUtils.getDepId(product);
                    var lfCode = product.plu;
                    // Without a PLU, characters 2 to 6 of a bar code of at least 7 characters
                    // serve as the code, so bar code "2112345" gives "12345". A code over six
                    // characters, or one int.Parse rejects, skips the product.
                    if (string.IsNullOrEmpty(lfCode)) lfCode = product.bar_code != null && product.bar_code.Length >= 7 ? product.bar_code.Substring(2, 5) : null;
                    if (lfCode == null || lfCode.Length > 6)
                    {
                        failBarCode += product.bar_code + ",";
                        LogHelper.Info("传送PLU-容大-编码长度超出第" + successCount + "个 bar_code=" + product.bar_code);
                        failCount++;
                        // Each skipped item adds 1 to sendCount, so the error limit counts items;
                        // a whole group the driver refuses adds 4.
                        sendCount++;
                        successCount++;
                        progressAction?.Invoke(sendSuccCount, sendCount, maxSize);
                        continue;
                    }

                    var intLfCode = 0;
                    try
                    {
                        intLfCode = int.Parse(lfCode);
                    }
                    catch (Exception exception)
                    {
                        failBarCode += product.bar_code + ",";
                        LogHelper.Info("传送PLU-容大-编码转换异常第" + successCount + "个 bar_code=" + product.bar_code + " e=" + exception.Message);
                        failCount++;
                        sendCount++;
                        successCount++;
                        progressAction?.Invoke(sendSuccCount, sendCount, maxSize);
                        continue;
                    }

                    // Shelf life comes from qgp, with an empty value sent as 0.
                    var depStr = product.qgp;
                    if (string.IsNullOrEmpty(depStr)) depStr = "0";

                    //PLU 1级 商品名称

                    productList[i].Name = product.name;

                    //商品编号 1级 
                    productList[i].LFCode = intLfCode;
                    //商品编码 商品编码 2级
                    productList[i].Code = lfCode;

                    //商品类型 2级 ==条码类型
                    productList[i].BarCode = 2;

                    //商品价格 1级
                    productList[i].UnitPrice = price;

                    //计价单位 2级
                    productList[i].WeightUnit = intWeightUnit;

                    //部门
                    productList[i].Deptment = int.Parse(depID);

                    //去皮重
                    productList[i].Tare = 0;

                    //保质期
                    productList[i].ShlefTime = DecimalUtils.ParseInt(depStr);

                    //包装类型 ? 1级Unknown=0,     Bag=1,      FrontPack=2,    DefaultWrapping1=3,  DefaultWrapping2=4

                    productList[i].PackageType = 0;

                    productList[i].PackageWeight = 0;

                    productList[i].Tolerance = 0;
                    productList[i].Message1 = 0;
                    productList[i].Reserved = 0;
                    productList[i].Reserved1 = 0;
                    productList[i].Message2 = 0;
                    productList[i].Reserved2 = 0;
                    productList[i].MultiLabel = 0;
                    productList[i].Rebate = 0;
                    productList[i].Account = 0;
                    // Price and department are parsed before this point, and a non-numeric
                    // two-character bar-code prefix makes int.Parse throw out of UploadPlu,
                    // outside the per-group catch below.
                    successCount++;
                }

                try
                {
                    // A nonzero return stops the upload: failCount becomes -1, the four LFCodes in
                    // the array are logged, and sendCount grows by 4 for the whole group.
                    var ret = rtsdrv.rtscaleTransferPLUCluster(productList);
                    if (ret != 0)
                    {
                        result.failInfo = "同步PLU失败";
                        result.failCount = -1;
                        var sb = "";
                        for (var j = 0; j < 4; j++)
                        {
                            sb += productList[j].LFCode + ",";
                        }
                        LogHelper.Info("容大同步PLU异常:" + result.failInfo + " 错误可能商品编号：" + sb);
                        sendCount += 4;
                        progressAction?.Invoke(sendSuccCount, sendCount, maxSize);
                        break;
                    }
                }
                catch (Exception e)
                {
                    // An exception from the driver ends the upload the same way, but without
                    // adding the group to sendCount.
                    result.failInfo = "同步PLU失败=" + e.Message;
                    result.failCount = -1;

                    var localpipe = "";
                    for (var j = 0; j < 4; j++)
                    {
                        localpipe += productList[j].LFCode + ",";
                    }

                    LogHelper.Info("容大同步PLU异常:" + result.failInfo + " 错误可能商品编号：" + localpipe);
                    progressAction?.Invoke(sendSuccCount, sendCount, maxSize);
                    break;
                }

                // 如果失败的数量超过这个值，立刻停止同步
                if (sendCount >= maxErrorLimit)
                {
                    // The limit is checked only after a group is accepted, so with a limit of 10 a
                    // run of skipped products stops the upload at the first group boundary where
                    // ten or more have failed.
                    throw new Exception(string.Format("失败次数过多，停止同步：errorCount:{0}/{1}", sendCount, maxErrorLimit));
                }
                // A full group of 4 is credited even when some of its slots were skipped; the
                // totals are clamped to maxSize below.
                sendSuccCount += 4;
            }

            // After a driver failure the result keeps failCount -1 and the failure text instead of
            // the counters.
            if (result.failCount < 0) return result;
            if (failCount > 0)
            {
                var info = "容大-生成执行结果共" + totalNumber + ";已同步:" + (totalNumber - failCount) + " 失败:" +
                           failCount + "个: bar_code" + failBarCode + ",";
                LogHelper.Info(info);
                result.failInfo = info;
            }
            else
            {
                var info = "容大-生成执行结果共" + totalNumber + "; 已同步: " + successCount;
                result.failInfo = info;
                LogHelper.Info(info);
            }

            LogHelper.Info("上传-容大-完成");

            // Clamping keeps the counters within the product count: with 10 products the three
            // groups add 12 to sendSuccCount, which is reported as 10.
            if (sendCount >= maxSize)
            {
                sendCount = maxSize;
            }

            if (sendSuccCount >= maxSize)
            {
                sendSuccCount = maxSize;
            }

            result.failCount = sendCount;
            result.succCount = sendSuccCount;

            return result;
        }

        private static ImportResult SendHotKey(List<SyncProduct> prolist)
        {
            // Fills an 84-entry key array from consecutive products and sends it with its page
            // number j, taking the PLU or, when empty, bar-code characters 2 to 6. Substring
            // throws on a bar code under 7 characters, and the catch below turns that into a log
            // line that ends the sending.
            LogHelper.Info("开始-容大-上传PLU");

            var result = new ImportResult();
            result.succCount = 0;
            result.failCount = 0;
            result.failInfo = "上传-容大-传热键成功";
            var totalnumber = prolist.Count;
            LogHelper.Info("开始-容大-传热键：需传" + totalnumber + "个");
            var keys = new int[84];

            var loopcount = totalnumber / 84;
            var successCount = 0;
            var failCount = 0;
            try
            {
                for (var j = 0; j <= loopcount; j++)
                {
                    for (var i = 0; i < 84; i++)
                    {
                        if (!(successCount < totalnumber)) break;
                        var product = prolist[successCount];
                        var lfCode = product.plu;
                        if (string.IsNullOrEmpty(lfCode)) lfCode = product.bar_code.Substring(2, 5);

                        if (lfCode.Length > 6)
                        {
                            failCount++;
                            successCount++;
                            continue;
                        }

                        var intLfCode = int.Parse(lfCode);
                        keys[i] = intLfCode;
                        successCount++;
                    }

                    var ret = rtsdrv.rtscaleTransferHotkey(keys, j);
                    // A nonzero return sets failCount to -1 and stops further pages.
                    if (ret == 0) continue;
                    result.failInfo = "连接失败";
                    result.failCount = -1;
                    LogHelper.Info("结束-容大-传热键失败");
                    break;
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged, and the result keeps whatever failCount and text it
                // had.
                LogHelper.Info("结束-容大-传热键异常：" + e.Message);
            }

            LogHelper.Info("结束-容大-传热键：总共已传" + (successCount - failCount) + "个");
            return result;
        }
    }
}
