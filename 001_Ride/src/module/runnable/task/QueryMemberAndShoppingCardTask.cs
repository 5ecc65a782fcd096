/*
 * Looks up either a member or a shopping card by the same code, chosen by the payment name. "会员余额"
 * runs QueryMemberTask and "购物卡" runs QueryShoppingCardTask. The found object goes into the
 * matching field of a new MemberAndShoppingCard.
 */
using Ride.module.member.model;
using Ride.module.memberAndShoppingCard;
using Ride.util;
using System;

namespace Ride.module.runnable.task
{
    /**
     * 通过会员号查询会员信息，购物卡卡号查询购物卡余额
     */
    public class QueryMemberAndShoppingCardTask : BaseTask<MemberAndShoppingCard>
    {
        private MemberAndShoppingCard memberAndShoppingCard;
        private string mCode;
        private string mPayname;

        public QueryMemberAndShoppingCardTask(string mCode, string payname)
        {
            this.mCode = mCode;
            mPayname = payname;
        }

        protected override MemberAndShoppingCard Go()
        {
            if (IsEmpty(mCode)) Error("卡号不能为空");
            MemberAndShoppingCard memberAndShoppingCard = new MemberAndShoppingCard();
            // Any other payment name returns an object with both fields left null.
            if (mPayname.Equals("会员余额"))
            {
                var task = new QueryMemberTask(mCode).Exec();
                if (task.Data == null) Error("未找到该会员，请确认卡号" + mCode + "是否正确");
                memberAndShoppingCard.member = task.Data;
            }
            else if (mPayname.Equals("购物卡"))
            {
                var task = new QueryShoppingCardTask(mCode).Exec();
                if (task.Data == null) Error("未找到该购物卡，请确认卡号" + mCode + "是否正确");
                memberAndShoppingCard.shoppingCard = task.Data;
            }

            return memberAndShoppingCard;
        }
    }
}
