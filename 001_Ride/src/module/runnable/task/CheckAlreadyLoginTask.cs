/*
 * Asks the server whether a staff member is already logged in for a shop, sending the staff
 * number, the shop id and the device serial number. Any exception from the request or from the
 * result check becomes a result with login_status 2 instead of propagating.
 */
using Ride.net;
using Ride.net.result;
using Ride.util;
using System;
using Net = Ride.net;

namespace Ride.module.runnable.task
{
    public class CheckAlreadyLoginTask : BaseTask<CheckAlreadyLoginResult>
    {
        private string mShopId;
        private string mStaffNo;

        public CheckAlreadyLoginTask(string shopId, string staffNo)
        {
            mShopId = shopId;
            mStaffNo = staffNo;
        }

        protected override CheckAlreadyLoginResult Go()
        {
            // These checks sit outside the try, so whatever Error does here is not caught by the
            // fallback below.
            if (IsEmpty(mShopId)) Error("店铺编号不能为空");
            if (IsEmpty(mStaffNo)) Error("手机或员工编号不能为空");
            var map = Map("staff_no", mStaffNo).Put("shop_id", mShopId).Put("cash_sn", DeviceUtils.getSN());
            CheckAlreadyLoginResult res;
            try
            {
                res = Net.RestCsharp.HttpRequester.PostSync<CheckAlreadyLoginResult>(ApiClient.CHECK_ALREADY_LOGIN, map);
                CheckResult(res);
            }
            catch (Exception)
            {
                // The fallback sets only login_status to 2. Every other field keeps its default.
                res = new CheckAlreadyLoginResult
                {
                    return_data = new CheckAlreadyLoginResult.Result
                    {
                        login_status = 2
                    }
                };
            }
            return res;
        }
    }
}
