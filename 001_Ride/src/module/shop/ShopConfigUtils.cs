/*
 * Keeps the shop, staff and configuration objects in one shared instance. Each object is saved to
 * LocalData under a fixed key and reloaded into a cached field on first read. Save methods write
 * storage and cache together, and getters deserialize only while their cache is null. SetEmpty
 * drops the caches and the instance, so later reads come from storage again. The class also builds
 * daily hang-up and serial numbers kept in Config, and exposes many flags by delegating to
 * ShopConf, ShopSetConfig or ShopConfigList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.module.shop.model;
using Ride.util;

namespace Ride.module.shop
{
    public class ShopConfigUtils
    {
        /// <summary>
        /// Single shared instance, created by Get and discarded by SetEmpty; a new instance starts
        /// with every cache empty.
        /// </summary>
        private static ShopConfigUtils sInstance = null;


        /// <summary>
        /// Caches of the stored objects, where null means not yet read. If deserialization yields
        /// null, the field stays null and the next getter call reads storage again.
        /// </summary>
        private Shop mShop = null;
        private ShopConf mShopConfig = null;
        private Staff mStaff = null;
        private List<ProGeneralities> mListGeneralities = null;
        private List<Staff> mListStaff = null;
        private LocalConfig mLocalConfig = null;
        private ShopSetConfig mSetConfig = null;
        private ShopConfigList mShopConfigList = null;

        public static ShopConfigUtils Get()
        {
            // Creates the instance on first use; the private constructor leaves this as the only
            // way to obtain one.
            return sInstance ?? (sInstance = new ShopConfigUtils());
        }

        private ShopConfigUtils()
        {
            
        }

        public void saveShop(Shop shop)
        {
            // The assignment inside the call puts the same object into the cache and storage, so
            // later GetShop calls return it without re-reading.
            LocalData.PutObj("SHOP_DATA", mShop=shop);
        }

        public Shop GetShop() {
            return mShop ?? (mShop = JsonUtils.FromJson<Shop>(LocalData.Get("SHOP_DATA", "")));
        }

        public string GetShopId()
        {
            // Null when no shop is stored, because of the null-conditional access.
            return GetShop()?.id;
        }

        public string GetSnNo()
        {
            return GetShop()?.sn_no;
        }

        public void saveShopConfig(ShopConf shopConf)
        {
            LocalData.PutObj("SHOP_CONFIG", mShopConfig=shopConf);
        }

        public ShopConf GetShopConfig() {
            return mShopConfig ?? (mShopConfig = JsonUtils.FromJson<ShopConf>(LocalData.Get("SHOP_CONFIG", "")));
        }

        public void SaveShopSetConfig(ShopSetConfig config) {
            LocalData.PutObj("SHOP_SET_CONFIG", mSetConfig=config);

            // Also stores a separate IS_TQ_PAY flag, which is true only when is_tq_mch is
            // non-empty and exactly "True"; the comparison is case-sensitive, so "true" stores
            // false. config is dereferenced here, so a null argument throws after the cache and
            // SHOP_SET_CONFIG have already been written.
            bool isTqPay = config.is_tq_mch.NotEmpty() && config.is_tq_mch.Equals("True");
            LocalData.PutObj("IS_TQ_PAY", isTqPay);
        }

        public ShopSetConfig GetSetConfig() {
            if (mSetConfig == null) {
                string content = LocalData.Get("SHOP_SET_CONFIG", "");
                mSetConfig = JsonUtils.FromJson<ShopSetConfig>(content);
            }
            return mSetConfig;
        }

        public void SaveShopConfigList(ShopConfigList config) {
            LocalData.PutObj("SHOP_CONF_LIST", mShopConfigList=config);
        }

        public ShopConfigList GetShopConfigList() {
            if (mShopConfigList == null) {
                string content = LocalData.Get("SHOP_CONF_LIST", "");
                mShopConfigList = JsonUtils.FromJson<ShopConfigList>(content);
            }
            return mShopConfigList;
        }

        public LocalConfig GetLocalConfig()
        {
            // Unlike the shop getters, this falls back to a default LocalConfig when
            // deserialization yields null, so callers always get an object they can change.
            return mLocalConfig ?? (mLocalConfig =JsonUtils.FromJson<LocalConfig>(LocalData.Get("LOCAL_CONFIG","")) ?? new LocalConfig());
        }

        public void SaveLocalConfig()
        {
            // Persists whatever the cached LocalConfig holds, so change the object returned by
            // GetLocalConfig first and then call this.
            LocalData.Put("LOCAL_CONFIG",JsonUtils.ToJson(GetLocalConfig()));
        }

        public void saveStaffInfo(Staff staff)
        {
            LocalData.PutObj("STAFF", mStaff=staff);
        }

        public Staff GetCurStaff() {
            return mStaff ?? (mStaff = JsonUtils.FromJson<Staff>(LocalData.Get("STAFF", "")));
        }

        public List<Staff> GetStaffList()
        {
            // Caches an empty list when nothing deserializes, so the staff lookups below always
            // search a list.
            return mListStaff ?? (mListStaff=JsonUtils.FromJson<List<Staff>>(LocalData.Get("STAFF_LIST","")) ?? new List<Staff>());
        }

        public Staff GetStaffById(string staffId) {
            var list = GetStaffList();
            // Returns the first staff whose id equals staffId, or null. Equals is called on each
            // entry's id, so every entry checked needs a non-null id.
            return list?.FirstOrDefault(staff => staff.id.Equals(staffId));
        }

        public Staff GetStaffByNo(string staffNo)
        {
            var list = GetStaffList();
            return list?.FirstOrDefault(staff => staff.no.Equals(staffNo));
        }

        public List<ProGeneralities> GetProGeneralitiesList()
        {
            // Reads and deserializes storage on every call without caching, so each call returns a
            // new list.
            return JsonUtils.FromJson<List<ProGeneralities>>(LocalData.Get("GET_CATELIST_V2","")) ?? new List<ProGeneralities>();
        }

        /// <summary>
        /// Nulls the cached objects and empties the cached staff list in place, so a list already
        /// returned by GetStaffList becomes empty for whoever holds it. It then drops the instance,
        /// and the next Get builds a new one that reloads everything lazily.
        /// </summary>
        public static void SetEmpty() {
            var instance = sInstance;
            if (instance!=null) {
                instance.mShop = null;
                instance.mLocalConfig = null;
                instance.mSetConfig = null;
                instance.mShopConfig = null;
                instance.mShopConfigList = null;
                instance.mListGeneralities?.Clear();
                instance.mListStaff?.Clear();
            }

            sInstance=null;
        }

        public bool IsEnableVipPrice() {
            return GetShopConfig().IsEnableVipPrice();
        }

        public bool IsEnableDiscount() {
            return GetShopConfig().IsEnableDiscount();
        }


        List<string> undiscount_pro = new List<string>();
        public bool IsUndiscount(string id) {
            return undiscount_pro.Contains(id);
        }

        /// <summary>
        /// Returns the number stored under "GET_ORDER_NO" plus the shop id, zero-padded to four
        /// digits. When nothing is stored it saves "1" and returns "0001", and nothing here
        /// advances the stored value. A stored "37" gives "0037", and "123456" is cut to its first
        /// four digits, "1234".
        /// </summary>
        public string GetNewOrderNO()
        {
            string shopid = GetShopId();
            string no = JsonUtils.FromJson<string>(LocalData.Get("GET_ORDER_NO" + shopid, ""));
            if (no.IsEmpty()) {
                LocalData.PutObj("GET_ORDER_NO" + shopid, "1");
                return "0001";
            }

            int curNum = no.ParseInt();
            string num = curNum.ToString();
            if (num.Length > 4)
                num = num.Substring(0, 4);

            return num.PadLeft(4, '0');
        }

        /// <summary>
        /// Returns the next hold number for today: one more than the stored value, or 1 when
        /// nothing is stored. The key is the date plus the HANGUP_NO value, with saveHangUpNo's
        /// practice suffix in practice mode.
        /// </summary>
        public int createHangUpNo()
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            string staffId = LocalData.Get("HANGUP_NO", "");
            string hangUpSerialNo = date + staffId + (GlobalSetting.Get().CommonSetting.PracticeMode ? "practice" : "");

            string index = Config.get(hangUpSerialNo, "", "app");
            if (!string.IsNullOrEmpty(index))
            {
                return index.ParseInt() + 1;
            }
            

            return 1;
        }

        /// <summary>
        /// Must build the same key as createHangUpNo, or the next number would start again at 1.
        /// createHangUpNo only reads, so the count moves on only when the caller saves it: a stored
        /// 7 gives 8, save(8) follows, and the next call gives 9. The date in the key restarts
        /// counting each day.
        /// </summary>
        public void saveHangUpNo(int serial_no)
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            string staffId = LocalData.Get("HANGUP_NO", "");
            string hangUpSerialNo = date + staffId;
            if (GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                hangUpSerialNo += "practice";
            }
            Config.set(hangUpSerialNo, serial_no.ToString(), "app");
        }

        /// <summary>
        /// Uses the same scheme as createHangUpNo, with the key made of "SERIAL_NO", the date, the
        /// raw SHOP_ID entry rather than GetShopId, and the practice suffix. It returns the stored
        /// value plus one, or 1.
        /// </summary>
        public int createSerialNo()
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            string shopId = LocalData.Get("SHOP_ID", "");
            string serialNoName=date+shopId + (GlobalSetting.Get().CommonSetting.PracticeMode ? "practice" : "");

            string index = Config.get("SERIAL_NO" + serialNoName, "", "app");
            if (!string.IsNullOrEmpty(index))
            {
                return index.ParseInt() + 1;
            }

            return 1;
        }

        /// <summary>
        /// Writes the key that createSerialNo reads, so the two key builds must stay in step.
        /// </summary>
        public void saveSerialNo(int serial_no)
        {
            string date = DateTime.Now.ToString("yyyy-MM-dd");
            string shopId = LocalData.Get("SHOP_ID", "");
            string serialNoName = date + shopId;
            if (GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                serialNoName += "practice";
            }
            Config.set("SERIAL_NO" + serialNoName, serial_no.ToString(), "app");
        }

        /// <summary>
        /// The flag getters from here on delegate to one of the three cached configs with no null
        /// check, so they assume that config has been saved or can be loaded.
        /// </summary>
        public bool AllowShoppingCardHandsel()
        {
            return GetSetConfig().allowShoppingCardHandsel();
        }

        public bool GetShoppingCardUsesPrincipalFirst() {
            return GetSetConfig().getShoppingCardUsesPrincipalFirst();
        }

        public bool GetIsTqPay() {
            return GetSetConfig().getIsTQPay();
        }

        public float GetHandselReduceRate()
        {
            return GetSetConfig().handselReduceRate();
        }

        public float GetMemberHandselReduceRate()
        {
            return GetShopConfig().memberHandselReduceRate();
        }

        public bool IsMemberFirstDeductWallet() {
            return GetShopConfig().isMemberFirstDeductWallet();
        }

        public bool IsShouQianBaShop()
        {
            return GetShopConfigList().isShouQianBaShop();
        }

        public float GetMemberBounsPayReduceRate()
        {
            return GetShopConfig().memberBounsPayReduceRate();
        }

        public bool HandselAllPro() {
            return GetSetConfig().handselAllPro();
        }


        public bool ShoppingCardPayNeedVerify()
        {
            return GetShopConfigList().shoppingCardPayNeedVerify();
        }

        public bool GetTicketIsDisplaytotalPrice()
        {
            return GetShopConfigList().getTicketIsDisplaytotalPrice();
        }

        public string GetTicketIsShowCateProTotailPrice()
        {
            return GetShopConfigList().getTicketIsShowCateProTotailPrice();
        }

        public string GetTicketTitleText()
        {
            return GetShopConfigList().getTicketTitleText();
        }

        public bool GetTicketIsShowProUnit()
        {
            return GetShopConfigList().getTicketIsShowProUnit();
        }

        public string GetTicketBottom_Img()
        {
            return GetShopConfigList().getTicketBottom_Img();
        }

        public string GetTicketTop_Img()
        {
            return GetShopConfigList().getTicketTop_Img();
        }

        public bool GetCommonGoodsAccumulatedPrinted()
        {
            return GetShopConfigList().getCommonGoodsAccumulatedPrinted();
        }

        public bool GetSpecialPriceNotDiscountPrice()
        {
            return GetShopConfigList().getSpecialPriceNotDiscountPrice();
        }

        public bool GetSpecialPromotionscale()
        {
            return GetShopConfigList().getSpecialPromotionscale();
        }

        public bool GetAllowExitWhenHasHangup()
        {
            return GetShopConfigList().getAllowExitWhenHasHangup();
        }

        public bool GetTicketIsDisplaytotalnum()
        {
            return GetShopConfigList().getTicketIsDisplaytotalnum();
        }

        public bool TicketWithOrderQrcode()
        {
            return GetShopConfigList().ticketWithOrderQrcode();
        }


        public bool AllowInputVipNoQueryVip()
        {
            return GetShopConfigList().AllowInputVipNoQueryVip();
        }


        public string GetMaxHangupCount()
        {
            return GetShopConfigList().getMaxHangupCount();
        }


        public bool AllowInputShoppingCardManually()
        {
            return GetShopConfigList().AllowInputShoppingCardManually();
        }


        /// <summary>
        /// Fixed value that is not read from any stored configuration; DynamicOpPassword and
        /// GetEnableQuickCreatePro are fixed in the same way.
        /// </summary>
        public bool ReportOpLog()
        {
            return true;
        }

        public bool DynamicOpPassword() {
            return false;
        }

        public string EditShoppingCartPsw() {
            return GetShopConfigList().editShoppingCartPsw();
        }

        public string GetBargainingPassword()
        {
            return GetShopConfigList().getBargainingPassword();
        }

        public string GetMaxMemberLoginTimes()
        {
            return GetShopConfigList().getMaxMemberLoginTimes();
        }

        public string GetOverMemberLoginTimesPsw()
        {
            return GetShopConfigList().getOverMemberLoginTimesPsw();
        }

        public string GetDiscountRequiresPassword()
        {
            return GetShopConfigList().getDiscountRequiresAndBargainingPassword();
        }
        
        public string ShoppingCartRechargePsw()
        {
            return GetShopConfigList().shoppingCartRechargePsw();
        }
        public string OpenCashBoxPsw()
        {
            return GetShopConfigList().openCashBoxPsw();
        }

        public string ProductExpiredWarning()
        {
            return GetShopConfigList().productExpiredWarning();
        }

        public string GetExpiredProListClassId()
        {
            return GetShopConfigList().getExpiredProListClassId();
        }

        public string IsAllowSalesExpiredPro()
        {
            return GetShopConfigList().isAllowSalesExpiredPro();
        }

        public bool SwipingCardSalesExpiredPro()
        {
            return GetShopConfigList().swipingCardSalesExpiredPro();
        }

        public bool IsSpecialPriceOnVipLevel()
        {
            return GetShopConfigList().isSpecialPriceOnVipLevel();
        }

        public bool GetEnableQuickCreatePro()
        {
            return true;
        }

        public bool GetDiscountRequiresPasswordCard()
        {
            return GetShopConfigList().getDiscountRequiresPasswordCard();
        }

        public string MemberRemnantStrategy()
        {
            return GetShopConfigList().memberRemnantStrategy();
        }


        public string RefundOrderPsw()
        {
            return GetShopConfigList().RefundOrderPsw();
        }

        public bool GetIsHandInputPsw() {
            return GetShopConfigList().getIsHandInputPsw();
        }

        public bool GetIsBargainingPswCard()
        {
            return GetShopConfigList().getIsBargainingPswCard();
        }

        public bool PrintAudTicket()
        {
            return GetShopConfigList().printAUDTicket();
        }

        public bool PrintDelHangingIsPrint() {
            return GetShopConfigList().printDelHangingIsPrint();
        }

        public bool PrintHangingIsPrint() {
            return GetShopConfigList().printHangingIsPrint();
        }
    
        public string GetShoppeCode()
        {
            return GetShopConfigList().getShoppeCode();
        }

        public bool GetIsPrintHandTrick() {
            return GetShopConfigList().getIsPrintHandTrick();
        }

        public bool GetBlindHandOver() {
            return GetShopConfigList().getBlindHandOver();
        }

        public bool GetIsOnlyMemberPayApplyVipPirce() {
            return GetShopConfigList().getIsOnlyMemberPayApplyVipPirce();
        }

        public bool GetHideTicketRealPrice() {
            return GetShopConfigList().isHideTicketRealPrice();
        }

        public bool IsUseTqPay() {
            return GetShopConfigList().isUseTQPay();
        }

        public bool AllowBarcodeLessPro() {
            return GetShopConfigList().allowBarcodeLessPro();
        }

        public bool GetCheckVipSmacode()
        {
            return GetShopConfig().getCheckVipSmacode();
        }
        
        public bool GetVipPayIsNeedPsw()
        {
            return GetShopConfig().VipPayIsNeedPsw();
        }

        public bool PromotionPricePriority() {
            var promotion_priority = GetShopConfigList().promotion_priority;
            // True when promotion_priority is empty or exactly "price"; any other value, such as
            // "Price", gives false.
            return promotion_priority.IsEmpty() || promotion_priority.Equals("price");
        }
    }
}
