/*
 * Builds a hardware-based device serial and answers a few host questions. getSN joins the CPU id,
 * BIOS serial and disk serial read through WMI, hashes the result with MD5, keeps "WDS" plus the
 * first 12 hex characters in upper case, and caches it in a static field. The WMI getters swallow
 * errors and return empty strings, so the serial is still produced when some or all of them fail.
 * The other helpers check the Windows version, read a network adapter's MAC address, look for a
 * marker directory, and read the .NET 4.x Release registry value; the directory and registry
 * answers are cached after the first call.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace Ride.util {
    public static class DeviceUtils {
        private const String subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";

        /// <summary>
        /// Cached serial; an empty string means getSN has not computed it yet, so later calls
        /// return it without querying WMI again.
        /// </summary>
        private static string sSN = "";

        private static readonly List<string> blackSnList = new List<string>() {
            "WDS470D5FDA", "WDSF82677DF", "WDS781E5E24"
        };

        /// <summary>
        /// Null means the registry has not been checked yet; after the check it holds "true" or
        /// "false".
        /// </summary>
        private static String IsNetFramework45;

        #region 获取序列号

        public static String getSN() {
            if (!String.IsNullOrEmpty(sSN)) {
                return sSN;
            }

            // The order CPU, BIOS, disk is part of the hash input, so reordering these lines
            // changes every device's serial.
            String info = GetCpuId();
            info += GetBIOSSerialNumber();
            info += GetHardDiskID();
            String encode = EncryptUtils.MD5(info);
            // A normal MD5 result is 32 hex characters, giving "WDS" plus 12 characters (15 in
            // all). If hashing throws, MD5 returns the raw joined text, which gets the prefix only
            // when it is longer than 12 characters.
            if (encode.Length > 12) {
                encode = "WDS" + encode.Substring(0, 12);
            }

            return sSN = encode.ToUpper();
        }

        #endregion

        #region 是否windows7系统

        public static bool IsWin7() {
            var osInfo = Environment.OSVersion;
            // Windows 7 reports NT version 6.1; Windows Server 2008 R2 reports the same numbers,
            // so it also passes this check.
            return osInfo.Platform == PlatformID.Win32NT &&
                   osInfo.Version.Major == 6 &&
                   osInfo.Version.Minor == 1;
        }

        #endregion

        #region 获取网卡信息(mac)

        /// <summary>
        /// 获取网卡信息(mac)
        /// </summary>
        /// <param name="hardWareName">硬件名称(Realtek PCIe GBE Family Controller)</param>
        /// <returns></returns>
        public static String GetMacAddress(String hardWareName = "") {
            try {
                var interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var item in interfaces) {
                    // With no name, the first interface in enumeration order wins. The match is on
                    // NetworkInterface.Name, and PhysicalAddress.ToString gives hex digits with no
                    // separators, such as "001A2B3C4D5E".
                    if (String.IsNullOrEmpty(hardWareName) || hardWareName.Equals(item.Name)) {
                        return item.GetPhysicalAddress().ToString();
                    }
                }
            } catch (Exception) {
            }

            // Reached when no interface matches or enumeration throws.
            return "";
        }

        #endregion

        #region 是否托利多设备

        /// <summary>
        /// Tri-state cache: 0 means not checked yet, 1 means the directory exists, 2 means it does
        /// not. The check and the log line therefore happen only once.
        /// </summary>
        private static int isTld = 0;

        public static bool IsTldDevice() {
            if (isTld == 0) {
                isTld = System.IO.Directory.Exists(@"C:\iSmartSystem") ? 1 : 2;
                LogHelper.Info($"判断是否托利多设备:{isTld}");
            }

            return isTld == 1;
        }

        #endregion

        #region 获取CPU序列号

        public static String GetCpuId() {
            String id = "";
            try {
                // Only the first processor's ProcessorId is used; a missing property makes
                // ToString throw, and the catch leaves the id empty.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                foreach (ManagementObject mo in searcher.Get()) {
                    id = mo["ProcessorId"].ToString();
                    break;
                }
            } catch (Exception) {
            }

            return id;
        }

        #endregion

        #region  .net framework 版本 4.5.0

        public static Boolean NetFramework45() {
            if (IsNetFramework45 == null) {
                // Reads the 32-bit registry view of HKLM. A Release value under v4\Full counts as
                // 4.5 or later; registry exceptions are not caught here.
                using (RegistryKey ndpKey =
                    RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(subkey)) {
                    IsNetFramework45 = ndpKey != null && ndpKey.GetValue("Release") != null ? "true" : "false";
                }
            }

            return !String.IsNullOrEmpty(IsNetFramework45) && IsNetFramework45.Equals("true");
        }

        #endregion

        #region 获取硬盘序列号

        public static String GetHardDiskID() {
            try {
                // Only IDE and SCSI drives are queried. The first non-empty trimmed serial wins,
                // and the result is empty when every drive lacks one.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType='IDE' OR InterfaceType='SCSI'");
                String HardDiskID = String.Empty;
                foreach (var managementBaseObject in searcher.Get()) {
                    var wmi_HD = (ManagementObject)managementBaseObject;
                    HardDiskID = wmi_HD["SerialNumber"].ToString().Trim();
                    if (!String.IsNullOrEmpty(HardDiskID)) {
                        break;
                    }
                }

                return HardDiskID;
            } catch {
            }

            return String.Empty;
        }

        #endregion

        /// <summary>
        /// Thresholds are tested from highest to lowest, so the first one reached applies; for
        /// example 394802 gives "4.6.2" and 378388 falls through to the final message.
        /// </summary>
        public static string CheckFor45PlusVersion(int releaseKey) {
            if (releaseKey >= 528040)
                return "4.8 or later";
            if (releaseKey >= 461808)
                return "4.7.2";
            if (releaseKey >= 461308)
                return "4.7.1";
            if (releaseKey >= 460798)
                return "4.7";
            if (releaseKey >= 394802)
                return "4.6.2";
            if (releaseKey >= 394254)
                return "4.6.1";
            if (releaseKey >= 393295)
                return "4.6";
            if (releaseKey >= 379893)
                return "4.5.2";
            if (releaseKey >= 378675)
                return "4.5.1";
            if (releaseKey >= 378389)
                return "4.5";
            return "No 4.5 or later version detected";
        }

        public static String GetBIOSSerialNumber() {
            try {
                // Only the first Win32_BIOS entry is read.
                ManagementObjectSearcher wmisearch = new ManagementObjectSearcher("Select * From Win32_BIOS");
                String sNum = "";
                foreach (ManagementObject wmi in wmisearch.Get()) {
                    sNum = wmi.GetPropertyValue("SerialNumber").ToString().Trim();
                    break;
                }

                return sNum;
            } catch {
                return "";
            }
        }
    }
}
