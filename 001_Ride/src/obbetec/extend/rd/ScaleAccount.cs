using System;
using System.Runtime.InteropServices;

namespace obbetec.extend.rd
{
    /// <summary>
    /// Pack = 1 removes padding, so each field starts directly after the one before it in the
    /// native record.
    /// </summary>
    [StructLayoutAttribute(LayoutKind.Sequential, Pack = 1,CharSet =CharSet.Ansi)]
    public struct ScaleAccount{
        /// <summary>
        /// 帐号
        /// </summary> 
        public Int32 UserID;
        /// <summary>
        /// A fixed 37-character ANSI field that includes the terminating null, so at most 36
        /// characters are kept.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        public string Name;//name
        
        /// <summary>
        /// 单品
        /// </summary>
        public Int32 LFCode;
        
        /// <summary>
        /// 单价
        /// </summary>
        public Double UnitPrice;
        
        /// <summary>
        /// 单位
        /// </summary>
        public Int32 WeightUnit;
        
        /// <summary>
        /// 总价
        /// </summary>
        public Double TotalPrice;
        
        /// <summary>
        /// 重量
        /// </summary>
        public Double Weight;
        
        /// <summary>
        /// 销售时间
        /// </summary>
        public DateTime SaleTime;
        
        /// <summary>
        /// 折扣
        /// </summary>
        public Int32 Rebate;
        
        /// <summary>
        /// 开机时间
        /// </summary>
        public DateTime OnlineTime;
        
        /// <summary>
        /// 数量
        /// </summary>
        public Int32 Quantity;
    }

}
