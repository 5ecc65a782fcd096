/*
 * Builds the list of payment items: the global defaults come first, then every method from the
 * shop config. The first configured method is bound to the CustomPay1 shortcut and the others to
 * no key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.module.shop;

namespace Ride.util
{
	public   static class BsDataProvider
	{
		private static List<PayItemModel> mListCache;

        /// <summary>
        /// 从配置表中取出所有支付方法
        /// </summary>
        /// <returns></returns>
		public static List<PayItemModel> GetPayItemList()
		{
			PayShotCut shotCut = PayShotCut.Get();
			var defaultPayItemList = Ride.@global.Global.getDefaultPayItemList();

			var payItemList = new List<PayItemModel>();
			payItemList.AddRange(defaultPayItemList);
			var morePayList = ShopConfigUtils.Get().GetShopConfig().pay_method_list;
			
			if (morePayList.Count <= 0) return payItemList;

			// Select's index picks out the first extra method. For example, with three configured
			// methods the first gets CustomPay1 and the other two get Key.None.
			payItemList.AddRange(morePayList.Select((t, i) => i == 0 ?
				new PayItemModel(morePayList[0], shotCut.CustomPay1) : 
				new PayItemModel(t, Key.None)));

			return payItemList;
		}

		public static void SetEmpty()
		{
			mListCache?.Clear();
			mListCache = null;
		}
	}
}
