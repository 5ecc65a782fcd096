/*
 * Logs a staff member in without the server. It checks the entered shop id, staff number and
 * password MD5 against locally stored staff records and against the configured SHOP_ID. On a
 * match, it stores the credentials, shop, shop config, session id and token, reloads promotions
 * from the first stored promotion row, and signs in to the direct pay channel. The method returns
 * false when all steps finish.
 */
using Ride.module.database.dbhelper;
using Ride.module.database.tablemodel;
using Ride.module.promotion.promotionactivity;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ride.module.runnable.task
{
    public class OfflineLoginTask : BaseTask<bool>
    {
        private readonly string _shopId;
        private readonly string _staffNo;
        private readonly string _password;

        public OfflineLoginTask(string shopId, string staffNo, string psw)
        {
            _shopId = shopId;
            _staffNo = staffNo;
            _password = psw;
        }

        protected override bool Go()
        {
            if (IsEmpty(_shopId)) Error("店铺编号不能为空");
            if (IsEmpty(_staffNo)) Error("员工号或手机号不能为空");
            if (IsEmpty(_password)) Error("密码不能为空");

            var md5 = EncryptUtils.MD5(_password);
            // LocalData is initialised for the entered shop before any lookup, so this happens
            // even if the login then fails.
            LocalData.Init(_shopId);

            var list = DaoManager.Get().LocalStaffInfoDao().QueryAll(_shopId);
            if(list == null || list.Count <= 0) Error("没有当前店铺的离线数据");

            var shop_id = Config.get("SHOP_ID", "", "app");
            LocalStaffInfo staff = null;
            try
            {
                // First throws when no staff id matches. The catch turns that into a
                // no-offline-data error for the staff member.
                staff = list.First(u => u.staffid.Equals(_staffNo));
            }
            catch (Exception)
            {
                Error("没有当前员工的离线数据");
            }
            var staffId = staff?.staffid;
            var staffPswMd5 = staff?.pswMd5;

            if (IsEmpty(shop_id) || IsEmpty(staffId) || IsEmpty(staffPswMd5)) Error("没有离线数据");

            // The entered shop must also equal the SHOP_ID value in the app config section; having
            // local staff data for it is not enough.
            if(!_shopId.Equals(shop_id)) Error("离线模式下，只能登录编号为" + shop_id + "的店铺");

            if(!_staffNo.Equals(staffId)) Error("请用" + staffId + "员工号登录");

            // The hash strings are compared exactly, so the stored hash must have the same letter
            // case that EncryptUtils.MD5 produces.
            if(!md5.Equals(staffPswMd5)) Error("密码错误");

            LocalData.Put("Sign", md5);
            LocalData.Put("PSW", _password);
            LocalData.Put("STAFF_NO", _staffNo);
            ShopConfigUtils.Get().saveShop(staff.shopInfo.shop);
            ShopConfigUtils.Get().saveShopConfig(staff.shopInfo.shop_conf);
            LocalData.Put("SESSIONS_ID", staff.sessionsid);
            LocalData.Put("TOKEN", staff.token);

            List<PromotionPlanTableModel> datas = DaoManager.Get().PromotionActivityDao().Query();
            if( datas != null && datas.Count > 0)
            {
                // Only the first stored row is read. Its content holds the full promotion list as
                // JSON, which replaces the current promotions.
                var list1 = JsonUtils.FromJson<List<PromotionActivity>>(datas[0].content);
                PromotionManager.Get().Replace(list1);
            }

            DirectPayChannelUtils.Get().SignInToPay();
            LogHelper.OpRecord("员工离线登录：" + _staffNo);

            return false;
        }
    }
}
