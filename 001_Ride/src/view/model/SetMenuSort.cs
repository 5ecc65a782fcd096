/*
 * Keeps one menu list per process. The first Get loads the saved list, or builds the defaults if
 * none is saved. Later calls return that same instance without reading storage again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Ride.util;

namespace Ride.view.model
{
    /// <summary>
    /// 触屏功能菜单及其自定义排序，存于 LocalDataKey.QUICK_NEWMENU_LIST_V2。
    /// 未保存过时按触屏主界面（OnClickNewMenu）和 QuickMenuEventHandler 能处理的功能生成，Sort 依次为 1..N
    /// </summary>
    public class SetMenuSort
    {
        private static SetMenuSort sInstance;

        public List<NewMenuItemModel> mListNewMenuItem = new List<NewMenuItemModel>();

        private static readonly string[] DEFAULT_MENU =
        {
            "退货", "会员卡", "购物卡", "更新商品", "单价搜索", "取重", "助记码", "预设商品", "检查更新", "商家后台",
            "重打单", "会员登录", "现金结算", "无码商品", "挂单", "删除商品", "商品查询", "预包装",
            "聚合接单", "历史订单", "交接班", "设置中心", "库存管理", "新增商品", "会员管理", "快速退款", "收款待确认单",
            "次卡销售", "次卡核销", "开钱箱", "价签打印", "价签模版", "条码秤", "积分兑换商品"
        };

        public static SetMenuSort Get()
        {
            if (sInstance != null) return sInstance;
            var saved = LocalData.Get<SetMenuSort>(LocalDataKey.QUICK_NEWMENU_LIST_V2);
            // A saved object whose list is null or empty counts as not saved, and the defaults are
            // built instead.
            if (saved?.mListNewMenuItem != null && saved.mListNewMenuItem.Count > 0) return sInstance = saved;

            // Get keeps the defaults only in memory and does not write them to LocalData. Sort is
            // the array index plus one: the first entry gets 1 and the 34th, last, gets 34.
            sInstance = new SetMenuSort
            {
                mListNewMenuItem = DEFAULT_MENU.Select((name, i) => new NewMenuItemModel
                {
                    Name = name,
                    ShortCut = Key.None,
                    Sort = i + 1
                }).ToList()
            };
            return sInstance;
        }
    }
}
