/*
 * Picks and validates a coupon against an order. GetBestOne sorts the candidates by face value,
 * highest first, and returns the first one that isEnable accepts. isEnable checks status, weekday,
 * sharing and stacking rules, then calls CheckPriceAllow for the spending threshold. Every
 * rejection is raised as an exception through Err, so isEnable either returns true or throws. An
 * accepted voucher may have its price lowered in place to what the order still owes.
 */
using Ride.module.coupon;
using Ride.module.order.model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ride.util
{
    public static class CouponUtils
    {

        /// <summary>
        /// Sorts coupon_list in place, so the caller's list order changes. If the sort fails, it is
        /// only logged and the scan runs over the list as it stands. Only the message of the last
        /// rejected voucher is kept. An empty list, or one where every voucher is rejected, throws.
        /// </summary>
        public static Voucher GetBestOne(List<Voucher> coupon_list, Order order)
        {
            try
            {
                // Comparing v2 before v1 gives descending order by price trimmed to two places,
                // e.g. 30, 20, 5, so the largest usable coupon is tried first.
                coupon_list.Sort((v1, v2) => DecimalUtils.Trim(v2.price, 2).CompareTo(DecimalUtils.Trim(v1.price, 2)));
            }
            catch (System.Exception e)
            {
                LogHelper.Error(e, "Sort异常");
            }

            Voucher b = null;
            string error = null;
            foreach (Voucher voucher in coupon_list)
            {
                try
                {
                    if (isEnable(voucher, order))
                    {
                        b = voucher;
                        break;
                    }
                }
                catch (System.Exception e)
                {
                    error = e.Message;
                }
            }
            if (b == null)
            {
                throw new System.Exception(TextUtils.isEmpty(error) ? "优惠券不可用" : "优惠券不可用：" + error);
            }

            return b;
        }

        /**
	 * 是否可以使用
	 */
        public static bool isEnable(Voucher voucher, Order order, List<Voucher> mVoucherList = null)
        {
            //是否可用
            string statusx = voucher.status;
            // An empty status counts as usable. Any status other than 未使用 rejects the voucher,
            // with that status in the message.
            if (!string.IsNullOrEmpty(statusx) && !statusx.Equals("未使用"))
            {
                Err("该券" + statusx);
            }
            string week_days = voucher.week_days;
            if (!string.IsNullOrEmpty(week_days))
            {
                // DayOfWeek numbers Sunday as 0, so it is mapped to 7 and days run from 1 (Monday)
                // to 7 (Sunday). On a Sunday, a week_days of "1,2,3,4,5" has no 7 and the voucher
                // is refused.
                var d = (int) DateTime.Now.DayOfWeek;
                d = (d == 0) ? 7 : d;
                if (!week_days.Contains(d.ToString() ?? ""))
                {
                    Err("该券在当前时间不可用");
                }
            }
            // Only an explicit 否 forbids sharing. In that case, any discount-type payment already
            // on the order, other than 抹零, rejects the voucher.
            var not_allow_other_discount = !TextUtils.isEmpty(voucher.allow_other_discount) && voucher.allow_other_discount.Equals("否");
            foreach (var payMethod in (order.pay_list.Where((payMethod) => payMethod.type.Equals("优惠") && !payMethod.name.Equals("抹零"))))
            {
                if (not_allow_other_discount)
                    Err("该券不与其他优惠共享");
            }

            // A stack_num of 0 means no stacking limit. Otherwise, coupon discounts whose card
            // number starts with SV or sv are counted. With stack_num 2 and two such coupons
            // applied, the count of 2 reaches the limit and a third is refused.
            if (voucher.stack_num != 0)
            {
                var count = order.pay_list.Count((payMethod => payMethod.type.Equals("优惠") && payMethod.is_coupon && (payMethod.card_no.StartsWith("SV") || payMethod.card_no.StartsWith("sv"))));
                if (voucher.stack_num <= count)
                    Err("该类型券最多可用" + voucher.stack_num + "张");
            }

            // sum becomes the ceiling for this voucher's value. It is only filled here when
            // except_cate_id is set, from the real prices of items whose category id is not
            // matched as "id," or ",id" in that list.
            var sum = 0f;
            var voucher_price = DecimalUtils.Parse(voucher.price);
            var except_cate_id = voucher.except_cate_id;
            if (!string.IsNullOrEmpty(except_cate_id))
            {
                sum += order.pro_list.Where((pro => !except_cate_id.Contains(pro.CateId + ",") && !except_cate_id.Contains("," + pro.CateId))).Sum(pro => pro.GetRealPrice());
            }

            var voucher_type = voucher.type;
            // For a combo voucher, the value comes from the first matching combo item's single
            // original price instead of voucher.price. If no such item exists, the voucher is
            // refused.
            if (!string.IsNullOrEmpty(voucher_type) && voucher_type.Equals("套餐券"))
            {
                OrderPro op = null;
                foreach (var pro in order.pro_list.Where((pro => (pro.ProId.Equals(voucher.package_proid) && pro.IsCombo()))))
                {
                    op = pro;
                    voucher_price = op.GetSingleOriginalPrice();
                    break;
                }

                if (op == null)
                    Err("未找到套餐商品:" + voucher.name);
            }

            // A zero ceiling (no exclusion list, or nothing left after exclusion) falls back to
            // the unpaid amount, and so does one above it. The voucher therefore never covers more
            // than is still owed.
            sum = DecimalUtils.Trim(sum, 2);
            var order_last_price = order.getUnpaidPrice();
            if (sum == 0 || sum > order_last_price)
                sum = order_last_price;

            CheckPriceAllow(voucher, order, mVoucherList);

            // Caps the voucher in place: a voucher worth 20 on an order with 15 unpaid gets its
            // price set to 15, and that is the value GetBestOne returns.
            if (voucher_price > sum)
            {
                voucher.price = DecimalUtils.Trim2Str(sum);
            }
            return true;
        }

        /// <summary>
        /// Throws unless the real price of eligible items, less thresholds already consumed by used
        /// vouchers, reaches voucher.limit. Items discounted from 特价促销 count only when
        /// special_participation is Y.
        /// </summary>
        public static void CheckPriceAllow(Voucher voucher, Order order, List<Voucher> mVoucherList = null)
        {
            /**
             * 是否不与优惠共享
             */


            var v_limit = DecimalUtils.Parse(voucher.limit);
            var v_not_discount = voucher.allow_other_discount;
            // Any non-empty value other than 是 drops discounted, gift and promotion-reduced items
            // from the eligible total.
            var exclude_discount_pro = !string.IsNullOrEmpty(v_not_discount) && !v_not_discount.Equals("是");

            /**
             * 特价商品是否参与
             */
            var specialParty = !TextUtils.isEmpty(voucher.special_participation) && voucher.special_participation.Equals("Y");
            /**
             * 排除商品
             */
            var except_categorys = voucher.range_except_categorys;
            var except_pros = voucher.range_except_pros;
            var except_uppliers = voucher.range_except_suppliers;
            // Ids are wrapped in commas so that matching is by whole id: "12,3" becomes ",12,3,",
            // which contains ",3," but not ",2,".
            if (!string.IsNullOrEmpty(except_categorys))
                except_categorys = "," + except_categorys + ",";
            if (!string.IsNullOrEmpty(except_pros))
                except_pros = "," + except_pros + ",";
            if (!string.IsNullOrEmpty(except_uppliers))
                except_uppliers = "," + except_uppliers + ",";

            var rang_pro_ids = "";
            var rang_cate_ids = "";
            var rang_uppliers_ids = "";

            var range_type = voucher.range_type;
            var range_list = voucher.range_list;
            if (!TextUtils.isEmpty(range_type) && !TextUtils.isEmpty(range_list))
            {
                range_list = "," + range_list + ",";
                // Only one range kind applies. It is the first of category, product or supplier
                // found in range_type. An empty type or list leaves all items in range.
                if (range_type.Contains("分类"))
                {
                    rang_cate_ids = range_list;
                }
                else if (range_type.Contains("商品"))
                {
                    rang_pro_ids = range_list;
                }
                else if (range_type.Contains("供应商"))
                {
                    rang_uppliers_ids = range_list;
                }
            }

            /**
             * 选出可用商品
             */
            var priceSum = (from pro in order.pro_list
                            where !exclude_discount_pro || (!pro.IsDiscounted() && !pro.IsGift && !pro.HasReduceOfPromotion())
                            let cate_id = "," + pro.CateId + ","
                            let pro_id = "," + pro.ProId + ","
                            let supplier_id = "," + pro.SupplierId + ","
                            where TextUtils.isEmpty(except_pros) || !except_pros.Contains(pro_id)
                            where TextUtils.isEmpty(rang_pro_ids) || rang_pro_ids.Contains(pro_id)
                            where TextUtils.isEmpty(rang_cate_ids) || rang_cate_ids.Contains(cate_id)
                            where TextUtils.isEmpty(except_categorys) || !except_categorys.Contains(cate_id)
                            where TextUtils.isEmpty(rang_uppliers_ids) || rang_uppliers_ids.Contains(supplier_id)
                            where TextUtils.isEmpty(except_uppliers) || !except_uppliers.Contains(supplier_id)
                            where specialParty || !pro.IsDiscounted() || !pro.DiscountFrom.Equals("特价促销")
                            select pro.GetRealPrice()).Sum();

            // Each voucher in mVoucherList marked 已使用 uses up its own limit. With 100 eligible,
            // one used voucher with limit 80, and this voucher's limit at 50, only 20 remains and
            // the check fails.
            if (mVoucherList?.Count > 0)
            {
                var sum = mVoucherList.Where((voucher1 => voucher1.status.NotEmpty() && voucher1.status.Equals("已使用"))).Sum((vou => DecimalUtils.Trim(vou.limit, 2)));
                priceSum -= sum;
            }

            if (priceSum < v_limit)
            {
                Err("不满足优惠券规定商品优惠门槛" + v_limit + "元");
            }
        }
        /// <summary>
        /// Every coupon rejection goes through here as a plain Exception carrying the message,
        /// which GetBestOne collects.
        /// </summary>
        private static void Err(string errMsg)
        {
            throw new Exception(errMsg);
        }
    }
}
