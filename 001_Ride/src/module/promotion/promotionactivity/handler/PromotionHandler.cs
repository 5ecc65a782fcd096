/*
 * Base class for the promotion handlers. It holds one promotion activity and exposes its data
 * through thin pass-through getters, while subclasses implement setup, cancelPromotion and
 * TrialDiscount against the current order. Every getter reads mPromotion directly, so calling one
 * on a handler built with a null activity throws.
 */
using System.Collections.Generic;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.promotion.promotionactivity.handler
{
    public abstract class PromotionHandler
    {
        protected PromotionActivity mPromotion;
        public abstract bool cancelPromotion();


        public abstract bool setup();

        public abstract double TrialDiscount(OrderPro pro);

        protected PromotionHandler(PromotionActivity promotion)
        {
            this.mPromotion = promotion;
        }

        /// <summary>
        /// Sets the rate and its source label on the line and tags the line with this activity's
        /// id, which is the value the subclasses' cancelPromotion methods match on.
        /// </summary>
        public void SetDiscount(OrderPro product, float discount_rate, string discount_from)
        {
            product.SetDiscountRate(discount_rate, discount_from);
            product.PromotionId = mPromotion.id;
        }

        public bool HasResultPro()
        {
            return mPromotion.HasResultPro();
        }

        public List<PromotionPro> GetProCondition()
        {
            return mPromotion.GetConditionPro();
        }

        public List<PromotionPro> GetProResult()
        {
            return mPromotion.GetResultPro();
        }

        public Map<string, PromotionPro> GetConditionProMap()
        {
            return mPromotion.GetConditionProMap();
        }

        public Map<string, PromotionPro> GetResultProMap()
        {
            return mPromotion.GetResultProMap();
        }

        public Map<string, PromotionCondition> GetConditionMap()
        {
            return mPromotion.GetConditionMap();
        }

        public string GetConditionType()
        {
            // A null condition type becomes an empty string, so subclasses can switch on it and
            // call Equals without a null check.
            var conditionType = mPromotion.GetConditionType();
            return conditionType ?? "";
        }

        public bool HasConditionPro()
        {
            return mPromotion.HasConditionPro();
        }

        public string GetPromotionId()
        {
            return mPromotion.id;
        }

        public List<FullFold> GetFullFold()
        {
            return mPromotion.GetFullFold();
        }

        public bool IsExcept(OrderPro pro)
        {
            return mPromotion.IsExcept(pro);
        }
    }
}
