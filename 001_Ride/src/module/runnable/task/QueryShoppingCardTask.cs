/*
 * Looks up a shopping card by id on the server and returns it. It raises an error through Error
 * when the id is empty, when the request fails CheckResult, or when the result reports notFound.
 */
using Ride.module.shoppingcard;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.util;

namespace Ride.module.runnable.task
{
    public class QueryShoppingCardTask : BaseTask<ShoppingCard>
    {
        public const string ERROR_NOT_FOUND = "ERROR_NOT_FOUND";

        private string mCardId;

        public QueryShoppingCardTask(string cardId)
        {
            mCardId = cardId;
        }

        protected override ShoppingCard Go()
        {
            if (IsEmpty(mCardId)) Error("购物卡ID不能为空", "1");

            // 请求服务端，查询购物卡
            var param = Map("id", mCardId);
            var result = HttpRequester.PostSync<QueryShoppingCardByIdResult>(
                ApiClient.QUERY_SHOPPING_CARD,
                param
            );

            // 请求失败
            CheckResult(result);

            if (result.notFound())
            {
                // The ERROR_NOT_FOUND code lets callers tell a missing or unbound card apart from
                // the code 1 used for an empty id.
                Error("找不到或该购物卡未绑定", ERROR_NOT_FOUND);
            }

            var mShoppingCard = result.result;

            LogHelper.Info("购物卡刷卡：ID:" + mCardId + "，NO:" + mShoppingCard.no);

            return mShoppingCard;
        }

    }
}
