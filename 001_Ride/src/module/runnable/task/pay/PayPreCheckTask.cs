/*
 * Checks before payment that a pending points-deduction payment can be covered. There is nothing
 * to check if the order has no such payment or it is already paid; otherwise the order needs a
 * member with a card number and enough points. Example: deduct_bonus 500 against a balance of 300
 * fails.
 */
using System;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.runnable.task.pay
{
    public class PayPreCheckTask : BaseTask<bool>
    {
        private readonly Order mOrder;

        public PayPreCheckTask(Order order)
        {
            mOrder = order;
        }

        protected override bool Go()
        {
            PayMethod bonusTradePay = mOrder.getBonusTradePay();
            if (bonusTradePay == null || bonusTradePay.paid) 
                return true;

            Member member = mOrder.member;
            if (member == null)
                Error("抵抗积分需先登录会员");

            var cardNo = member.card_no;
            float deductBonus = bonusTradePay.deduct_bonus;

            if (cardNo.IsEmpty())
                Error("会员号为空");

            if (deductBonus.CompareTo(member.bonus) > 0)
                Error($"会员积分不足，抵扣需要积分：{deductBonus}");

            return true;
        }
    }
}
