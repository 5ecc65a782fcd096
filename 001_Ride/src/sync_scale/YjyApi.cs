using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ride.module.product.model;
using Ride.util;

namespace Ride.sync_scale
{
    /// <summary>
    /// 壹佳一条码秤同步: connects to the scale by ip through the vendor library, sends the PLUs one
    /// by one and disconnects. Every library call returns 0 on success. The code names none of the
    /// library's entry points: these are assumed, unchecked.
    /// </summary>
    public class YjyApi
    {
        private const string DLL_PATH = "sync_scale\\extend\\yjy\\YjyApi.dll";

        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int Yjy_Connect(string ip);

        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int Yjy_Disconnect(string ip);

        //PLU编号，商品编码(5位)，名称，单价(分/公斤或分/件)，计价单位(0称重 1计件)，部门，保质期(天)
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int Yjy_SendPLU(int pluNo, string code, string name, int unitPrice, int weightUnit,
            int department, int shelfDays);

        /// <summary>
        /// Items whose bar_code is shorter than 7 characters, or whose PLU (or, without one,
        /// characters 2..6 of bar_code) is not a number of at most 6 digits, are skipped and counted
        /// as failed.
        /// </summary>
        public ImportResult importProduct(SyncScale scale, List<SyncProduct> prolist)
        {
            var result = new ImportResult { succCount = 0, failCount = 0, failInfo = "" };
            if (prolist.Count == 0) throw new Exception("商品不能为空");

            var ip = scale.ip;
            var state = Yjy_Connect(ip);
            LogHelper.Info("开始-壹佳一-连接IP地址：" + ip + " 状态:" + state);
            if (state != 0) throw new Exception("无法连接电子秤，请核实ip地址是否正确，或者电子秤是否开机");

            var failBarCode = "";
            try
            {
                foreach (var product in prolist)
                {
                    var lfCode = product.plu;
                    if (string.IsNullOrEmpty(lfCode)) lfCode = product.bar_code?.Length >= 7 ? product.bar_code.Substring(2, 5) : "";
                    var ret = -1;
                    if (lfCode.Length <= 6 && product.bar_code?.Length >= 7 && int.TryParse(lfCode, out var pluNo))
                    {
                        ret = Yjy_SendPLU(pluNo, product.bar_code.Substring(2, 5), product.name,
                            ComUtils.getNoDecimalProPrice(product), DecimalUtils.ParseInt(ComUtils.getUnit(product.unit_name)),
                            DecimalUtils.ParseInt(ComUtils.getDepId(product)), DecimalUtils.ParseInt(ComUtils.GetQgp(product.qgp)));
                    }

                    if (ret == 0)
                    {
                        result.succCount++;
                        continue;
                    }

                    result.failCount++;
                    failBarCode += product.bar_code + ",";
                    LogHelper.Info("传送PLU-壹佳一-失败 bar_code=" + product.bar_code + " ret=" + ret);
                }
            }
            finally
            {
                Yjy_Disconnect(ip);
            }

            scale.succCount = result.succCount;
            result.failInfo = "壹佳一-执行结果共" + prolist.Count + ";已同步:" + result.succCount +
                              (result.failCount > 0 ? " 失败:" + result.failCount + "个: bar_code" + failBarCode : "");
            LogHelper.Info(result.failInfo);
            return result;
        }
    }
}
