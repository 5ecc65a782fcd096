/*
 * Pushes a product list to a scale through the native MTScaleAPI.dll. It writes four XML files
 * into a folder for each scale and asks the library to run the task they describe. The task file
 * points at the device file, the device file at the command file, and the command file at the PLU
 * file, so importProduct writes all four before ExecuteTask starts the task without waiting and
 * polls its status every 200 ms. After the task ends, the result file supplies a return code and
 * counts, which fill the ImportResult and the scale. The fields _scale and _prolistCount are set
 * at the start of importProduct because GetParentPath and progress reporting read them later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using Ride.module.product.model;
using Ride.util;

namespace Ride.sync_scale
{
    class ToledoApi
    {
        // 托利多基础对象
        private SyncScale _scale;

        // 发送商品数量
        private int _prolistCount;

        //托利多同步（需要加载MTScaleAPI.dll动态链接库）
        [DllImport("sync_scale\\extend\\toledo\\MTScaleAPI.dll", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool ExecuteTaskInFile(string szTaskID, string szInputFile, string szOutputFile,
            bool bSynch);

        /// <summary>
        /// ExecuteTask copies the returned ANSI string into a managed string, then hands the
        /// pointer back to Free.
        /// </summary>
        [DllImport("sync_scale\\extend\\toledo\\MTScaleAPI.dll", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr QueryTask(string szInput);

        [DllImport("sync_scale\\extend\\toledo\\MTScaleAPI.dll", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern void Free(IntPtr p);

        /// <summary>
        /// All file paths are built from the process's current working directory, not the
        /// executable's folder, so the working directory decides where the XML files are written
        /// and read.
        /// </summary>
        private static string getCurrPath()
        {
            return Directory.GetCurrentDirectory();
        }

        public ImportResult importProduct(SyncScale scale, List<SyncProduct> prolist,
            SyncProgressAction syncProgressAction = null)
        {
            // Counts start at zero and failInfo starts empty. ExecuteTask overwrites the counts
            // from the result file, and validation or task failures are reported by throwing
            // rather than through failInfo.
            ImportResult result = new ImportResult { succCount = 0, failCount = 0, failInfo = "" };
            if (scale.ip == "")
                throw new Exception("ip不能为空");
            _prolistCount = prolist.Count;
            // _scale must be set before GetParentPath is first called, because the folder name
            // ends with the scale id.
            _scale = scale;
            var binPath = getCurrPath() + "\\" + GetParentPath();
            //写入任务配置文件
            if (!Directory.Exists(binPath))
                Directory.CreateDirectory(binPath);
            // The task id is the scale id followed by a 14-digit yyyyMMddHHmmss stamp, so each run
            // has its own id.
            string taskId = scale.id + DateTime.Now.ToString("yyyyMMddHHmmss");
            // This check runs after the output folder has been created, so an empty list still
            // leaves the folder in place.
            if (prolist.Count == 0)
                throw new Exception("商品列表不能为空");
            // 解析IP和端口
            string PORT = "3001";
            string IP = scale.ip;
            // An ip such as host:4001 splits into address host and port 4001. Without a colon the
            // port stays 3001.
            if (scale.ip.Contains(":"))
            {
                string[] t = scale.ip.Split(':');
                IP = t[0];
                PORT = t[1];
            }
			
			LogHelper.Info("托利多---------------------------------------IP：" + IP);

            // The task file is written before the model check, so a scale with an empty model
            // throws after that file is already on disk.
            this.TaskXml(taskId);
            if (scale.model == "")
                throw new Exception("托利多电子秤型号不能为空");
            DeviceXml(IP, PORT, scale.model);
            this.CmdXml();
            // PluXml throws on the first product with a bad barcode, before the PLU file is
            // written, so no task is started in that case.
            PluXml(prolist);
            // ExecuteTask fills the counts into the same result object that is returned here.
            this.ExecuteTask(taskId, result, scale, syncProgressAction);
            return result;
        }

        // 命令文件配置
        private void CmdXml()
        {
            // The command names lorsalia_toledo_plu.xml, the file PluXml writes, as its data file,
            // with an Update control and ClearData set to false.
            var xmlStr =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<Commands>\r\n <Command>\r\n  <CommandID>TestCommandID</CommandID>\r\n  <CommandText>Item</CommandText>\r\n  <Control>Update</Control>\r\n  <DataFile>lorsalia_toledo_plu.xml</DataFile>\r\n  <ClearData>false</ClearData>\r\n </Command>\r\n</Commands>\r\n";
            Ride.util.LogHelper.Info("---------------------------------------CmdXml：" + xmlStr);
            File.WriteAllText(getCurrPath() + "\\" + GetParentPath() + "\\lorsalia_toledo_cmd.xml", xmlStr);
        }

        // 首先需要写入任务配置文件
        private void TaskXml(string taskId)
        {
            // The task file names lorsalia_toledo_device.xml as its data file and carries taskId,
            // which ExecuteTask later uses when querying status.
            var xmlStr =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<MTTask>\r\n <TaskID>" + taskId +
                "</TaskID>\r\n <TaskType>0</TaskType>\r\n <TaskAction>123</TaskAction>\r\n <DataFile>lorsalia_toledo_device.xml</DataFile>\r\n</MTTask>\r\n     ";
            Ride.util.LogHelper.Info("---------------------------------------TaskXml：" + xmlStr);
            File.WriteAllText(getCurrPath() + "\\" + GetParentPath() + "\\lorsalia_toledo_task.xml", xmlStr);
        }

        //设备信息配置
        private void DeviceXml(string ip, string port, string model)
        {
            // Describes one network scale with the given model, address and port, and links it to
            // the command file written by CmdXml.
            var xmlStr =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<Devices>\r\n <Scale>\r\n  <DeviceID>1</DeviceID>\r\n  <ScaleNo>1</ScaleNo>\r\n  <ScaleType>" +
                model +
                "</ScaleType>\r\n  <ConnectType>Network</ConnectType>\r\n  <ConnectParams>\r\n   <NetworkParams Address=\"" +
                ip + "\" Port=\"" + port +
                "\"/>\r\n  </ConnectParams>\r\n  <DecimalDigits>2</DecimalDigits>\r\n  <Enabled>true</Enabled>\r\n  <DataFile>lorsalia_toledo_cmd.xml</DataFile>\r\n </Scale>\r\n</Devices>\r\n";
            Ride.util.LogHelper.Info("---------------------------------------DeviceXml：" + xmlStr);
            File.WriteAllText(getCurrPath() + "\\" + GetParentPath() + "\\lorsalia_toledo_device.xml", xmlStr);
        }


        // 结果处理
        private void ExecuteTask(string taskId, ImportResult result, SyncScale scale,
            SyncProgressAction syncProgressAction = null)
        {
            var binPath = getCurrPath();
            // The last argument, false, starts the task without waiting for it to finish. A false
            // return is reported with a message asking to check that the scale service is
            // installed.
            var isSucc = ExecuteTaskInFile(taskId, binPath + "\\" + GetParentPath() + "\\lorsalia_toledo_task.xml",
                binPath + "\\" + GetParentPath() + "\\lorsalia_toledo_task_result.xml", false);
            if (!isSucc)
            {
                throw new Exception("请确认已安装托利多ScaleKey服务");
            }

            // The query reuses taskId, so each poll asks about the task that was just started.
            var task_query_xml = "<MTTask><TaskID>" + taskId + "</TaskID><TaskType>98</TaskType></MTTask>";
            int count = 0;
            while (true)
            {
                // 如果超过一定次数(每次200ms)跳出循环
                if (count > 1200) throw new Exception("托利多任务执行超时");
                try
                {
                    Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

                count++;
                var ptr = QueryTask(task_query_xml);
                // The string is copied before Free releases the native buffer, so these two calls
                // must stay in this order.
                var str = Marshal.PtrToStringAnsi(ptr);
                Free(ptr);
                var query_task = new XmlDocument();
                query_task.LoadXml(str);
                var query_taskResult = query_task.SelectSingleNode("MTTaskResult");
                var queryTask = query_taskResult?.SelectSingleNode("TaskStatus");
                // A reply without MTTaskResult/TaskStatus is treated as not ready yet, and the
                // loop polls again.
                if (queryTask == null)
                {
                    continue;
                }
                var status = queryTask.InnerText;
	            if (syncProgressAction != null) {
		            if (status.Equals("Executing", StringComparison.OrdinalIgnoreCase)) {
			            var percentTask = query_taskResult.SelectSingleNode("ProcessPercent");
			            if (percentTask != null) {
				            try {
					            // ProcessPercent is turned into an item count; for example, 40
					            // percent of 250 products reports 100 succeeded, 0 failed, out of
					            // 250. A value that fails to parse is only printed to the console.
					            var percent = float.Parse(percentTask.InnerText);
					            syncProgressAction.Invoke((int)((percent / 100) * _prolistCount), 0, _prolistCount);
				            }
				            catch (Exception ex) {
					            Console.WriteLine(ex);
				            }
			            }
		            }
	            }
                // Both Complete and Error end polling. Success or failure is then decided from the
                // result file, not from this status.
                if (status.Equals("Complete", StringComparison.OrdinalIgnoreCase) ||
                    status.Equals("Error", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
            }

			// 获取结果文件
			LogHelper.Info("---binPath=" + binPath);
            var doc = new XmlDocument();
            doc.Load(binPath + "\\" + GetParentPath() + "\\lorsalia_toledo_task_result.xml");
			var returnCode = doc.SelectSingleNode("MTTaskResult/ReturnCode");
            LogHelper.Info("---托利多执行完成returnCode=" + JsonUtils.ToJson(returnCode));
            // A missing ReturnCode node does not throw. Only a code other than OK throws, with the
            // file's ErrorMessage appended.
            if (returnCode != null && returnCode.InnerText != "OK")
            {
                LogHelper.Info("---托利多执行完成---结果：传称失败");
				var ErrorMessage = doc?.SelectSingleNode("MTTaskResult/ErrorMessage");
                throw new Exception("操作失败:" + ErrorMessage?.InnerText);
            }
            // SelectSingleNode returns the first match, so only the first ScaleResult's first
            // CommandResult is counted.
            var succTask = doc.SelectSingleNode("MTTaskResult/ScaleResults/ScaleResult/CommandResults/CommandResult/Succeeded");
            var totalTask = doc.SelectSingleNode("MTTaskResult/ScaleResults/ScaleResult/CommandResults/CommandResult/Total");
            var failedTask = doc.SelectSingleNode("MTTaskResult/ScaleResults/ScaleResult/CommandResults/CommandResult/Failed");
            var succResult = 0;
            var totalResult = 0;
            var failedResult = 0;
            try
            {
                // Missing nodes count as 0. If one value fails to parse, it and the ones after it
                // stay 0, while earlier ones keep their parsed values.
                succResult = int.Parse(succTask?.InnerText ?? "0");
                totalResult = int.Parse(totalTask?.InnerText ?? "0");
                failedResult = int.Parse(failedTask?.InnerText ?? "0");
            }
            catch (Exception e)
            {
                LogHelper.Info("exception:" + e.Message);
            }

            result.succCount = succResult;
            result.failCount = failedResult;
            scale.succCount = succResult;
			// The final progress call reports the figures from the scale's result file, not the
			// estimate made during polling.
			syncProgressAction?.Invoke(succResult, failedResult, totalResult);
            LogHelper.Info("---------------------------------------succ：" + succTask + "  -----------succCount：" +
                           result.succCount);
            LogHelper.Info("---托利多执行完成----");
        }

        // 生成商品配置文件
        private int PluXml(System.Collections.Generic.IEnumerable<SyncProduct> prolist)
        {
            // Builds the whole PLU document as one string and writes it only after every product
            // has passed the barcode check.
            var succCount = 0;
            string pluXmlStr = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Data>";
            var nowTime = DateTime.Now.ToString(("yyyy-MM-dd HH:mm:ss"));
            foreach (var pro in prolist)
            {
                // Every barcode must be exactly 7 characters long, and the first bad one aborts
                // the whole sync.
                if (pro?.bar_code == "" || pro?.bar_code.Length != 7)
                    throw new Exception(pro?.name + "条码数据格式错误");
                var productPrice = pro.price;
                if (pro.promotion_price != null)
                {
                    // The promotion price applies only strictly between start and end time. The
                    // comparison is ordinal on strings, so it follows time order only when the
                    // stored times use the same yyyy-MM-dd HH:mm:ss layout as nowTime.
                    if (string.Compare(nowTime, pro.promotion_start_time, StringComparison.Ordinal) > 0 &&
                        string.Compare(nowTime, pro.promotion_end_time, StringComparison.Ordinal) < 0)
                    {
                        productPrice = pro.promotion_price;
                    }
                }

                var validDatetime = pro.qgp;
                var printFlag = "false";
                // An empty shelf life, or one containing a dot, becomes 0 with printing off. Any
                // other value except 0 turns printing on, and 天 is stripped afterwards; for
                // example, 7天 becomes 7 with printing on, and 1.5 becomes 0 with printing off.
                if (string.IsNullOrEmpty(validDatetime))
                {
                    validDatetime = "0";
                }
                else if (!(validDatetime.IndexOf(".", StringComparison.Ordinal) == -1))
                {
                    validDatetime = "0";
                }
                else if (validDatetime != "0")
                {
                    printFlag = "true";
                }

                validDatetime = validDatetime.Replace("天", "");

                var unit = "PCS";
                // The four KG spellings, 公斤 and 千克 map to KGM; 斤 and 500g map to 500g; g, G and 克
                // map to GRM. Any other unit name, null included, stays PCS.
                switch (pro.unit_name)
                {
                    case "KG":
                    case "kg":
                    case "Kg":
                    case "kG":
                    case "公斤":
                    case "千克":
                        unit = "KGM";
                        break;
                    case "斤":
                    case "500g":
                        unit = "500g";
                        break;
                    case "g":
                    case "G":
                    case "克":
                        unit = "GRM";
                        break;
                    default:
                        break;
                }

				string plu = pro.plu;
				// Without a stored PLU, one is taken from the barcode by dropping its first two
				// characters and then any leading zeros; for example, 2000123 gives 123.
				if (plu == "") plu = pro.bar_code.Substring(2).TrimStart('0');

				string itemName = pro.name;
				// 因为秤中的item不允许有特殊符号，所以把&换成-
				itemName = itemName.Replace("&", "-");
                // BarcodeID is the barcode's first character, for example 2 for 2000123. The
                // SellBy offset carries the shelf-life days and print flag computed above.
                var pluStr =
                    "<Item><PLU>" + plu +
                    "</PLU><DepartmentID>0</DepartmentID>\r\n  <AlternativeItemIDs>\r\n   <AlternativeItemID>" + pro.bar_code +
                    "</AlternativeItemID>\r\n  </AlternativeItemIDs>\r\n  <Descriptions>\r\n   <Description ID=\"0\" Language=\"zho\" Type=\"ItemName\" Index=\"0\">" +
                    itemName +
                    "</Description>\r\n   <Description ID=\"1\" Language=\"zho\" Type=\"ExtraText\" Index=\"0\"></Description>\r\n  </Descriptions>\r\n  <CategoryIDs>\r\n   <CategoryID>0</CategoryID>\r\n  </CategoryIDs>\r\n  <ItemGroupID>1</ItemGroupID>\r\n  <Tares>\r\n   <TareID>1</TareID>\r\n  </Tares>\r\n  <ItemPrices>\r\n   <ItemPrice Index=\"0\" UnitOfMeasureCode=\"" +
                    unit +
                    "\" PriceOverrideFlag=\"true\" DiscountFlag=\"true\" Quantity=\"0\" Currency=\"CNY\">" + productPrice +
                    "</ItemPrice>\r\n  </ItemPrices>\r\n  <Taxes>\r\n   <TaxRuleID>1</TaxRuleID>\r\n  </Taxes>\r\n  <Dates>\r\n    <DateOffset Type=\"BestBefore\" UnitOfOffset=\"day\" PrintFormat=\"YYMMDD\" PrintEnabled=\"true\">0</DateOffset>\r\n    <DateOffset Type=\"SellBy\" UnitOfOffset=\"day\" PrintFormat=\"Days\" PrintEnabled=\"" +
                    printFlag + "\">" + validDatetime +
                    "</DateOffset>\r\n    <DateOffset Type=\"PackedDate\" UnitOfOffset=\"day\" PrintFormat=\"YYMMDD\" PrintEnabled=\"true\">0</DateOffset>\r\n  </Dates>\r\n  <TraceabilityFlag>false</TraceabilityFlag>\r\n  <LabelFormats>\r\n   <LabelFormatID Index=\"0\">0</LabelFormatID>\r\n   <LabelFormatID Index=\"1\">1</LabelFormatID>\r\n  </LabelFormats>\r\n  <Barcodes>\r\n   <BarcodeID>" +
                    pro.bar_code.Substring(0, 1) +
                    "</BarcodeID>\r\n  </Barcodes>\r\n  <FixedQuantity UnitOfMeasureCode=\"KGM\">10</FixedQuantity>\r\n </Item>\r\n";
                pluXmlStr = pluXmlStr + pluStr;
                succCount++;
            }

            pluXmlStr = pluXmlStr + "</Data>";

            File.WriteAllText(getCurrPath() + "\\" + GetParentPath() + "\\lorsalia_toledo_plu.xml", pluXmlStr);
            return succCount;
        }

        // 输出文件目录
        private string GetParentPath()
        {
            // Each scale id gets its own folder, so syncs to different scales do not overwrite
            // each other's XML files.
            return "sync_scale\\extend\\toledo_" + _scale.id;
        }
    }
}
