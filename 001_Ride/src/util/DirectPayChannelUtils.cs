/*
 * Holds the direct payment channel details in one shared instance and signs the terminal in to
 * that channel. Channel info comes from memory once SetChannelInfo has run; otherwise it comes
 * from local storage, keyed by the current shop id. SignInToPay posts firmNo and serialNo, then
 * keeps the returned terminal key, device number and store id on the instance for later reads.
 */
using RestSharp;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.net;
using Ride.net.payresult;
using Ride.net.RestCsharp;
using System;

namespace Ride.util
{
    /// <summary>
    /// 直连通道工具类，主要是获取通道信息
    /// </summary>
    public class DirectPayChannelUtils
    {
        private static DirectPayChannelUtils _ChannelUtils;
        public string _BusinessSignIn;
        public string deviceId;
        public string storeId;
        public DirectPayChannelInfo Set_ChannelInfo;
        public bool IsSignSuccess = false;

        /// <summary>
        /// Re-evaluated on each read. Until SetChannelInfo runs, every read deserializes the stored
        /// JSON again.
        /// </summary>
        public DirectPayChannelInfo _ChannelInfo => GetDirectPayChannelInfo();

        public void SetChannelInfo(DirectPayChannelInfo _channelInfo, string shopid)
        {
            if (_channelInfo == null) return;
            Set_ChannelInfo = _channelInfo;
            // Stored under the passed shopid, but the fallback read uses ShopConfigUtils' shop id.
            // The stored copy is therefore only found when the two ids match.
            LocalData.PutObj("DIRECT_PAY_CHANNEL_INFO" + shopid, _channelInfo);
        }

        public static DirectPayChannelUtils Get()
        {
            // Created on the first call and reused after that.
            return _ChannelUtils ?? (_ChannelUtils = new DirectPayChannelUtils());
        }

        private DirectPayChannelInfo GetDirectPayChannelInfo()
        {
            if (Set_ChannelInfo != null)
                return Set_ChannelInfo;

            var shopId = ShopConfigUtils.Get().GetShopId();
            var objsave = LocalData.Get("DIRECT_PAY_CHANNEL_INFO" + shopId, "");
            return JsonUtils.FromJson<DirectPayChannelInfo>(objsave, false);
        }


        /// <summary>
        /// 签到
        /// </summary>
        public void SignInToPay()
        {
            if (Debug.isTianQue) return;

            var map = new ParamsMap();
            DirectPayChannelInfo _channelInfo = this._ChannelInfo;
            if (_channelInfo == null)
                return;
            map.Put("firmNo", _channelInfo.firmNo);
            map.Put("serialNo", _channelInfo.serialNo);
            try
            {
                // Synchronous call. Any exception is swallowed by the empty catch, so the earlier
                // sign-in state stays as it was.
                GetSignInToResult result = RequesterPostUtils.PostSync<GetSignInToResult>(ApiClient.TIANQUE_SIGN_INTO, map, true);
                if (!result.IsSucceed())
                {
                    LogHelper.Info("天阙通道签到失败");
                    return;
                }

                _BusinessSignIn = result.respData.terminalKey;
                deviceId = result.respData.deviceNo;
                storeId = result.respData.storeId;
                // This method only ever sets IsSignSuccess to true, so a later failed sign-in
                // leaves an earlier success flag in place.
                if (_BusinessSignIn.NotEmpty())
                    IsSignSuccess = true;
                LogHelper.Info("天阙通道签到结果：deviceNo=" + deviceId + "，storeId=" + storeId);

            }
            catch (Exception e)
            {
            }
        }

        public string GetMno()
        {
            return _ChannelInfo?.mno;
        }

        public bool GetIsSignSuccess()
        {
            return IsSignSuccess;
        }

    }
}
