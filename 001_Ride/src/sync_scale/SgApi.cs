/*
 * Syncs products to a set of scales by handing the work to an external command-line tool kept in
 * the program's sync_scale\extend\sg folder. import runs the steps in a fixed order. Init deletes
 * the previous success log, GenPluFile writes the products as a GBK CSV file, and GenPluCommand
 * builds the tool's command line from every valid scale address. CmdHelper.RunCmd then runs it and
 * waits, and CheckResult reads the success log the tool leaves to decide which scales succeeded.
 * The lists given to the constructor are shared by these steps through instance fields.
 */
using Ride.module.product.model;
using Ride.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Ride.sync_scale
{
    /// <summary>
    /// 寺岗电子秤 API
    /// </summary>
    public class SgApi
    {
        /// <summary>
        /// File names inside the sg folder that the generated command passes to the tool with -i
        /// and -m; only the CSV is written by this class.
        /// </summary>
        private const string IMPORT_FILE_NAME = "plu_import.csv";
        private const string TEMPLATE_FILE_NAME = "plu_template.json";

        /// <summary>
        /// 同步的商品总数
        /// </summary>
        private int _prolistCount;
        /// <summary>
        /// 同步进度
        /// </summary>
        private SyncProgressActionWithId _syncProgressActionWithId;
        /// <summary>
        /// 目标称
        /// </summary>
        private List<SyncScale> _scaleList;
        /// <summary>
        /// 商品列表
        /// </summary>
        private List<SyncProduct> _proList;

        public SgApi(List<SyncScale> scale_list, List<SyncProduct> pro_list, SyncProgressActionWithId syncProgressActionWithId = null)
        {
            this._scaleList = scale_list;
            this._proList = pro_list;
            this._syncProgressActionWithId = syncProgressActionWithId;

            // Every scale starts in fail_scale_map with empty text, keyed by id or, when id is
            // null, by ip; a repeated key replaces the earlier entry.
            foreach (SyncScale syncScale in scale_list)
                this.fail_scale_map.Put(syncScale?.id ?? syncScale?.ip, "", KeyAlreadyExistAction.REPLACE);
        }

        public Map<string, string> fail_scale_map { get; set; } = new Map<string, string>();

        /// <summary>
        /// 同步
        /// </summary>
        /// <returns></returns>
        public ImportResult import()
        {
            var products = this._proList;
            // Counts every product passed in, including those GenPluFile later skips; CheckResult
            // reports this number as the success count.
            _prolistCount = products.Count;
            var scales = this._scaleList;
            Init();

            GenPluFile(products);
            string cmd = GenPluCommand(scales);
            CmdHelper.RunCmd(cmd, out string output);
            LogHelper.Info("寺冈传称命令输出结果：" + output);

            return CheckResult();
        }

        /// <summary>
        ///     初始化
        /// </summary>
        private void Init()
        {
            var sgModDir = GetSgDir();
            var succeed_scale_log = sgModDir + "\\digicon_succeeded_scale.log";
            var failed_scale_log = sgModDir + "\\digicon_failed_scale.log";
            // Removing the old success log makes CheckResult wait for a file written by this run
            // rather than read a stale one.
            if (File.Exists(succeed_scale_log)) File.Delete(succeed_scale_log);
        }


        /// <summary>
        ///     检查执行结果
        /// </summary>
        /// <returns></returns>
        private ImportResult CheckResult()
        {
            var sgModDir = GetSgDir();
            var succeed_scale_log = sgModDir + "\\digicon_succeeded_scale.log";
            var failed_scale_log = sgModDir + "\\digicon_failed_scale.log";
            var allList = this._scaleList;
            var result = new ImportResult();
            // Every scale is first marked failed, and only scales whose ip appears in the success
            // log are removed from the map.
            var failMap = result.fail_scale_map = new Map<string, string>();//默认认为失败
            foreach (var scale in allList)
                failMap.Put(scale?.id ?? scale?.ip, "同步失败，详情请查看日志 digicon_detail.log", KeyAlreadyExistAction.REPLACE);

            #region 解析成功的日志
            // Each pass pauses 500 ms before looking for the log, and retry_time counts passes
            // that found no file. The 11th missing check, about 5.5 seconds in, throws.
            var retry_time = 0;
            while (true)
            {
                Thread.Sleep(500); //避免文件未生成
                if (!File.Exists(succeed_scale_log))
                    if (retry_time >= 10) //最多重试10次
                        throw new Exception("同步失败 digicon_succeeded_scale文件不存在，详情请查看日志 digicon_detail.log");
                    else
                    {
                        retry_time++;
                        continue;
                    }
                var suc_ip_list = new List<string>();
                using (var sr = File.OpenText(succeed_scale_log))
                {
                    // Peek returns -1 at end of file, which ends the read; each non-blank line is
                    // kept trimmed for comparison with the trimmed scale ip.
                    while (sr.Peek() > 0)
                    {
                        var line = sr.ReadLine();
                        if (!string.IsNullOrWhiteSpace(line))
                            suc_ip_list.Add(line.Trim());
                    }
                }

                foreach (var scale in allList.Where(scale => suc_ip_list.Contains(scale.ip.Trim())))
                {
                    failMap.Remove(scale?.id ?? scale?.ip);
                }
                //  全部成功就设置成功数量并返回
                if (failMap != null && failMap.Count <= 0) result.succCount = _prolistCount;
                // succCount is the full product count only when every scale succeeded; if any
                // scale is missing from the log it stays 0.
                break;
            }
            #endregion

            return result;
        }


        private static string GenPluCommand(List<SyncScale> scales)
        {
            // The command has the quoted tool path, then -P -s, then a comma-separated list of
            // scale addresses each optionally followed by :model. After that come -i with the CSV
            // path and -m with the template path.
            var cmdStr = "\"" + GetSgDir() + "\\digicon\" -P -s ";
            var ipStr = "";
            foreach (var scale in scales)
            {
                var ip = scale.ip;
                // Entries whose ip does not parse as an address are left out of the list entirely.
                if (!IPAddress.TryParse(ip?.Trim() ?? "", out _)) continue;
                var model = scale.model;
                if (!string.IsNullOrEmpty(model))
                {
                    model = model.ToLower();
                    // Models are lower-cased, and sm80, sm100 and sm110 all become sm110, while
                    // sm110n stays as it is. Any other model adds no suffix, so scales with models
                    // SM80 and none give "A:sm110,B" for addresses A and B.
                    switch (model)
                    {
                        //当前寺冈电子称型号只有sm80、sm110、sm110n，但以前的同步助手的型号为sm80、sm100、sm110，所有这里做一下兼容
                        case "sm80":
                        case "sm100":
                        case "sm110":
                            model = "sm110";
                            break;
                        case "sm110n":
                            model = "sm110n";
                            break;
                        default:
                            model = "";
                            break;
                    }

                    if (!string.IsNullOrEmpty(model)) ip += ":" + model;
                }
                
                if (!string.IsNullOrEmpty(ipStr)) ipStr += ",";
                ipStr += ip;
            }
            return cmdStr + ipStr + " -i \"" + GetSgDir() + "\\" + IMPORT_FILE_NAME + "\" -m \"" + GetSgDir() + "\\" + TEMPLATE_FILE_NAME + "\"";
        }

        private static void GenPluFile(List<SyncProduct> products)
        {
            StreamWriter sw = null;
            FileStream fileStream = null;
            var totalPluList = "";
            try
            {
                var sb = "";
                foreach (var product in products)
                {
                    // ASCII commas in the name are replaced by full-width ones so the name stays a
                    // single CSV field.
                    var proName = product.name?.Replace(",", "，");
                    var bar_code = product.bar_code;
                    var plu = product.plu;
                    var price = product.price;
                    var unit = product.unit_name;
                    var qgp = product.qgp;

                    // 不是GS1-128，跳过
                    if (bar_code.Length != 7) continue;

                    // 没有PLU的，跳过
                    if (string.IsNullOrEmpty(plu)) continue;

                    // Only products with a 7-character bar code and a PLU get here, and the price
                    // is converted to per-kilogram before the 10000 ceiling is checked.
                    var kgPrice = priceOfKg(price, unit);

                    //价格太高的，跳过
                    if (DecimalUtils.Parse(kgPrice) >= 10000) continue;

                    try
                    {
                        // Shelf life over 999 is written as 999, and text that is not an integer
                        // leaves the field empty.
                        var qgpDays = int.Parse(qgp);
                        if (qgpDays > 999) qgp = "999";
                    }
                    catch (Exception)
                    {
                        qgp = "";
                    }

                    totalPluList += plu + ",";
                    // Bar code "2112345" gives product type "21" and code "12345".
                    var productType = bar_code.Substring(0, 2);
                    var lfCode = bar_code.Substring(2, 5);
                    var wgUnit = weightCode(unit);
                    var lineStr = $"{plu},{lfCode},{proName},,,,{kgPrice},{wgUnit},{productType},5,{qgp},,0,17,997,,,,,,,,,,,,,,1,EAN\r\n";
                    sb += lineStr;
                }

                var file = GetSgDir() + "/" + IMPORT_FILE_NAME;
                if (!File.Exists(file))
                {
                    fileStream = File.Create(file);
                }

                if (fileStream == null)
                {
                    fileStream = File.OpenWrite(file);
                }

                if (!fileStream.CanWrite)
                {
                    throw new Exception("plu文件:" + file + " 不可读写，请检查权限");
                }

                // File.OpenWrite keeps the existing contents, so the stream is rewound and
                // truncated to length 0 before writing; otherwise a shorter list would leave old
                // trailing rows.
                fileStream.Seek(0, SeekOrigin.Begin);

                fileStream.SetLength(0);
                //在写入之前要对其进行设置

                sw = new StreamWriter(fileStream, Encoding.GetEncoding("gbk"));
                sw.Write(sb);
            }
            catch (Exception exception)
            {
                // Errors are logged and rethrown, so import() does not run the tool on an old file.
                LogHelper.Info(exception.Message);
                throw;
            }
            finally
            {
                sw?.Flush();
                sw?.Close();
                fileStream?.Close();
            }
        }

        /// <summary>
        ///     重量代码
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        private static int weightCode(string unit)
        {
            var ks = new[] { "kg", "KG", "Kg", "kG", "千克", "公斤", "斤", "500g", "g", "G", "克", "两" };
            return ks.Contains(unit) ? 0 : 1;
        }

        private static string priceOfKg(string price, string unit)
        {
            // Uses the same per-kilogram factors as ComUtils.getDoublePriceOfKg, so 10 per 斤 gives
            // 20, and returns the text DecimalUtils.Trim2Str produces with argument 2.
            double doublePrice = 0;
            switch (unit)
            {
                case "kg":
                case "KG":
                case "Kg":
                case "kG":
                case "千克":
                case "公斤":
                    doublePrice = double.Parse(price);
                    break;
                case "斤":
                case "500g":
                    doublePrice = double.Parse(price) * 2;
                    break;
                case "g":
                case "G":
                case "克":
                    doublePrice = double.Parse(price) * 1000;
                    break;
                case "两":
                    doublePrice = double.Parse(price) * 20;
                    break;
                default:
                    doublePrice = double.Parse(price);
                    break;
            }

            return DecimalUtils.Trim2Str(doublePrice, 2);
        }

        /// <summary>
        /// 取得寺冈同步BAT脚本所在目录
        /// </summary>
        private static string GetSgDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory + @"sync_scale\extend\sg";
        }
    }
}
