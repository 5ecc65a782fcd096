/*
 * Paged reply of stock-count orders. result holds total, per_page, current_page and last_page as
 * ints, plus the page's rows in data. Each InventoryOrder keeps every value as a string, codes
 * such as status, type, source and diff_order and amounts such as document_amount and
 * gain_loss_amount alike, so comparisons are on text and arithmetic needs parsing first.
 */
using Ride.net.Result;
using System.Collections.Generic;


namespace Ride.net.result
{
    public class GetInventoryOrderListResult : BaseResult
    {

        public InventoryOrderList result { get; set; }
    }

    public class InventoryOrderList
    {
        public int total { get; set; }
        public int per_page { get; set; }
        public int current_page { get; set; }
        public int last_page { get; set; }
        public List<InventoryOrder> data { get; set; }
    }

    public class InventoryOrder
    {
        public string id { get; set; }
        public string company_id { get; set; }
        public string shop_id { get; set; }
        public string no { get; set; }
        public string document_amount { get; set; }
        public string type { get; set; }
        public string stock_update_type { get; set; }
        public string warehouse_id { get; set; }
        public string op_user_id { get; set; }  //操作员 ID
        public string op_user_name { get; set; }//操作员名称
        
        //0：已保存 Saved ，1：正在盘点 Checking， 2：已完成 Checked，3：已入库 InStorage ，4：入库中 Spare
        public string status { get; set; }       
        /// <summary>
        /// check_time, like create_time, is a string with no date parsing here.
        /// </summary>
        public string check_time { get; set; }
        public string check_user_id { get; set; }   //审核盘点单人
        public string check_user_name { get; set; }
        public string reason { get; set; }     //库存变更原因
        public string remark { get; set; }     //库存变更备注
        public string range { get; set; }     //库存变更类型

        public string left_num { get; set; }    //小于
        public string warn_left { get; set; }   //库存预警
        public string leak_clear_zero { get; set; } //漏盘商品清零
        public string source { get; set; }   //0-盘点新增 1-商品资料新增
        public string diff_order { get; set; }   //是否是异常订单
        public string create_time { get; set; }
        public string detail_count { get; set; }
        /// <summary>
        /// gain_loss, gain_loss_amount and pd_amount are text; sum or compare them only after
        /// parsing.
        /// </summary>
        public string gain_loss { get; set; }       //订单盘亏数量
        public string gain_loss_amount { get; set; }   //订单盘亏数量金额
        public string pd_amount { get; set; }       //订单盘点数量金额
        public string pre_to_pss { get; set; }      //同步状态
        public string shop_name { get; set; }
    }
}
