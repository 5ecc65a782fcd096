using Newtonsoft.Json;
using Ride.module.product.model;
using System;

namespace Ride.net.result
{
    /// <summary>
    /// Reply shape for one purchase order. Every field is a string as sent, so numbers such as
    /// sum_price and discount_rate must be parsed by the caller.
    /// </summary>
    public class PurchaseOrder
    {
        /// <summary>
        /// 表单单号id
        /// </summary>
        public String id { get; set; }

        /// <summary>
        /// 公司id
        /// </summary>
        public String company_id { get; set; }

        /// <summary>
        /// 门店id
        /// </summary>
        public String shop_id { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public String no { get; set; }

        /// <summary>
        /// 要货时间
        /// </summary>
        public String check_time { get; set; }

        /// <summary>
        /// 制单人id
        /// </summary>
        public String op_user_id { get; set; }

        /// <summary>
        /// 制单人名称
        /// </summary>
        public String op_user_name { get; set; }

        /// <summary>
        /// 审核人id
        /// </summary>
        public String check_user_id { get; set; }

        /// <summary>
        /// 审核人姓名
        /// </summary>
        public String check_user_name { get; set; }

        /// <summary>
        /// 单据状态 00:锁定 01:待审核 02:已审核 03:待入库 06:已入库 07:已完成
        /// </summary>
        public String status { get; set; }

        /// <summary>
        /// 仓储系统入库单生成状态 0为未生成 1为待生成 2为已生成
        /// </summary>
        public String storage_status { get; set; }

        /// <summary>
        /// 订货类型 'warning'预警订货 ,'pre'预订单 ,'assemble'汇总单
        /// </summary>
        public String type { get; set; }

        /// <summary>
        /// 供应商ID
        /// </summary>
        public String supplier_id { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public String supplier_name { get; set; }

        /// <summary>
        /// 收货备注
        /// </summary>
        public String remark { get; set; }

        /// <summary>
        /// Pre-purchase order number. It sits beside supplier_no and quote_no, so keep the three
        /// apart when matching orders.
        /// </summary>
        public String prepurchase_no { get; set; }

        /// <summary>
        /// 供应商单号
        /// </summary>
        public String supplier_no { get; set; }

        /// <summary>
        /// 表单总价
        /// </summary>
        public String sum_price { get; set; }

        /// <summary>
        /// 该采购表单是否参与到达率
        /// </summary>
        public String arrival_rate { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public String create_time { get; set; }

        /// <summary>
        /// 是否结算
        /// </summary>
        public String settle_flag { get; set; }

        /// <summary>
        /// 来源代码
        /// </summary>
        public String source { get; set; }

        /// <summary>
        /// 生鲜数据
        /// </summary>
        public String xpsh_json { get; set; }

        /// <summary>
        /// 折扣类型 product_price按商品原价 cost_price按商品成本价
        /// </summary>
        public String discount_type { get; set; }

        /// <summary>
        /// 整单折扣
        /// </summary>
        public String discount_rate { get; set; }

        /// <summary>
        /// 方普账号序列号
        /// </summary>
        public String quote_num { get; set; }

        /// <summary>
        /// 方普供应商预采单号
        /// </summary>
        public String quote_no { get; set; }

        /// <summary>
        /// 打印时间
        /// </summary>
        public String print_time { get; set; }

        /// <summary>
        /// 采购单创建的时间
        /// </summary>
        public String order_time { get; set; }

        /// <summary>
        /// 报价订单类型 weighting 权重 evenly 平均
        /// </summary>
        public String order_type { get; set; }

        /// <summary>
        /// 是否允许修改
        /// </summary>
        public String allow_flag { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public String shop_name { get; set; }

        /// <summary>
        /// Parameterless constructor so Newtonsoft.Json can create the object before filling its
        /// properties.
        /// </summary>
        public PurchaseOrder()
        {
        }
    }
}
