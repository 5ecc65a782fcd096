/*
 * Device record laid out for native interop: a struct without a layout attribute defaults to
 * sequential layout, so the fields' order is the order in which the marshaller copies them. Only
 * the protocol type, IPv4 address and port are public. Nothing in the struct reads or sets the
 * private fields, so their values come only from marshaling. Reordering, retyping or resizing any
 * field shifts the offset of every later field.
 */
using System;
using System.Runtime.InteropServices;

namespace Ride.sync_scale
{
    /// <summary>
    /// 设备信息
    /// </summary> 
    public struct TASSDKDeviceInfo
    {
        // 协议类型
        public UInt32 ProtocolType;
        // 地址(32位IPV4)
        public UInt32 Addr;
        // 端口
        public UInt32 Port;
        /// <summary>
        /// ByValArray with SizeConst 16 makes the marshaller copy exactly 16 bytes in place rather
        /// than a pointer, and the 177-byte Adjunct block at the end works the same way.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private byte[] Name;
        // 电子秤幻影ID
        private UInt32 ID;
        // 版本号
        private UInt32 Version;
        // 地区
        private Byte Country;
        // 部门ID
        private Byte DepartmentID;
        // 按键样式
        private Byte KeyType;
        // 打印机型号
        private UInt64 PrinterDot;
        // 打印机支持
        private Int64 PrnStartDate;
        // 标签纸张类型
        private UInt32 LabelPage;
        // 打印机编号
        private UInt32 PrinterNo;
        // PLU存储数
        private UInt16 PLUStorage;
        // 快捷键存储数
        private UInt16 HotKeyCount;
        // 营养成分存储数
        private UInt16 NutritionStorage;
        // 优惠机能存储数
        private UInt16 DiscountStorage;
        // 备注1
        private UInt16 Note1Storage;
        // 备注2
        private UInt16 Note2Storage;
        // 备注3
        private UInt16 Note3Storage;
        // 备注4
        private UInt16 Note4Storage;
        // 预留字段
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 177)]
        private byte[] Adjunct;
    };
}
