/*
 * Applies a per-unit price reduction to order lines bought in whole multiples of a set quantity,
 * and removes it again. setup totals the eligible quantity per product id plus style id and rounds
 * each total down to a multiple of the row's per_order_limit. It then tags lines up to that
 * quantity with this promotion's id, stores list price minus promotion price in
 * PromotionStagedDiffPrice, and splits the line that crosses the limit. cancelPromotion zeroes
 * that difference and clears the id on every tagged line.
 */
using System.Linq;
using Ride.module.order;
using Ride.module.order.model;
using Ride.util;

namespace Ride.module.promotion.promotionactivity.handler
{
    //满件价优惠促销方式下根据指定商品总数设置指定数量x促销折扣金额差价差价为 参加的数量x原价 - 参加的数量x促销价格
    //满件差价优惠促销方式下根据指定商品数量设置
    public class MeetCountReducePromotionHandler : PromotionHandler
    {
        public MeetCountReducePromotionHandler(PromotionActivity promotion) : base(promotion) { }

        public override bool cancelPromotion()
        {
            var isMeet = false;
            var pros = OrderManager.Get().GetPros();
            var promo = pros.Where(pro => !string.IsNullOrEmpty(pro.PromotionId) && pro.PromotionId.Equals(GetPromotionId()));
            foreach (var orderPro in promo)
            {
                orderPro.PromotionStagedDiffPrice = 0;
                orderPro.PromotionId = "";
                isMeet = true;
            }
            return isMeet;

        }


        public override bool setup()
        {
            if (mPromotion == null) return false;

            var isMeet = false;

            var pros = OrderManager.Get().GetPros();
            //修改参加的满减促销活动的商品列表 以及促销活动的商品列表
            //restResult: result:key货号款号 value:行数据
            var restResult = GetResultProMap();

            // proCount sums the eligible quantity per key. storageMap and priceMap hold the result
            // row's per_order_limit and its promotion price trimmed to two decimals, each set once
            // per key.
            var proCount = new Map<string, float>();
            var storageMap = new Map<string, float>();
            var priceMap = new Map<string, float>();
            //可用参加商品数量Map
            foreach (var pro in pros)
            {
                if (!isOnSale(pro)) continue;
                //过滤当前不可用活动的商品
                if ((!TextUtils.isEmpty(pro.PromotionId) || pro.HasDiscounts()) || pro.IsUnDiscount()) continue;
                var proDTO = restResult;
                //获取该促销活动中可以参加的商品（没改价）
                var key = pro.ProId + pro.StyleId;
                if (!proDTO.ContainsKey(key)) continue;
                var promPro = proDTO.Get(key);
                var num = pro.Num;
                if (!proCount.ContainsKey(key)) proCount.Put(key, 0f, KeyAlreadyExistAction.REPLACE);
                if (!storageMap.ContainsKey(key)) storageMap.Put(key, promPro.per_order_limit, KeyAlreadyExistAction.REPLACE);
                if (!priceMap.ContainsKey(key)) priceMap.Put(key, DecimalUtils.Trim(promPro.price, 2), KeyAlreadyExistAction.REPLACE);
                proCount.Put(key, proCount.Get(key) + (num), KeyAlreadyExistAction.REPLACE);
            }

            var satisfys = new Map<string, float>();
            foreach (var e in proCount)
            {
                var key = e.Key;
                if (!storageMap.ContainsKey(key)) continue;
                var num = e.Value;
                var limit = storageMap.Get(key);
                // Rounds the total down to whole multiples of the limit: 7 units with a limit of 3
                // give 2 × 3 = 6 units to reduce.
                var count = (int)(num / limit);
                satisfys.Put(key, count * limit, KeyAlreadyExistAction.REPLACE);
            }


            //遍历购物车商品
            for (var i = 0; i < pros.Count; i++)
            {
                var pro = pros[i];

                //已改价
                if (!isOnSale(pro)) continue;
                //过滤当前非减价状态
                if ((!TextUtils.isEmpty(pro.PromotionId) || pro.IsGift || pro.HasReduceOfPromotion()) || pro.IsUnDiscount()) continue;
                var key = pro.ProId + pro.StyleId;
                //只处理参加该活动的款号
                if (!satisfys.ContainsKey(key)) continue;

                var num = pro.Num;
                var satisfy = satisfys.Get(key);
                if (satisfy <= 0)
                {
                    continue;
                }
                var count = satisfy;
                var diffPrice = priceMap.Get(key);

                // Lines already priced at or below the promotion price are skipped without using
                // up any of the key's quantity. Otherwise cost is the per-unit gap, for example 50
                // − 35 = 15.
                var price = pro.Price;
                //当参加活动的商品价格低于参加活动的最优惠折扣价
                if (diffPrice >= price) continue;
                //这个cost是标准价与促销价的差集
                var cost = price - diffPrice;

                //设置参加活动所需要的商品数量
                if (count.ToDecimal(4) >= num.ToDecimal(4))
                {
                    //购物车商品准备参加满减促销活动
                    pro.PromotionId = GetPromotionId();
                    //参加商品列表数据改变后，记录促销活动列表的差价
                    pro.PromotionStagedDiffPrice = cost;
                    // The whole line fits in the remaining quantity, so its Num is what gets
                    // subtracted below.
                    count = num;
                }
                else
                {
                    /*如果要参加的活动的商品的数量大于促销活动开始列表的中的商品数量，
                      将购物车中的该商品拆分为两项*/
                    var num1 = DecimalUtils.Trim(count, 4);
                    // The line keeps the remaining quantity and an untagged copy takes the rest.
                    // With 2 units left and a line of 3, the line keeps 2 and the copy 1, leaving
                    // nothing for the key.
                    var num2 = DecimalUtils.Trim(num - count, 4);
                    var proDiscount = pro.Copy();
                    pro.Num = num1;
                    proDiscount.Num = num2;
                    proDiscount.PromotionId = "";
                    pro.PromotionStagedDiffPrice = cost;
                    pro.PromotionId = GetPromotionId();
                    //插入新增的拆解完成的订单项
                    var cPos = i++;
                    pros.Insert(cPos, proDiscount);
                }
                //已参加活动的商品同时更新优惠总量
                satisfy -= count;
                // The remaining quantity for the key drops by the units just tagged: 6 left minus
                // a line of 4 leaves 2.
                satisfys.Put(key, satisfy, KeyAlreadyExistAction.REPLACE);
                isMeet = true;
            }

            if (isMeet) OrderManager.Get().GetOrder().SetIsDiscount(true);

            return isMeet;

        }

        public override double TrialDiscount(OrderPro pro)
        {
            return pro.Price;
        }

        /// <summary>
        /// Product conditions are checked against GetResultProMap here, and category conditions
        /// match only direct keys of the condition map, with no subset ids.
        /// </summary>
        private bool isOnSale(OrderPro pro)
        {
            if (pro.IsHandChangePrice) return false;
            if (IsExcept(pro)) return false;
            if (pro.ProId.IsEmpty()) return false;
            var type = GetConditionType();
            switch (type)
            {
                case "all":
                    return true;
                case "product":
                    var key = pro.ProId + pro.StyleId;
                    return GetResultProMap().ContainsKey(key);
            }

            string id;
            switch (type)
            {
                case "category":
                    id = pro.CateId;
                    break;
                case "supplier":
                    id = pro.SupplierId;
                    break;
                case "brand":
                    id = pro?.BrandId;
                    break;
                default:
                    id = "";
                    break;
            }
            var map = GetConditionMap();
            return map != null && map.ContainsKey(id);
        }

    }
}
