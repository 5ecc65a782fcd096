/*
 * Holds one sale in progress: its line items, a list of payment and discount lines, the logged-in
 * member and staff, and order and serial numbers that are created on first use. Totals come from
 * pro_list. pay_list mixes real payments, typed "支付", with derived discount lines, typed "优惠".
 * recountDiscountPrice rebuilds the discount lines' amounts from the per-item pricing fields.
 * Member login, friend pricing, logout and each cancel method first change item pricing and then
 * call recountDiscountPrice, so that pay_list matches the items again. Many of these mutators hold
 * a lock on the order while they work.
 */
using Ride.module.order.@event;
using Ride.module.promotion.promotionactivity;
using Ride.module.promotion.promotionplan;
using Ride.module.setting;
using Ride.module.shop;
using Ride.util;
using System;
using System.Collections.Generic;
namespace Ride.module.order.model
{
    public class Order
    {
        /// <summary>
        /// -1 means no serial number has been drawn yet. getSerialNoStr, getHangUpNoStr and
        /// getSerialNoInt fill it on first call, and clear() sets it back to -1.
        /// </summary>
        private int serial_no = -1;
		/// <summary>
		/// Order number, created on first getNo() call when empty; clear() empties it so the next
		/// getNo() makes a new one.
		/// </summary>
		private string no { get; set; }
		public string remark { get; set; } = "";
		public string create_time { get; set; } = "";
		public string finish_time { get; set; } = "";
		public module.member.model.Member member { get; set; }
		public module.shop.model.Staff sale_staff { get; set; }
		public module.shop.model.Staff staff { get; set; }
		/// <summary>
		/// Added into GetRealPaidPrice together with save_price; clear() resets both to zero.
		/// </summary>
		public float change_price { get; set; } = 0;
		public float save_price { get; set; }
		public bool isFriendPrice { get; set; } = false;
		public string type { get; set; } = "销售";
		public bool isSetOrderBargain { get; set; } = false;
		public string shoppe_code { get; set; }
		public CouponBundle coupon_bundle { get; set; }
		public bool isManuallyAffirm { get; set; } = false;
		public float now_deduct_present_wallet { get; set; } = 0;
		public float now_deduct_cash_balance { get; set; } = 0;

		/// <summary>
		/// Items being sold; every price total and the discount lines rebuilt by
		/// recountDiscountPrice are derived from this list.
		/// </summary>
		public List<OrderPro> pro_list = new List<OrderPro> { };
		public List<OrderPro> gift_pro_list = new List<OrderPro> { };
		public List<module.product.model.Product> need_refund_pro_list = new List<module.product.model.Product> { };
		/// <summary>
		/// Mixed list of payments ("支付") and discount lines ("优惠"). getPaidPrice sums both kinds,
		/// while getPayTypePrice sums only the "支付" lines.
		/// </summary>
		public List<PayMethod> pay_list = new List<PayMethod> { };

		/// <summary>
		/// Only stored and read through SetIsDiscount and GetIsDiscount; no pricing method in this
		/// class reads it.
		/// </summary>
		public bool IsDiscount = false;

		/// <summary>
		/// 消费得积分
		/// </summary>
		public string consume_bonus { get; set; }

		/// <summary>
		/// 是否为取消退货单
		/// </summary>
		/// <returns></returns>
		public bool IsRefundOrder()
		{
			// A null or empty type is rejected by NotEmpty before the comparison runs.
			return type.NotEmpty() && type.EqualsAnyOne("退货单");
		}

		/// <summary>
		/// 是否为现金取消退货单
		/// </summary>
		/// <returns></returns>
		public bool IsCashRefundOrder()
        {
			return type.NotEmpty() && type.Equals("现金退货单");
		}

		/// <summary>
		/// 获取优惠金额
		/// </summary>
		/// <returns></returns>
		public float getDiscountsPrice()
		{
			// Only lines typed "优惠" count, whatever their name. The sum is trimmed once at the
			// end, not per line.
			float result = 0;
			foreach (PayMethod method in pay_list)
			{
				if (method.type.Equals("优惠"))
				{
					result += method.price;
				}
			}
			return DecimalUtils.Trim(result, 2);
		}

		/// <summary>
		/// 获取已支付金额
		/// </summary>
		/// <returns></returns>
		public float getPaidPrice()
		{
			float result = 0;
			foreach (PayMethod method in pay_list)
			{
				result += method.price;
			}
			return DecimalUtils.Trim(result, 2);
		}

		/// <summary>
		/// 获取未支付的金额
		/// </summary>
		/// <returns></returns>
		public float getUnpaidPrice()
		{
			float totalPrice = getTotalPrice();
			float paidPrice = getPaidPrice();
			// 未付款
			return DecimalUtils.Trim((decimal)totalPrice - (decimal)paidPrice, 2);
		}

		public float getPayTypePrice()
		{
			float result = 0;
			foreach (PayMethod method in pay_list)
			{
				if (method.type.Equals("支付")) result += method.price;
			}

			return DecimalUtils.Trim(result, 2);
		}

		public float GetRealPaidPrice()
		{
			// Real money received: the "支付" lines plus change_price plus save_price, trimmed to
			// two decimals.
			return DecimalUtils.Trim(getPayTypePrice() + change_price + save_price, 2);
		}

		public void fraction(float fraction_price,Boolean isAuto = false,bool reset = false)
		{
			// Only the first "抹零"/"优惠" line is touched. The method returns right after
			// pay_list.Remove, so the foreach never steps on a changed list. Without reset the
			// amount accumulates: an existing 0.30 plus 0.05 gives 0.35; with reset the line
			// becomes 0.05. A zero amount removes the line, or adds nothing when there is none.
			foreach (PayMethod method in pay_list)
			{
				if (method.name.Equals("抹零") && method.type.Equals("优惠"))
				{
					if (fraction_price == 0)
					{
						pay_list.Remove(method);
					}
					else
					{
						method.price = DecimalUtils.Trim(reset ? fraction_price : method.price + fraction_price, 2);
					}
					return;
				}
			}

			if (fraction_price == 0) return;
			pay_list.Add(PayMethod.newCleanFractionPaymethod(fraction_price, isAuto));
		}

		public void NegotiatedPrice(float fraction_price, Boolean isAuto = false, bool reset = false)
		{
			// An existing "议价优惠" line is removed and replaced by a new one with the given amount,
			// even when that amount is zero. A new line is added only when none exists and the
			// amount is non-zero.
			foreach (PayMethod method in pay_list)
			{
				if (method.name.Equals("议价优惠") && method.type.Equals("优惠"))
				{
					pay_list.Remove(method);
					pay_list.Add(PayMethod.newNegotiatedPricePaymethod(fraction_price));
					return;
				}
			}

			if (fraction_price == 0) return;
			pay_list.Add(PayMethod.newNegotiatedPricePaymethod(fraction_price));
		}

		public float getFractionPrice()
		{
			foreach (PayMethod method in pay_list)
			{
				// Returns the first matching line's amount; zero when there is no such line.
				if (method.name.Equals("抹零") && method.type.Equals("优惠")) return DecimalUtils.Trim(method.price, 2);
			}

			return 0;
		}

		public float getCouponDiscountPrice()
		{
			float result = 0;
			foreach (PayMethod method in pay_list)
			{
				// Each coupon line is trimmed before it is added, and the sum itself is returned
				// untrimmed.
				if (method.is_coupon && method.type.Equals("优惠")) result += DecimalUtils.Trim(method.price, 2);
			}

			return result;
		}

		public float getCouponDiscountCountByName(string name)
		{
			// Counts coupon lines with this name regardless of their type, and returns the integer
			// count as a float.
			int result = 0;
			foreach (PayMethod method in pay_list)
			{
				if (method.is_coupon && method.name.Equals(name)) result++;
			}

			return result;
		}

		public float orderRealityPrice { get; set; }
		public float getTotalPrice()
		{
			// Uses original prices, so discounts never lower this total; the discounts live as
			// lines in pay_list.
			return getProOriginalPrice();
		}

		public float getProRealPrice()
		{
			float result = 0;
			foreach (OrderPro pro in pro_list)
			{
				result += pro.GetRealPrice();
			}
			return DecimalUtils.Trim(result, 2);
		}

		public float getRealPrice()
		{
			return DecimalUtils.Trim(getProRealPrice(), 2);
		}

		public float getProOriginalPrice()
		{
			float result = 0;
			foreach (OrderPro pro in pro_list)
			{
				result += pro.GetTotalOriginalPrice();
			}
			return DecimalUtils.Trim(result, 2);
		}

		/// <summary>
		/// 打折
		/// </summary>
		/// <param name="discountRate"></param>
		/// <param name="force"></param>
		/// <param name="discount_from"></param>
		public void discount(float discountRate, bool force = false, string discount_from = "整单打折")
		{
			foreach (OrderPro pro in pro_list)
			{
				// Without force, an item is re-rated only if it has no discount yet or was
				// discounted by the whole-order discount itself. It must also carry no PromotionId
				// and must not be marked undiscountable.
				if (force || ((!pro.IsDiscounted() || pro.DiscountFrom == "整单打折") && string.IsNullOrEmpty(pro.PromotionId) && !pro.IsUnDiscount()))
				{
					// A rate above 1 first resets Price to OriginalPrice and then multiplies it.
					// For example, original 10 at rate 1.2 becomes Price 12.00. The reset stops
					// repeated calls from compounding the rate.
					if (discountRate > 1)
					{
						pro.Price = pro.OriginalPrice;
						pro.Price = DecimalUtils.Trim(discountRate * pro.Price, 2);
					}
					pro.SetDiscountRate(discountRate, discount_from);
				}
			}

			// Brings the discount line in pay_list in step with the new item rates.
			recountDiscountPrice();
		}

		/// <summary>
		/// 是否商品折扣活动
		/// </summary>
		/// <param name="isDiscount"></param>
		public void SetIsDiscount(bool isDiscount = false)
		{
			IsDiscount = isDiscount;
		}

		public bool GetIsDiscount()
		{
			return IsDiscount;
		}

		public void recountDiscountPrice()
		{
			// 折扣
			float discount = 0;
			// 赠送总金额
			float gift_amount = 0;
			// 积分换购
			float points = 0;
			float all_points = 0;
            // 会员价商品
            float meberprice_tmp = 0;
            // 促销商品
            float promotion_tmp = 0;
            // 满减/满礼商品
            float stage_promotion_temp = 0;
            // 套餐折上折商品
            float combo_promotion_temp = 0;
            // 专柜折上专柜折商品
            float special_combo_promotion_temp = 0;
            float SecondSpecial_temp = 0;
			float FriendVip_temp = 0;
			float FriendVipPrice_temp = 0;
			float extraspecial_temp = 0;
			float SecondSpecialPrice_temp = 0;
			float MassRetailPrice_temp = 0;

			// First pass: sum each discount category over the items. A gift only adds to
			// gift_amount and skips all other categories.
			foreach (OrderPro product in pro_list)
			{
				if (product.IsGift)
				{
					gift_amount += product.GetGiftPrice();
					continue;
				}

				if (product.IsDiscounted())
				{
					discount += product.getDiscountedPrice();
					if (product.isFriendPro && product.DiscountFrom.Equals("特价促销"))
					{
						FriendVip_temp += product.getDiscountedPrice();
					}
				}

				// Member price and the promotion/special-price categories are exclusive per item.
				// Only items without member price reach the promotion, staged, combo, points and
				// special-price sums below.
				if (product.UseVipPrice())
				{
					meberprice_tmp += DecimalUtils.Trim(product.GetTotalOriginalPrice() - product.getVipPrice(), 2);
					if(product.isFriendPrice) FriendVipPrice_temp += DecimalUtils.Trim(product.GetTotalOriginalPrice() - product.getVipPrice(), 2);
				}
				else
				{
                    float num = product.Num;
                    float float1 = product.PromotionDiffPrice;
					// A promotion difference above zero at two decimals counts the item under
					// promotion_tmp. In that case its staged (满减/满礼) difference is not added.
					if (DecimalUtils.Diff(float1, 0d, 2) > 0)
					{
						float float2 = product.GetTotalOriginalPrice();
						// For the promotion category the amount is taken from the item's total
						// original price minus GetSingleRealPriceV2, not from PromotionDiffPrice
						// itself.
						float float3 = product.GetSingleRealPriceV2();
						promotion_tmp += DecimalUtils.Trim(float2 - float3, 2);
					}
					else
					{
						// Per-unit differences are multiplied by Num. For example, a staged
						// difference of 2.5 on 3 units adds 7.50.
						float float1_2 = product.PromotionStagedDiffPrice;
						if (float1_2 > 0)
						{
							stage_promotion_temp += DecimalUtils.Trim(float1_2 * num, 2);
						}
					}

					float float2_1 = product.PromotionComboDiffPrice;
					if (float2_1 > 0)
					{
						combo_promotion_temp += DecimalUtils.Trim(float2_1 * num, 2);
					}

					float float3_1 = product.PromotionSpecialComboDiffPrice;
					if (float3_1 > 0)
					{
						special_combo_promotion_temp += DecimalUtils.Trim(float3_1 * num, 2);
					}

					// Points trade needs a positive trade_price and UseBonus. all_points collects
					// trade_bonus × Num, and points collects the money value trade_price × Num.
					float int1 = product.trade_price;
					if (int1 > 0 && product.UseBonus())
					{
						all_points += DecimalUtils.Trim(product.trade_bonus * num, 2);
						points += DecimalUtils.Trim(int1 * num, 2);
					}

					// VIP日特价
					float float1_1 = 0;
					if (float1_1 > 0)
					{
						SecondSpecial_temp += DecimalUtils.Trim(float1_1 * num, 2);
					}
					float float4 = product.ExtraSpecialDiffPrice;
					if (float4 > 0)
					{
						extraspecial_temp += DecimalUtils.Trim(float4 * num, 2);
					}
					float float5 = product.SecondSpecialPriceDiffPrice;
					if (float5 > 0)
					{
                        SecondSpecialPrice_temp += DecimalUtils.Trim(float5 * num, 2);
					}
					float float6 = product.MassRetailDiffPrice;
					if (float6 > 0)
					{
						MassRetailPrice_temp += DecimalUtils.Trim(float6 * num, 2);
					}
				}
			}

			// Friend amounts are moved out of the general discount and member-price totals.
			// friendVipTotal then carries them as a single friend line.
			if (FriendVip_temp > 0) discount -= FriendVip_temp;
			if (FriendVipPrice_temp > 0) meberprice_tmp -= FriendVipPrice_temp;
			float friendVipTotal = FriendVipPrice_temp + FriendVip_temp;
			bool fd_discount_applyed = false, fd_gift_applyed = false, fd_vipprice_applyed = false;
			bool fd_promotion_applyed = false, fd_meetcountreduce_applyed = false;
			bool fd_combo_applyed = false, fd_specialcombo_applyed = false;
			bool fd_bonustrade_applyed = false;
			bool fd_proVipdate_applyed = false;
			bool fd_ExtraSpecial_applyed = false;
			bool fd_SecondSpecial_applyed = false;
			bool fd_MassRetailPrice_applyed = false;

			// The friend line is always removed first and then rebuilt from friendVipTotal, so it is never
			// counted twice.
			RemovePayByName("好友会员价优惠");

			// Second pass: each existing discount line of a known kind is either updated to its
			// new sum or removed when the sum is no longer positive. Its applied flag records that
			// no new line of that kind should be added later.
			for(int index = 0; index < pay_list.Count; index++)
			{
				PayMethod method = pay_list[index];
				// After RemoveAt(index--) the next item has shifted into the current slot, and the
				// decrement makes the loop examine it instead of skipping it.
				if (method.isDiscount())
				{
					if (discount > 0)
					{
						method.price = discount;
						fd_discount_applyed = true;
					}
					else pay_list.RemoveAt(index--);
				}
				else if (method.isGift())
				{
					if (gift_amount > 0)
					{
						method.price = gift_amount;
						fd_gift_applyed = true;
					}
					else pay_list.RemoveAt(index--);
				}
				else if (method.isVipPriceDiscount())
				{    // ReSharper disable once CompareOfFloatsByEqualityOperator
					if (meberprice_tmp > 0)
					{
						method.price = DecimalUtils.Trim(meberprice_tmp, 2);
						fd_vipprice_applyed = true;
					}
					else pay_list.RemoveAt(index--);
				}
				else if (method.isPromotionPay())
				{
					if (promotion_tmp > 0)
					{
						method.price = DecimalUtils.Trim(promotion_tmp, 2);
						fd_promotion_applyed = true;
					}
					else pay_list.RemoveAt(index--);
				}
				else if (method.isMeetCountReducePromotionPay())
				{
					if (stage_promotion_temp > 0)
					{
						method.price = DecimalUtils.Trim(stage_promotion_temp, 2);
						fd_meetcountreduce_applyed = true;
					}
					else pay_list.RemoveAt(index--);
				}
				else if (method.isComboReducePromotionPay())
				{
					if (combo_promotion_temp > 0)
					{
						method.price = DecimalUtils.Trim(combo_promotion_temp, 2);
						fd_combo_applyed = true;
					}
					else pay_list.RemoveAt(index--);
				}
				else if (method.isSpecialComboReducePromotionPay())
				{
					if (special_combo_promotion_temp > 0)
					{
						method.price = DecimalUtils.Trim(special_combo_promotion_temp, 2);
						fd_specialcombo_applyed = true;
					}
					else pay_list.RemoveAt(index--);
				}
				else if (method.isBonusTrade())
				{
					// With enough member points the line gets the new amounts. If points fall
					// short, the line is left as it is here and the shortfall is handled in the
					// block after the loop.
					if (points > 0 && isLogined())
					{
						// member is set here, because this branch requires a login; without one
						// the points-trade line is removed.
						if (member.bonus >= all_points)
						{
							method.price = DecimalUtils.Trim(points, 2);
							method.deduct_bonus = DecimalUtils.Trim(all_points, 2);
							fd_bonustrade_applyed = true;
						}
					}
					else pay_list.RemoveAt(index--);
				}
				else if (method.isVipDiscountQuotaReduce())
				{
					// Lines of this kind are always dropped on recount; no category here rebuilds
					// them.
					pay_list.RemoveAt(index--);
				}
				else if (method.isProVipDiacountDatePay())
				{
					if (SecondSpecial_temp > 0)
					{
						method.price = DecimalUtils.Trim(SecondSpecial_temp, 2);
						fd_proVipdate_applyed = true;
					}
					else pay_list.RemoveAt(index--);
				}
				else if (method.isProExtraSpecialDiffPrice())
				{ if(extraspecial_temp > 0)
                    {
						method.price = DecimalUtils.Trim(extraspecial_temp, 2);
						fd_ExtraSpecial_applyed = true;
                    }
					else pay_list.RemoveAt(index--);
				}
				else if (method.isProSecondSpecialPriceDiffPrice())
				{
					if (SecondSpecialPrice_temp > 0)
					{
						method.price = DecimalUtils.Trim(SecondSpecialPrice_temp, 2);
						fd_SecondSpecial_applyed = true;
					}
					else pay_list.RemoveAt(index--);
				}
				else if (method.isMassRetailPriceDiffPrice())
				{
					if (MassRetailPrice_temp > 0)
					{
						method.price = DecimalUtils.Trim(MassRetailPrice_temp, 2);
						fd_MassRetailPrice_applyed = true;
					}
					else pay_list.RemoveAt(index--);
				}
			}

			// Third step: append lines for categories that have a positive sum but had no existing
			// line.
			if (friendVipTotal > 0) pay_list.Add(PayMethod.newFriendVipPricePaymethod(friendVipTotal));
			if (!fd_discount_applyed && discount > 0) pay_list.Add(PayMethod.newDiscountPaymethod(discount));
			if (!fd_gift_applyed && gift_amount > 0) pay_list.Add(PayMethod.newGiftPaymethod(gift_amount));
			// ReSharper disable once CompareOfFloatsByEqualityOperator
			if (!fd_vipprice_applyed && meberprice_tmp != 0) pay_list.Add(PayMethod.newVipPricePaymethod(DecimalUtils.Trim(meberprice_tmp, 2)));
			// ReSharper disable once CompareOfFloatsByEqualityOperator
			if (!fd_promotion_applyed && promotion_tmp != 0) pay_list.Add(PayMethod.newPromotionPaymethod(DecimalUtils.Trim(promotion_tmp, 2)));
			// 积分换购
			if (!fd_bonustrade_applyed && points > 0 && isLogined())
			{
				float mbonus = member.bonus;
				if (mbonus >= all_points)
				{
					pay_list.Add(PayMethod.newBonusTradePayMethod(DecimalUtils.Trim(points, 2), DecimalUtils.Trim(all_points, 2), getNo()));
				}
				else
				{
					// Otherwise the points are shared out greedily. Items with the largest
					// Trade_bonus are taken whole while the remaining points exceed them. Larger
					// items with more than one unit wait for a partial split. Single units that
					// cannot be paid lose their points trade.
					List<OrderPro> upList = new List<OrderPro>();
					foreach (OrderPro pj in pro_list)
					{
						if (pj.UseBonus()) upList.Add(pj);
					}
					List<OrderPro> hadList = new List<OrderPro>();
					List<OrderPro> hasList = new List<OrderPro>();
					if (upList != null && upList.Count > 0)
					{
						var flag = true;
						while (flag)
						{
							// Each round removes one item from upList, so the loop ends after as
							// many rounds as it had items.
							OrderPro maxpj = GetMaxBonus(upList);
							if (mbonus > maxpj.Trade_bonus)
							{
								hadList.Add(maxpj);
								upList.Remove(maxpj);
								mbonus -= maxpj.Trade_bonus;
							}
							else
							{
								// A multi-unit item that cannot be covered whole goes to hasList
								// for a unit-by-unit split below.
								if (maxpj.Num > 1)
								{
									hasList.Add(maxpj);
									upList.Remove(maxpj);
								}
								else
								{
									CancelBonus(maxpj);
									upList.Remove(maxpj);
								}
							}
							if (upList.Count < 1)
							{
								flag = false;
							}
						}
					}
					// pbonus and pvalue sum the points spent and the money value granted for all
					// accepted items.
					float pbonus = 0;
					float pvalue = 0;
					if (hadList.Count > 0)
					{
						foreach (var pj in hadList)
						{
							pbonus += pj.Trade_bonus;
							pvalue += pj.trade_price * pj.Num;
						}
					}
					if (hasList.Count > 0)
					{
						var flag = true;
						while (flag)
						{
							// Partial items are handled from the smallest trade_bonus up, so the
							// leftover points cover as many cheap units as possible.
							OrderPro minpj = GetMinBonus(hasList);
							if (mbonus > minpj.trade_bonus)
							{
								// The number of units the leftover points can pay for. For
								// example, 250 points at 100 each gives 2 units: 200 points are
								// spent and 50 remain.
								int mintbonus = (int)Math.Floor(mbonus / minpj.trade_bonus * 1.0f);
								pbonus += minpj.trade_bonus * mintbonus;
								pvalue += minpj.trade_price * mintbonus;
								mbonus -= minpj.trade_bonus * mintbonus;
								//分开来放到购物车
								OrderPro js = minpj.Copy();
								js.Num = minpj.Num - mintbonus;
								minpj.Num = mintbonus;
								OrderManager.Get().addPro(js, false);
								//禁止积分换购
								CancelBonus(js);
								hasList.Remove(minpj);
							}
							else
							{
								//移除
								hasList.Remove(minpj);
								//禁止积分换购
								CancelBonus(minpj);
							}
							if (hasList.Count < 1)
							{
								flag = false;
							}
						}
					}

					// A line is written only when some value was granted. An existing points-trade
					// line is updated; otherwise a new one is appended.
					if (pvalue > 0)
					{
						var flag = false;
						foreach (var method in pay_list)
						{
							if (method.isBonusTrade())
							{
								method.price = DecimalUtils.Trim(pvalue, 2);
								method.deduct_bonus = DecimalUtils.Trim(pbonus, 2);
								flag = true;
							}
						}
						if (!flag) pay_list.Add(PayMethod.newBonusTradePayMethod(DecimalUtils.Trim(pvalue, 2), DecimalUtils.Trim(pbonus, 2), getNo()));
					}
				}
			}
			// ReSharper disable once CompareOfFloatsByEqualityOperator
			if (!fd_meetcountreduce_applyed && stage_promotion_temp > 0) pay_list.Add(PayMethod.newMeetCountReducePayMethod(DecimalUtils.Trim(stage_promotion_temp, 2)));
			// ReSharper disable once CompareOfFloatsByEqualityOperator
			if (!fd_combo_applyed && combo_promotion_temp > 0) pay_list.Add(PayMethod.newComboReducePayMethod(DecimalUtils.Trim(combo_promotion_temp, 2)));
			// ReSharper disable once CompareOfFloatsByEqualityOperator
			if (!fd_specialcombo_applyed && special_combo_promotion_temp > 0) pay_list.Add(PayMethod.newSpecialComboReducePayMethod(DecimalUtils.Trim(special_combo_promotion_temp, 2)));
			// ReSharper disable once CompareOfFloatsByEqualityOperator
			if (!fd_proVipdate_applyed && SecondSpecial_temp > 0) pay_list.Add(PayMethod.NewProVipDiacountDatePayMethodrice(DecimalUtils.Trim(SecondSpecial_temp, 2)));
			if (!fd_ExtraSpecial_applyed && extraspecial_temp > 0) pay_list.Add(PayMethod.NewProExtraSpecialDiffPrice(DecimalUtils.Trim(extraspecial_temp, 2)));
			// ReSharper disable once CompareOfFloatsByEqualityOperator
			if (!fd_SecondSpecial_applyed && SecondSpecialPrice_temp > 0) pay_list.Add(PayMethod.NewProSecondSpecialPriceDiffPrice(DecimalUtils.Trim(SecondSpecialPrice_temp, 2)));
			if (!fd_MassRetailPrice_applyed && MassRetailPrice_temp > 0) pay_list.Add(PayMethod.NewProMassRetailPriceDiffPrice(DecimalUtils.Trim(MassRetailPrice_temp, 2)));
		}
		private OrderPro GetMaxBonus(List<OrderPro> list)
		{
			// Assumes a non-empty list; callers only pass lists that still hold items. Ties keep
			// the earliest item.
			OrderPro data = list[0];
			for (int i = 0; i < list.Count; i++)
			{
				if (data.Trade_bonus < list[i].Trade_bonus) data = list[i];
			}
			return data;
		}
		private OrderPro GetMinBonus(List<OrderPro> list)
		{
			// Same as GetMaxBonus but picks the smallest trade_bonus; ties keep the earliest item.
			OrderPro data = list[0];
			for (int i = 0; i < list.Count; i++)
			{
				if (data.trade_bonus > list[i].trade_bonus) data = list[i];
			}
			return data;
		}
		private void CancelBonus(OrderPro pro)
		{
			// Clears the points-trade pricing, the promotion id and the "tip" attachment so the
			// item is priced normally on recount.
			pro.trade_bonus = 0;
			pro.trade_price = 0;
			pro.SetUseBonus(false);
			pro.PromotionId = "";
			pro.RemoveAttachValue("tip");
		}

		public bool isLogined()
		{
			// The member is the only login state; loginMember sets it, and LogoutMenber and
			// clear() null it.
			return member != null;
		}

		public int getProNumberOfCases()
		{
			return pro_list.Count;
		}

		public float getProSum()
		{
			float result = 0;
			foreach (OrderPro pro in pro_list)
			{
				// Quantities may be fractional for weighed goods, hence three decimals.
				result += pro.Num;
			}
			return DecimalUtils.Trim(result, 3);
		}

		public int getOrderCount()
		{
			int result = 0;
			foreach (OrderPro pro in pro_list)
			{
				// A weighed loose item ("散称" with a weight unit) counts as one piece. Other items
				// count by their quantity parsed as an integer.
				if (pro.Type.Equals("散称") && pro.UnitName.isUnitOfWeight())
				{
					result++;
				}
				else result += pro.Num.ToString().ParseInt();
			}

			return result;
		}

		public void clear()
		{
			pro_list.Clear();
			gift_pro_list.Clear();
			need_refund_pro_list.Clear();
			pay_list.Clear();
			member = null;
			sale_staff = null;
			no = "";
			change_price = 0;
			save_price = 0;
			isFriendPrice = false;
			type = "销售";
			isSetOrderBargain = false;
			remark = "";
			serial_no = -1;
			isManuallyAffirm = false;
			create_time = finish_time = "";
			shoppe_code = "";
			coupon_bundle = null;
			orderRealityPrice = 0;
			now_deduct_present_wallet = 0;
			now_deduct_cash_balance = 0;
			// Also clears this stored local value along with the order.
			LocalData.Put("HMG_FAIL_PAY_INFO", "");
		}

		public float getBonusTrade()
		{
			var temp = getBonusTradePay();

			// Returns the points deducted by the points-trade line, or zero when there is none.
			return temp != null ? temp.deduct_bonus : 0;
		}

		public PayMethod getBonusTradePay()
		{
			foreach (PayMethod method in pay_list)
			{
				// Matched by both name and type, so a "积分换购" line of another type is ignored.
				if (method.name.Equals("积分换购") && method.type.Equals("优惠")) return method;
			}

			return null;
		}

		public void loginMember(module.member.model.Member m, bool IsMemberPay = false)
		{
			if (m == null)
			{
				return;
			}
			// The login is reported only when no member was logged in before; switching members
			// just replaces member and notifies.
			if (member == null) Reporter.Get().memberLogin(getNo(), m);
			member = m;
			OrderEventBus.Get().NotifyForMemberLogin(m);

			// 只有会员支付才应用会员价
			if (ShopConfigUtils.Get().GetIsOnlyMemberPayApplyVipPirce() && !IsMemberPay)
				return;

			// Everything below re-prices items and rebuilds pay_list under the order lock.
			lock (this)
			{
				// Active promotions are cancelled and set up again, so that they are evaluated
				// with the member now present.
				bool promotional = PromotionManager.Get().Promotional(this);
				if (promotional)
				{
					PromotionManager.Get().cancelAllPromotion();
					PromotionManager.Get().setupOrder(this);
				}

				float discountRate = member.getDiscountRate();
				bool isEnableVipPrice = ShopConfigUtils.Get().IsEnableVipPrice();
				// Member discount applies only for a rate strictly between 0 and 1, such as 0.9,
				// and only when discounts are enabled in shop settings.
				bool isEnableDiscount = discountRate > 0 && discountRate < 1 && ShopConfigUtils.Get().IsEnableDiscount();
				bool isSpecialPriceOnVipLevel = ShopConfigUtils.Get().IsSpecialPriceOnVipLevel();
				bool bothEnable = isEnableVipPrice && isEnableDiscount;
				if (isEnableDiscount)
				{
					foreach (OrderPro pro in pro_list)
					{
						//如果该商品是赠送或者执行打折促销活动的商品，跳过处理
						if (pro.IsGift || pro.IsUnDiscount() || pro.PromotionPlanNo.NotEmpty())
							continue;

						//处理商品的折扣
						if (isSpecialPriceOnVipLevel && pro.PromotionId.NotEmpty() && PromotionManager.Get().IsParticipationSpecialPrice(pro.ProId + (pro.StyleId.IsEmpty() ? "0" : pro.StyleId)))
						{
							// On a promotion item that takes part in the special price, the member
							// rate is multiplied onto the item's own rate. For example, 0.9 × 0.8
							// gives 0.72. The rate starts from the member rate for each item, so
							// no compounding carries into the next item.
							discountRate = DecimalUtils.Trim(member.getDiscountRate() * pro.DiscountRate, 5);
						}
						else
						{
							discountRate = member.getDiscountRate();
							// An item already discounted by something other than the member
							// discount is skipped. So is an item whose own rate is already below
							// the member rate, such as 0.8 against 0.9. The lower rate is kept.
							if ((pro.IsDiscounted() && !pro.DiscountFrom.Equals("会员折扣")) || pro.GetDiscountRate() < discountRate) continue;
						}
						// Items without ProId, scale-code items and hand-priced items never
						// receive the member rate.
						if (pro.ProId.NotEmpty() && !pro.IsScaleCodePro && !pro.IsHandChangePrice) pro.SetDiscountRate(discountRate, "会员折扣");
					}
				}


				if (isEnableVipPrice)
				{
					// A member-price index of zero or less means no member price is applied.
					int vipPriceIndex = member.getVipPriceIndex();
					if (vipPriceIndex > 0)
					{
						foreach (OrderPro pro in pro_list)
						{
							//如果该商品是促销商品，跳过处理
							if (!TextUtils.isEmpty(pro.PromotionId))
							{
								PromotionActivity activity = PromotionManager.Get().getPromotionById(pro.PromotionId);
								// A promotion item gets member price only if its activity is found
								// and allows sharing with VIP discount.
								bool shared = activity != null && activity.SharedVipDiscount();
								if (!shared) continue;
							}

							//如果该商品是活动特价，跳过处理
							if (!TextUtils.isEmpty(pro.PromotionPlanNo)) continue;

							//判断商品是否参与折扣
							if (pro.IsDiscounted() && !bothEnable) continue;

							//如果为手工改价则不处理
							if (pro.IsHandChangePrice) continue;
							// Discounted items reach this line only when both member price and
							// member discount are enabled.
							pro.SetVipPriceIndex(vipPriceIndex, false);
						}
					}
				}

				//根据参与内容将每项价格分解到每个商品
				//会触发商品价格变化的三个地方：促销商品、活动特价商品、手动改价商品
				recountDiscountPrice();
			}
		}

		public void SetFriendPrice(int index = 0)
		{
			lock (this)
			{
				// The friend-price index is applied to every item. Promotions are cancelled first
				// and set up again afterwards, if they were active before or are active now.
				bool promotional = PromotionManager.Get().Promotional(this);
				if (promotional) PromotionManager.Get().cancelAllPromotion();
				int vipPriceIndex = index;
				foreach (OrderPro pro in pro_list)
				{
					pro.SetVipPriceIndex(vipPriceIndex, true);
				}
				// Promotional is checked again because the new item prices may now qualify for a
				// promotion.
				if (promotional || PromotionManager.Get().Promotional(this)) PromotionManager.Get().setupOrder(this);
				recountDiscountPrice();
			}
		}

		public void LogoutMenber()
		{
			if (member != null)
			{
				OrderEventBus.Get().NotifyForMemberLogout(member);
				// Notification and reporting happen before the lock, while member is still set.
				Reporter.Get().memberLogout(getNo(), member);
			}
			lock (this)
			{
				member = null;
				bool something = false;

				// 清除会员价
				foreach (OrderPro pro in pro_list)
				{
					if (pro.VipPriceIndex != 0)
					{
						pro.VipPriceIndex = 0;
						// something tracks whether any item changed, so the recount runs only when
						// needed.
						something = true;
					}
					if (pro.IsDiscounted() && !string.IsNullOrEmpty(pro.DiscountFrom) && pro.DiscountFrom.Equals("会员折扣"))
					{
						pro.CancelDiscount();
						something = true;
					}
				}

				//清除促销计划中的特价
				foreach (OrderPro pro in pro_list)
				{
					// Runs on every item; it does not mark something, so it alone does not trigger
					// a recount.
					PromotionUtils.get().onSale(pro);
				}

				// 需要重新计算的促销项目
				foreach (OrderPro pro in pro_list)
				{
					// Only the first item in a promotion is set up, and then the loop stops.
					if (PromotionManager.Get().promotional(pro))
					{
						PromotionManager.Get().setup(pro);
						something = true;
						break;
					}
				}
				if (something) recountDiscountPrice();
			}
		}

		public bool isPayup()
		{
			// An order with no items or no pay lines is never paid up. Otherwise all pay lines,
			// discounts included, must match the original total within 0.001.
			if (pro_list.Count == 0 || pay_list.Count == 0) return false;

			return Math.Abs(getPaidPrice() - getTotalPrice()) < 0.001;
		}

		public string getSerialNoStr()
		{
			// Whichever getter runs first fills serial_no. After a hang-up number is drawn,
			// getSerialNoStr returns that same number with the "BRAND_TITLE" prefix.
			if (serial_no == -1) serial_no = ShopConfigUtils.Get().createSerialNo();
			string str = LocalData.Get("BRAND_TITLE", "");
			return str + serial_no.ToString();
		}

		public string getHangUpNoStr()
		{
			if (serial_no == -1) serial_no = ShopConfigUtils.Get().createHangUpNo();
			return "第" + serial_no.ToString() + "笔挂单";
		}

		public int getSerialNoInt()
		{
			if (serial_no == -1) serial_no = ShopConfigUtils.Get().createSerialNo();
			return serial_no;
		}

		public string getNo()
		{
			// Lazy: an order number is generated only when none is set; regenNo always replaces
			// it.
			if (string.IsNullOrEmpty(no)) no = genOrderNo();
			return no;
		}
		public void regenNo()
		{
			no = genOrderNo();
		}
		public void setNo(string no)
		{
			this.no = no;
		}
		public void setCraetTime(string time)
		{
			create_time = time;
		}


		public static string genOrderNo()
        {
			// In "随机生成" mode the number is "B1", a 14-digit local timestamp and a random value
			// from 10000 to 99998. Random.Next excludes its upper bound.
			if (GlobalSetting.Get().CashierSetting.OrderCreat.Equals("随机生成"))
            {
				Random rd = new Random();

				int num = rd.Next(10000, 99999);
				return "B1" + String.Format("{0:yyyyMMddHHmmss}", DateTime.Now) + num;
            }
            else
            {
				Random rd = new Random();
				// Otherwise one random digit from 0 to 8 is followed by the tail from shop
				// settings.
				int num = rd.Next(0, 9);
				string NoTail = ShopConfigUtils.Get().GetNewOrderNO();
				return "B1" + String.Format("{0:yyyyMMddHHmmss}", DateTime.Now) + num + NoTail;
			}
		}

		

		public static string SetNewOrderNo()
		{
			// A shop id of "123" becomes "000123". Shorter ids are zero-padded to six characters;
			// longer ones are kept whole.
			string shopID = ShopConfigUtils.Get().GetShopId().PadLeft(6, '0');
			string Timestamp = DateUtils.getTimeStampSeconds().ToString();
			// Keeps the last four digits of the seconds timestamp, so the timestamp string must
			// have at least four characters.
			string TimestampX = Timestamp.Substring(Timestamp.Length - 4);
			string NoTail = ShopConfigUtils.Get().GetNewOrderNO();
			return "B" + shopID + TimestampX + String.Format("{0:yyMMdd}", DateTime.Now) + NoTail;
		}

		public Order copy()
		{
			Order order = new Order();
			// The copy keeps the same order and serial numbers, so it is not a new order.
			order.no = no;
			order.serial_no = serial_no;
			foreach (OrderPro pro in pro_list)
			{
				// Items and pay lines are copied through their own Copy/copy methods, so changing
				// the copy's lists does not touch this order's list entries.
				order.pro_list.Add(pro.Copy());
			}
			foreach (PayMethod method in pay_list)
			{
				order.pay_list.Add(method.copy());
			}
			// Gift entries, staff, sale_staff and coupon_bundle are the same references in both
			// orders; only member is copied through copy().
			order.gift_pro_list.AddRange(gift_pro_list);
			order.sale_staff = sale_staff;
			order.remark = remark;
			if (member != null) order.member = member.copy();
			order.create_time = create_time;
			order.finish_time = finish_time;
			order.sale_staff = sale_staff;
			order.staff = staff;
			order.change_price = change_price;
			order.save_price = save_price;
			order.isFriendPrice = isFriendPrice;
			order.type = type;
			order.isSetOrderBargain = isSetOrderBargain;
			order.shoppe_code = shoppe_code;
			order.coupon_bundle = coupon_bundle;
			order.isManuallyAffirm = isManuallyAffirm;
			order.orderRealityPrice = orderRealityPrice;

			order.now_deduct_present_wallet = now_deduct_present_wallet;
			order.now_deduct_cash_balance = now_deduct_cash_balance;
			return order;
		}

		public List<PayMethod> GetPayTypePayMethod()
		{
			lock (this)
			{
				List<PayMethod> payMethods = new List<PayMethod>();
				foreach (PayMethod method in pay_list)
				{
					// A new list is returned, so callers can change it without touching pay_list.
					if (method.type.Equals("支付")) payMethods.Add(method);
				}
				return payMethods;
			}
		}

		public void cancelDiscount()
		{
			lock (this)
			{
				foreach (OrderPro pro in pro_list)
				{
					pro.CancelDiscount();
				}
				recountDiscountPrice();
			}
		}

		public void cancelGift()
		{
			lock (this)
			{
				foreach (OrderPro pro in pro_list)
				{
					// Gifts are turned back into normal items; the gift line is then dropped by
					// the recount, since gift_amount falls to zero.
					if (pro.IsGift) pro.SetGift(false, "普通赠送");
				}
				recountDiscountPrice();
			}
		}

		public void CancelDiscountsPrice()
		{
			// Runs without taking the order lock. The item's promotion id, tip and rate are reset,
			// and then only the first matching kind of pricing in the chain below is cleared for
			// each item.
			foreach (OrderPro orderPro in pro_list)
			{
				orderPro.PromotionId = "";
				orderPro.RemoveAttachValue("tip");
				orderPro.DiscountRate = 1;

				if (orderPro.UseVipPrice())
				{
					orderPro.CancelVipPrice();
				}
				else if (orderPro.PromotionDiffPrice > 0)
				{
					orderPro.PromotionDiffPrice = 0;
				}
				else if (orderPro.PromotionStagedDiffPrice > 0)
				{
					orderPro.PromotionStagedDiffPrice = 0;
				}
				else if (orderPro.PromotionComboDiffPrice > 0)
				{
					orderPro.PromotionComboDiffPrice = 0;
				}
				else if (orderPro.PromotionSpecialComboDiffPrice > 0)
				{
					orderPro.PromotionSpecialComboDiffPrice = 0;
				}
				else if (orderPro.use_trade)
				{
					orderPro.trade_price = 0;
				}
				else if (orderPro.SecondSpecialPriceDiffPrice > 0)
				{
					orderPro.SecondSpecialPriceDiffPrice = 0;
				}
			}

			recountDiscountPrice();
		}

		public void cancelVipPrice()
		{
			lock (this)
			{
				foreach (OrderPro pro in pro_list)
				{
					pro.VipPriceIndex = 0;
				}
				recountDiscountPrice();
			}
		}

		public void cancelPromotionPlanDiffPrice()
		{
			lock (this)
			{
				foreach (OrderPro pro in pro_list)
				{
					// Clears every item's plan difference and plan number. The recount then drops
					// the promotion line, unless member price or other categories still apply.
					pro.PromotionDiffPrice = 0;
					pro.PromotionPlanNo = "";
				}
				recountDiscountPrice();
			}
		}

		public void cancelMeetPriceReducePrice(string promotionId)
		{
			// An empty id returns early. Only the promotion id of matching items is cleared; their
			// difference fields remain.
			if (promotionId.IsEmpty()) return;
			lock (this)
			{
				foreach (OrderPro pro in pro_list)
				{
					if (pro.PromotionId.NotEmpty() && pro.PromotionId.Equals(promotionId)) pro.PromotionId = "";
				}
				recountDiscountPrice();
			}
		}

		public void cancelExtraSpecialDiffPrice()
		{
			lock (this)
			{
				foreach (OrderPro pro in pro_list)
				{
					// Only items carrying this difference are reset, and their Price goes back to
					// OriginalPrice.
					if (pro.ExtraSpecialDiffPrice > 0)
					{
						pro.ExtraSpecialDiffPrice = 0;
						pro.PromotionId = "";
						pro.Price = pro.OriginalPrice;
					}
				}
				recountDiscountPrice();
			}
		}

		public void cancelSecondSpecialPriceDiffPrice()
		{
			lock (this)
			{
				foreach (OrderPro pro in pro_list)
				{
					if (pro.SecondSpecialPriceDiffPrice > 0)
					{
						pro.SecondSpecialPriceDiffPrice = 0;
						pro.PromotionId = "";
						pro.Price = pro.OriginalPrice;
					}
				}
				recountDiscountPrice();
			}
		}

		public void cancelPromotionStagedDiffPrice()
		{
			lock (this)
			{
				foreach (OrderPro pro in pro_list)
				{
					if (pro.PromotionStagedDiffPrice > 0)
					{
						pro.PromotionStagedDiffPrice = 0;
						pro.PromotionId = "";
						pro.Price = pro.OriginalPrice;
					}
				}
				recountDiscountPrice();
			}
		}

		public void cancelStagePromotionDiffPrice()
		{
			lock (this)
			{
				foreach (OrderPro pro in pro_list)
				{
					// Unlike cancelPromotionStagedDiffPrice, this clears the staged difference but
					// leaves Price unchanged.
					if (pro.PromotionStagedDiffPrice > 0)
					{
						pro.PromotionStagedDiffPrice = 0;
						pro.PromotionId = "";
					}
				}
				recountDiscountPrice();
			}
		}

		public void cancelComboPromotionDiffPrice()
		{
			lock (this)
			{
				foreach (OrderPro pro in pro_list)
				{
					if (pro.PromotionComboDiffPrice > 0)
					{
						pro.PromotionComboDiffPrice = 0;
						pro.PromotionId = "";
						pro.Price = pro.OriginalPrice;
					}
				}
				recountDiscountPrice();
			}
		}

		public void cancelPromotionSpecialComboDiffPrice()
		{
			lock (this)
			{
				foreach (OrderPro pro in pro_list)
				{
					if (pro.PromotionSpecialComboDiffPrice > 0)
					{
						pro.PromotionSpecialComboDiffPrice = 0;
						pro.PromotionId = "";
						pro.Price = pro.OriginalPrice;
					}
				}
				recountDiscountPrice();
			}
		}

		public bool ContainPay(string name)
		{
			lock (this)
			{
				foreach (PayMethod method in pay_list)
				{
					// Matches by name only, so a line of any type counts.
					if (method.name.Equals(name)) return true;
				}
			}
			return false;
		}

		public PayMethod GetPayByName(string name)
		{
			lock (this)
			{
				foreach (PayMethod method in pay_list)
				{
					if (method.name.Equals(name)) return method;
				}
			}
			return null;
		}

		public void RemovePay(PayMethod old)
		{
			lock (this)
			{
				pay_list.Remove(old);
			}
		}

		public void RemovePayByName(string name)
		{
			// Removes only the first line with this Name. The return right after RemovePay keeps
			// the foreach from continuing over a changed list.
			foreach (var method in pay_list)
			{
				if (method.Name.Equals(name))
				{
					RemovePay(method);
					return;
				}
			}
		}

		//增加把优惠按钮去除功能
		public void RemoveDiscount()
		{
			lock (this)
			{
				// Removes every "优惠" line, whatever its name; "支付" lines stay. A later
				// recountDiscountPrice can add derived lines again.
				pay_list.RemoveAll(method => method.type.Equals("优惠"));
			}
		}
	}
}
