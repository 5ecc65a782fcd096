/*
 * Fetches member details by a code that is sent as both a phone number and a membership number.
 */
using Ride.module.member.model;
using Ride.module.other;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.util;

namespace Ride.module.runnable.task
{
    /**
     * 通过会员号查询会员信息
     */
    public class QueryMemberTask : BaseTask<Member>
    {
        string mCode;

        public QueryMemberTask(string mCode)
        {
            this.mCode = mCode;
        }

        protected override Member Go()
        {
            if (IsEmpty(mCode)) Error("会员号不能为空");
            // Listeners are notified of the search before the request is sent, whatever the
            // request's result.
            OpEventBus.Get().NotifySearchMember(mCode);
            // The same code goes into both phone and vip_no, so one input can match either field.
            var param = Map("phone", mCode).Put("vip_no", mCode);
            var result = HttpRequester.PostSync<QueryMemberResult>(ApiClient.QUERY_MEMBER, param);
            CheckResult(result);
            var member = result.result;
            if (member == null) Error("找不到该会员");
            // card_no is replaced by vip_no when vip_no is non-empty; otherwise card_no keeps the
            // server's value.
            if (!string.IsNullOrEmpty(member.vip_no)) member.card_no = member.vip_no;

            return member;
        }
    }
}
