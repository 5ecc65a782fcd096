using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Ride.module.product.model;
using Ride.util;

namespace Ride.sync_scale
{
    /// <summary>
    /// 顶尖条码秤同步. Writes the PLUs into a tab-separated file and hands it to the vendor SDK as
    /// one download task, then waits for the task to finish. The SDK's entry points and the file's
    /// columns are assumed, unchecked against the vendor's documentation.
    /// </summary>
    public class AclasApi
    {
        private const string DLL_PATH = "sync_scale\\extend\\aclas\\AclasSDK.dll";

        private const uint PORT = 5002;
        private const uint PROTOCOL_TYPE_NONE = 0;   //由SDK识别协议
        private const uint PROC_TYPE_DOWN = 0;       //下发
        private const uint DATA_TYPE_PLU = 0;        //PLU
        private const uint ERR_SUCCESS = 0;
        private const uint ERR_PROCING = 1;          //处理中

        public delegate void TASSDKOnTaskEvent(uint errorCode, uint index, uint total, IntPtr userData);

        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern bool AclasSDK_Initialize(IntPtr adjunct);

        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern void AclasSDK_Finalize();

        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern bool AclasSDK_GetDevicesInfo(uint addr, uint port, uint protocolType,
            ref TASSDKDeviceInfo deviceInfo);

        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr AclasSDK_ExecTaskA(uint addr, uint port, uint protocolType, uint procType,
            uint dataType, string fileName, TASSDKOnTaskEvent onTaskEvent, IntPtr userData);

        [DllImport(DLL_PATH, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int AclasSDK_WaitForTask(IntPtr handle);

        /// <summary>
        /// Kept in a field so the SDK's callback stays alive while the task runs.
        /// </summary>
        private TASSDKOnTaskEvent _onTaskEvent;

        private uint _lastError = ERR_SUCCESS;

        /// <summary>
        /// Items whose bar_code is shorter than 7 characters, or whose PLU (or, without one,
        /// characters 2..6 of bar_code) is not a number, are left out and reported as failed.
        /// </summary>
        public ImportResult importProduct(SyncScale scale, List<SyncProduct> prolist)
        {
            var result = new ImportResult { succCount = 0, failCount = 0, failInfo = "" };
            if (string.IsNullOrEmpty(scale.ip)) throw new Exception("ip不能为空");
            if (prolist.Count == 0) throw new Exception("商品列表不能为空");

            var failBarCode = "";
            var sb = new StringBuilder("ID\tItemCode\tDepartmentID\tName1\tPrice\tUnitID\tFreshnessDate\r\n");
            var count = 0;
            foreach (var product in prolist)
            {
                var lfCode = product.plu;
                if (string.IsNullOrEmpty(lfCode)) lfCode = product.bar_code?.Length >= 7 ? product.bar_code.Substring(2, 5) : "";
                if (!(product.bar_code?.Length >= 7) || !int.TryParse(lfCode, out var pluNo))
                {
                    failBarCode += product.bar_code + ",";
                    result.failCount++;
                    continue;
                }

                // 4 is kg and 10 is a piece on the scale.
                var unitId = ComUtils.getUnit(product.unit_name) == "0" ? 4 : 10;
                var name = (product.name ?? "").Replace("\t", " ");
                sb.Append(pluNo).Append('\t')
                    .Append(product.bar_code.Substring(2, 5)).Append('\t')
                    .Append(ComUtils.getDepId(product)).Append('\t')
                    .Append(name).Append('\t')
                    .Append(ComUtils.getProPriceToKg(product)).Append('\t')
                    .Append(unitId).Append('\t')
                    .Append(ComUtils.GetQgp(product.qgp)).Append("\r\n");
                count++;
            }

            var dir = ComUtils.getCurrPath() + "sync_scale\\extend\\aclas_" + scale.id;
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            var pluFile = dir + "\\plu.txt";
            File.WriteAllText(pluFile, sb.ToString(), Encoding.UTF8);

            var addr = BitConverter.ToUInt32(IPAddress.Parse(scale.ip).GetAddressBytes(), 0);
            if (!AclasSDK_Initialize(IntPtr.Zero)) throw new Exception("顶尖传称组件初始化失败");
            try
            {
                var info = new TASSDKDeviceInfo();
                if (!AclasSDK_GetDevicesInfo(addr, PORT, PROTOCOL_TYPE_NONE, ref info))
                    throw new Exception("无法连接电子秤，请核实ip地址是否正确，或者电子秤是否开机");

                _lastError = ERR_SUCCESS;
                _onTaskEvent = OnTaskEvent;
                var handle = AclasSDK_ExecTaskA(addr, info.Port, info.ProtocolType, PROC_TYPE_DOWN, DATA_TYPE_PLU,
                    pluFile, _onTaskEvent, IntPtr.Zero);
                AclasSDK_WaitForTask(handle);
            }
            finally
            {
                AclasSDK_Finalize();
            }

            if (_lastError != ERR_SUCCESS)
            {
                // The whole task failed, so none of the written items is counted as sent.
                result.failCount += count;
                result.failInfo = "顶尖传称失败，错误码：" + _lastError;
                LogHelper.Info(result.failInfo);
                return result;
            }

            result.succCount = count;
            scale.succCount = count;
            if (failBarCode != "") result.failInfo = "顶尖-编码错误 bar_code:" + failBarCode;
            LogHelper.Info($"顶尖传称完成，成功：{count} 失败：{result.failCount}");
            return result;
        }

        private void OnTaskEvent(uint errorCode, uint index, uint total, IntPtr userData)
        {
            if (errorCode == ERR_PROCING) return;
            _lastError = errorCode;
            LogHelper.Info($"顶尖传称任务结束：{errorCode} {index}/{total}");
        }
    }
}
