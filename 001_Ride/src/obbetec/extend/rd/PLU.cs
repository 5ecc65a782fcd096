using System;
using System.Runtime.InteropServices;

namespace obbetec.extend.rd
{
    /// <summary>
    /// 容大秤 PLU 记录，按驱动要求的顺序和宽度排列，Pack = 1 无填充
    /// </summary>
    [StructLayoutAttribute(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct PLU
    {
        /// <summary>
        /// 商品名称
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        public string Name;

        /// <summary>
        /// 商品编号
        /// </summary>
        public Int32 LFCode;

        /// <summary>
        /// 商品编码
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
        public string Code;

        /// <summary>
        /// 条码类型
        /// </summary>
        public Int32 BarCode;

        /// <summary>
        /// 单价
        /// </summary>
        public Double UnitPrice;

        /// <summary>
        /// 计价单位
        /// </summary>
        public Int32 WeightUnit;

        /// <summary>
        /// 部门
        /// </summary>
        public Int32 Deptment;

        /// <summary>
        /// 皮重
        /// </summary>
        public Double Tare;

        /// <summary>
        /// 保质期
        /// </summary>
        public Int32 ShlefTime;

        /// <summary>
        /// 包装类型
        /// </summary>
        public Int32 PackageType;

        /// <summary>
        /// 包装重量
        /// </summary>
        public Double PackageWeight;

        /// <summary>
        /// 包装误差
        /// </summary>
        public Int32 Tolerance;

        public Byte Message1;
        public Byte Reserved;
        public Int16 Reserved1;
        public Byte Message2;
        public Byte Reserved2;

        /// <summary>
        /// 多标签
        /// </summary>
        public Byte MultiLabel;

        /// <summary>
        /// 折扣
        /// </summary>
        public Byte Rebate;

        /// <summary>
        /// 帐号
        /// </summary>
        public Int32 Account;
    }
}
