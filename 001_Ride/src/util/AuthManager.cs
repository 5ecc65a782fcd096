/*
 * Answers permission questions from a singleton that loads the stored Auth list lazily, under the
 * local-data key AUTH_LIST, on first use. Temporary grants are kept in a separate map from name to
 * expiry timestamp and are checked before the stored list; expired grants are removed when they
 * are found. Numeric limits come from an entry's param string, and each limit has its own fallback
 * when no entry matches. SetEmpty drops the instance, so the next Get builds a new one and loads
 * again.
 */
using System.Security.Cryptography;

namespace Ride.util
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	
	using module.shop.model;
	
	public class AuthManager
	{
		/// <summary>
		/// Created on the first Get and discarded by SetEmpty.
		/// </summary>
		private static AuthManager        sInstance;
		private List<Auth>            mAuthList;
		public static AuthManager Get()
		{
			return sInstance ?? (sInstance = new AuthManager());
		}

		private void load()
		{
			// A non-null list means loading has already happened, even if storage held nothing, so
			// storage is read at most once for each instance.
			if (mAuthList != null) {
				return;
			}
			
			mAuthList = new List<Auth>();
			List<Auth> stored = LocalData.Get<List<Auth>>("AUTH_LIST");
			if (stored != null && stored.Count > 0) {
				mAuthList.AddRange(stored);
			}
		}

		/// <summary>
		/// Maps a permission name to the timestamp until which the permission is temporarily
		/// granted.
		/// </summary>
		private Map<string,long>               mTempAuth      = new Map<string, long>();
		/// <summary>
		/// Maps a permission name to the code sent over the network; filled once in the
		/// constructor.
		/// </summary>
		private Map<string, string>           authKeyValue    = new Map<string, string>();

		private AuthManager()
		{
			authKeyValue.Put("反结账", "BACK_PAY", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("密码设置", "PASSWORD_SETTING", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("撤单", "CANCEL_ORDER", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("清台", "CLEAN_MACHINE", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("退菜", "DELETE_PRO", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("抹零", "DISCARD_SMALL_MONEY", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("打折", "DISCOUNT_MNG", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("修改商品数据", "EDIT_PRODCUT", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("交接班所有员工", "HANDOVER_ALL_STAFF", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("历史账单", "HISTORY_ORDER", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("开单", "ORDER_ORDER", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("下单", "PLACE_ORDER", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("赠品", "PRESENT_PRO", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("退货", "REFUND_PRO", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("选择销售员", "SELECT_SALESMAN", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("结账", "SETTLE_ACCOUNTS", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("桌位操作", "TABLE_OPERATION", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("开钱箱", "OPEN_CASH_BOX", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("商家后台", "OPEN_NMP", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("购物卡充值", "SHOPPING_CARD_RECHARGE", KeyAlreadyExistAction.REPLACE);
			authKeyValue.Put("会员充值", "MEMBER_RECHARGE", KeyAlreadyExistAction.REPLACE);
		}

		public bool able(string authName,bool defValue=false)
		{
			if(mTempAuth.ContainsKey(authName))
            {
				// A grant counts only while the current time is strictly before its expiry; after
				// that it is removed and the stored list decides.
				if (DateUtils.getTimeStamp() < mTempAuth.Get(authName))
					return true;
				mTempAuth.Remove(authName);
            }
            load();

            // Only the first entry with a matching name is consulted; with no match defValue is
            // returned, so unable reports true for an unknown name.
            foreach (Auth auth in mAuthList.Where(auth => auth.name.Equals(authName)))
            {
                return auth.able();
            }

            return defValue;
		}

		public bool unable(string authName)
		{
			return !able(authName);
		}

		public Auth getAuthByName(string name)
		{
			load();
			// Returns null when no entry has that name.
			return mAuthList.FirstOrDefault(auth => auth.name.Equals(name));
		}

		public float getMinDiscount()
		{
			load();
			foreach (float f in mAuthList.Where(auth => auth.name.Equals("打折") && StringExtensions.NotEmpty(auth.param)).Select(auth => DecimalUtils.Parse(auth.param))) {
				
				// Normalises the stored value to a fraction: 85 becomes 0.85, 8.5 becomes 0.85 and
				// 0.85 stays as it is; 10 is treated as tenths and gives 1. Only the first entry
				// with a non-empty param is used, and 1 is returned when there is none.
				return f > 10F ? f / 100 : (f >= 1 ? f / 10 : f);
			}
			return 1F;
		}

		/// <summary>
		/// 整单议价
		/// </summary>
		/// <returns></returns>
		public float getMinBargainPrice()
		{
			load();
			foreach (Auth auth in mAuthList.Where(auth => auth.name.Equals("整单议价") && StringExtensions.NotEmpty(auth.param)))
			{
				return DecimalUtils.Trim(auth.param,2);
			}
			// -1 signals that no matching entry with a parameter exists.
			return -1F;
		}

		public float getMaxOrMinNum(string arguments="")
		{
			load();
			// Looks up the entry by the caller's name and rounds its param to three decimals; with
			// no match the result is 100.
			foreach (Auth auth in mAuthList.Where(auth => auth.name.Equals(arguments) && StringExtensions.NotEmpty(auth.param)))
			{
				return DecimalUtils.Trim(auth.param, 3);
			}
			return 100F;
		}
		
		public float getMaxFraction()
		{
			load();
            // Here an expiry equal to the current time still counts as granted, and an active
            // grant returns int.MaxValue as the cap.
            if (mTempAuth.ContainsKey("抹零"))
            {
                if (DateUtils.getTimeStamp() > mTempAuth.Get("抹零"))
                {
                    mTempAuth.Remove("抹零");
                }
                else
                {
					//自由抹零
					return 2147483647;
                }
            }
            // Unlike the other getters, this one does not require a non-empty param before
            // trimming it.
            foreach (Auth auth in mAuthList.Where(auth => auth.name.Equals("抹零")))
			{
				return DecimalUtils.Trim(auth.param,2);
			}
			return 2147483647;
		}

		public static void SetEmpty()
		{
            if (sInstance != null)
			{
				// The collections are cleared before the reference is dropped, so any code still
				// holding the old instance also sees empty data.
				sInstance?.mAuthList?.Clear();
				sInstance?.authKeyValue?.Clear();
				sInstance?.mTempAuth?.Clear();
            }
            sInstance = null;
        }

		public void impower(string authName)
		{
			// The default grant length is 30*60*1000 = 1,800,000, which is thirty minutes in the
			// milliseconds the other overload expects.
			impower(authName, DateUtils.getTimeStamp() + 30*60*1000);
		}
		/// <summary>
		/// 获取权限对应网络传值
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public string name2no(string name)
		{
			// Returns an empty string for names that are not in the map.
			return authKeyValue.ContainsKey(name) ? authKeyValue.Get(name) : "";
		}
		/// <summary>
		/// 临时授予权限
		/// </summary>
		/// <param name="authName">权限名称</param>
		/// <param name="minute">权限到期时间戳（单位：毫秒）</param>
		public void impower(string authName,long minute)
		{
			// REPLACE means a repeated grant overwrites the earlier expiry instead of adding to
			// it.
			mTempAuth.Put(authName, minute, KeyAlreadyExistAction.REPLACE);
		}
		
		/// <summary>
		/// Reads local data on every call instead of caching it. With no stored list, every key is
		/// answered with 是; with a list, a key that matches nothing gets 否.
		/// </summary>
		public string GetStaffAuth(string key)
		{
			List<StaffAuth> staffAuths = LocalData.Get<List<StaffAuth>>("STAFF_AUTH_LIST");

			if (staffAuths == null || staffAuths.Count <= 0)
				return "是";

			foreach (StaffAuth auth in staffAuths.Where(auth => auth.name.Equals(key)))
			{
				return auth.value;
			}

			return "否";
		}
	}
}
