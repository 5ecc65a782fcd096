/*
 * Buys a count card paid with a scanned payment code. Go posts BUY_COUNT_CARD and repeats it every
 * three seconds while no response arrives. A response that asks for a query hands over to an
 * inline QuerySecondaryCardMicroPayTask, a definite failure throws, and a success returns the
 * response. Release, called from another thread, stops this loop and forwards the release to the
 * query task.
 */
using System;
using Ride.module.runnable.task.result;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;

namespace Ride.module.runnable.task.pay;

 public class BuySecondaryCardMicroPayTask : BaseTask<BuySecondaryCardResult>
 {
     /// <summary>
     /// Limits the retries after null responses: 100 tries at three seconds each means about five
     /// minutes of waiting before the task fails.
     /// </summary>
     private const int MAX_TRY_COUNT = 100;

     private bool mReleased;
     /// <summary>
     /// Receives status text while Go waits; it is invoked on the task's thread.
     /// </summary>
     private Action<string> mActionQuery;
     private string mCardNo;

     private string count_card_id;

     private string sale_staff_id;

     private string mAuthCode;

     private QuerySecondaryCardMicroPayTask mTaskQuery;


     public void setListener(Action<string> action)
     {
         mActionQuery = action;
     }


     public BuySecondaryCardMicroPayTask(string countCardId,string cardNo, string saleStaffId, string authCode)
     {
         count_card_id = countCardId;
         mCardNo = cardNo;
         sale_staff_id = saleStaffId;
         // Trim runs in the constructor, so a null authCode throws there.
         this.mAuthCode = authCode.Trim();
     }

     protected override BuySecondaryCardResult Go()
     {
         if (IsEmpty(mAuthCode)) Error("付款码不能为空");
         var orderNo = mCardNo;
         var paramsMap = new ParamsMap();
        
         paramsMap.Put("auth_code", mAuthCode);
         paramsMap.Put("card_no", orderNo);
         paramsMap.Put("pay_method", "刷码支付");
         paramsMap.Put("count_card_id",count_card_id);
         paramsMap.Put("sale_staff_id",sale_staff_id);
         var tryCount = 0;
         // Leaving the loop, whether through Release or by reaching the retry limit, fails the
         // task with the cancel message below.
         while (!mReleased && tryCount < MAX_TRY_COUNT)
         {
             var res =
                 HttpRequester.PostSync<BuySecondaryCardResult>(ApiClient.BUY_COUNT_CARD, paramsMap);
             if (res is null)
             {
                 var msg = "请不要关闭窗口，检查网络并在该界面等待支付结果";
                 var errReason = "网络异常情况";
                 LogHelper.Info($"刷码支付轮询({errReason})，单号{orderNo}，付款码：{mAuthCode}");
                 mActionQuery?.Invoke(msg);
                 Sleep(3000);
                 tryCount++;
                 continue;
             }

             if (!res.IsSucceed())
             {
                 // The query is keyed by the pay number from order_detail, not by the card number.
                 if (res.NeedQuery())
                 {
                     var msg = IsEmpty(res.errmsg) ? "用户正在支付..." : res.errmsg;
                     mActionQuery?.Invoke(msg);
                     Sleep(3000);
                     return LoopQuery(res.order_detail.no);
                 }

                 if (!res.IsSucceed())
                 {
                     var errMsg = res.errmsg;
                     if (IsEmpty(errMsg)) errMsg = "支付失败，未知的异常";
                     LogHelper.Info($"刷码支付失败：{errMsg}，单号{orderNo}，付款码：{mAuthCode}");
                     Error(errMsg);
                 }
             }
             // Only successful responses reach this line; failed ones have already returned
             // through LoopQuery or thrown.
             LogHelper.Info("会员充值刷码支付单成功："+res.order_detail.no+" ");
             return res;
         }
         LogHelper.Info($"刷码支付取消，单号{orderNo}，付款码：{mAuthCode}");
         Error("取消支付");
         return null;
     }

     private BuySecondaryCardResult LoopQuery(string payNo)
     {
         // Any earlier query task is released before a new one starts; Exec then runs the new one
         // synchronously on this thread.
         mTaskQuery?.Release();
         mTaskQuery = new QuerySecondaryCardMicroPayTask(payNo);
         var result = mTaskQuery.Exec();
         if (!result.IsSucceed)
         {
             Error(result.ErrMsg);
         }

         return result.Data;
     }

     public void Release()
     {
         mReleased = true;
         mTaskQuery?.Release();
     }
 }
