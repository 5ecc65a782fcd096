/*
 * Looks up a payment order by a given number and, once the server reports a pay method, turns it
 * into a paid PayMethod. Go polls QUERY_PAY_ORDER every three seconds until a result arrives,
 * Release is called or the attempt limit is reached. The limit starts at 10 and shrinks with each
 * outcome.
 */
using System;
using Ride.module.order.model;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;

namespace Ride.module.runnable.task.pay
{
    /// <summary>
    /// 手动核销，根据撤销码核销
    /// </summary>
    public class QueryPayOrderByFirstNoTask : BaseTask<PayMethod>
    {
        private string mNo;
        private bool mReleased;
        private Action<string> mActionQuery;

        public QueryPayOrderByFirstNoTask(string no)
        {
            this.mNo = no;
        }

        protected override PayMethod Go()
        {
            var no = mNo;
            if (no.IsEmpty())
            {
                Error("流水号不能为空");
            }

            LogHelper.Info("开始手动查单核销，流水号" + no);

            var map = Map("shop_id", ShopConfigUtils.Get().GetShop().id).Put("no", no);
            int tryCount = 0;
            // Tightened by outcomes: any null response sets it to 5, and any response without a
            // result sets it to 3. Example: an answered but empty first query sets 3, so at most
            // three queries run; five null responses in a row end the loop with a network error
            // flagged.
            int maxCount = 10;
            bool networkError = false;
            while (tryCount < maxCount)
            {
                if (mReleased)
                {
                    Error("手动取消查询");
                }

                tryCount++;

                var response = HttpRequester.PostSync<LorsaliaResult<MchPayOrder>>(ApiClient.QUERY_PAY_ORDER, map);
                if (response == null)
                {
                    //5次失败后，就是网络问题
                    maxCount = 5;
                    // Only a null response on exactly the fifth attempt selects the network
                    // message.
                    if (tryCount == 5)
                        networkError = true;
                }
                else
                {
                    // A server-side failure ends polling at once with the server's message.
                    if (!response.IsSucceed())
                    {
                        LogHelper.Info("手动查单失败，流水号" + no + "，" + response.getErrMsg());
                        Error(response.getErrMsg());
                    }

                    var order = response.data;
                    // A result counts only when it has a pay_method. Its price is trimmed to two
                    // decimals.
                    if (order != null && !TextUtils.isEmpty(order.pay_method))
                    {
                        LogHelper.Info("手动查单核销结果，" + JsonUtils.ToJson(order));
                        var result = new PayMethod
                        {
                            price = DecimalUtils.Trim(order.price, 2),
                            pay_no = order.no,
                            paid = true,
                            auth_code = order.auth_code,
                            name = order.pay_method
                        };
                        return result;
                    }

                    maxCount = 3;
                }


                mActionQuery?.Invoke("正在查询支付结果...");
                Sleep(3000);
            }


            string errmsg = "查询不到订单，请确认账单后再试";
            if (networkError)
            {
                errmsg = "网络异常，请检查网络后再试";
            }

            LogHelper.Info("手动查单核销没有查单结果，流水号" + no + "，" + errmsg);
            //查询不到
            Error(errmsg + ",流水号:" + no);
            return null;
        }

        public void setListener(Action<string> action)
        {
            mActionQuery = action;
        }

        public void Release()
        {
            mReleased = true;
        }
    }
}
