/*
 * Pays an order through the bonus endpoints. Go rejects a price that is not positive. In practice
 * mode it returns a BonusPayOrder built locally, without any request. Otherwise it creates a pay
 * number with CREATE_BONUS_PAY, unless one was supplied, and then submits BONUS_PAY, trying up to
 * five times.
 */
using System;
using System.Collections.Generic;
using Ride.module.order.model;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.net.result;
using Ride.util;

namespace Ride.module.runnable.task.pay;

public class BonusPayTask : BaseTask<BonusPayOrder>
{
    private readonly string _vipNo;

    private readonly float _price;
    private string mOrderNo;

    private string mPayNo;

    /// <summary>
    /// Passing an existing payNo skips the creation request, so that pay number is reused.
    /// </summary>
    public BonusPayTask(string orderNo, string vipNo, float price, string payNo = "")
    {
        mOrderNo = orderNo;
        mPayNo = payNo;
        _vipNo = vipNo;
        _price = price;
    }

    protected override BonusPayOrder Go()
    {
        var shopId = ShopConfigUtils.Get().GetShop().id;


        var payNo = mPayNo;
        if (_price <= 0)
        {
            Error("错误的金额：" + _price.Format());
        }

        if (GlobalSetting.Get().CommonSetting.PracticeMode)
        {
            return new BonusPayOrder
            {
                price = _price.Format(), biz_no = mOrderNo, vip_no = _vipNo
            };
        }

        if (StringExtensions.IsEmpty(payNo))
        {
            var result =
                HttpRequester.PostSync<LorsaliaResult<Dictionary<string, string>>>(ApiClient.CREATE_BONUS_PAY,
                    Map("shopId", shopId).Put("orderNo", mOrderNo).Put("price", _price).Put("vipNo", _vipNo));
            CheckResult(result);
            // A response without a "no" key throws KeyNotFoundException from the dictionary
            // indexer.
            payNo = result.data["no"];
        }

        if (StringExtensions.IsEmpty(payNo))
        {
            Error("单号不能为空");
        }

        var tryCount = 5;
        string errMsg = "网络不给力";
        // The post-decrement runs the body with tryCount at 5, 4, 3, 2 and 1, which is five
        // attempts with no delay between them; the message from the last exception is reported.
        while (tryCount-- > 0)
        {
            try
            {
                var res =
                    HttpRequester.PostSync<LorsaliaResult<BonusPayOrder>>(ApiClient.BONUS_PAY,
                        Map("no", payNo).Put("shopId", shopId));
                CheckResult(res);
                return res.data;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
            }
        }

        Error(errMsg);
        // Error always throws, so this return only satisfies the method's return type.
        return null;
    }
}
