/*
 * Models one line of a sale: a product copied in from the catalog, its quantity, and every price
 * adjustment that can apply to it. The unit price starts from Price. It is then replaced by a
 * member price or reduced by at most one promotion amount, then reduced by a trade amount, and
 * finally scaled by DiscountRate in GetSingleRealPrice. Line totals multiply by Num in decimal and
 * pass through GetPostSetPrice, which may substitute the preset TotalPrice, subtracts the
 * line-level PreferenceDiffPrice and rounds according to static flags on the touch-screen window.
 * Reading IsOriginalPrice can raise OriginalPrice, so the price getters can change state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.product.model;
using Ride.module.shop.model;
using Ride.util;
using Ride.view.window;
using Ride.Resources;
using MainWindow = Ride.view.window.TouchScreenMainWindowDialog;

namespace Ride.module.order.model
{
    public class OrderPro
    {
        public string ProId { get; set; }
       
        public string Name { get; set; }

        public int Id { get; set; }
       
        public string Expire_date { get; set; }
       
        public string Spe { get; set; }
       
        public string CreatTime { get; set; }
       
        public float Price { get; set; }
       
        public float CostPrice { get; set; }
      
        /// <summary>
        /// Clamped to 0..1, so 1.2 is stored as 1.0 and -0.1 as 0; 1.0 means no rate discount.
        /// </summary>
        public float DiscountRate
        {
            get { return discountRate; }
            set
            {
                if (value > 1.0f) value = 1.0f;
                if (value < 0.0f) value = 0.0f;
                discountRate = value;
            }
        }
      
        /// <summary>
        /// Amount taken off per unit by a member discount rate, set through
        /// SetVipDiscountRatePrice.
        /// </summary>
        public float VipDiacountDatePrice { get; set; }

        public string Barcode { get; set; }

        public String loose_bar_code { get; set; }
      
        public string allowDiscount { get; set; }
       
        public string picUrl { get; set; }
      
        public float OriginalPrice { get; set; }
       
        public float OriginalNum { get; set; }
      
        public string Remark { get; set; } = "";

        /// <summary>
        /// Backing field starts at 1.0, meaning no discount until a rate is set.
        /// </summary>
        private float discountRate = 1.0f;
       
        public string DiscountFrom { get; set; } = "未打折";
        
        public bool isCheck { get; set; } = false;
       
        public string CateId { get; set; }
       
        public string BrandId { get; set; }
       
        public float StockNum { get; set; }
      
        public bool IsLoose { get; set; }
        
        public bool IsRefundPro { get; set; } = false;
       
        public bool IsScaleCodePro { get; set; } = false;
        
        public bool IsGift { get; set; }
        
        public string GiftFrom { get; set; } = "未赠送";
       
        public string Type { get; set; } = "普通";
      
        public float Num { get; set; }
        
        public bool isRights { get; set; }
      
        public string IsCurrentPrices { get; set; }

        public string No { get; set; }

        public string UnitName { get; set; }

        public string SupplierId { get; set; } = "";

        public string StyleId { get; set; }

        public bool isFriendPrice { get; set; } = false;
       
        public bool intercept_promotion { get; set; }
       
        public bool isFriendPro { get; set; } = false;
       
        /// <summary>
        /// One-based position into VipPrices; 0 means no member price is in use.
        /// </summary>
        public int VipPriceIndex { get; set; }
       
        public List<VipPrice> VipPrices { get; set; } = new List<VipPrice>();

        public String BusinessType { get; set; }

        public bool IsJointVenture()
        {
            return BusinessType.NotEmpty() && BusinessType.Equals("联营");
        }
      
        /// <summary>
        /// Line-level amount subtracted from the line total in GetPostSetPrice, not from the unit
        /// price.
        /// </summary>
        public float PreferenceDiffPrice { get; set; }
       
        /// <summary>
        /// Preset line total from the catalog. GetPostSetPrice uses it only while Num still equals
        /// OriginalNum.
        /// </summary>
        public float TotalPrice { get; set; } = 0.0f;
        
        /// <summary>
        /// The unit-price reductions below are alternatives: GetSingleRealPrice applies only the
        /// first positive one, in a fixed order.
        /// </summary>
        public float PromotionDiffPrice { get; set; }
       
        public float MassRetailDiffPrice { get; set; }
       
        public float PromotionStagedDiffPrice { get; set; }
       
        public string PromotionId { get; set; } = "";

        public string PromotionPlanNo { get; set; } = "";
       
        public float ExtraSpecialDiffPrice { get; set; }
       
        public float PromotionComboDiffPrice { get; set; }
      
        private bool use_special_combo = false;
        public float PromotionSpecialComboDiffPrice { get; set; }
        public float SecondSpecialPriceDiffPrice { get; set; }

        public Staff SaleStaff { get; set; }

        public bool IsHandChangePrice = false;

        public bool use_trade = false;
       
        public float trade_bonus = 0;
        public float trade_price = 0;
        /// <summary>
        /// Per-unit trade bonus scaled by the current quantity.
        /// </summary>
        public float Trade_bonus => trade_bonus * Num;

        public OrderPro()
        {
        }

        public OrderPro(Product product)
        {
            OriginalPrice = DecimalUtils.Parse(product.price);
            Price = OriginalPrice;
            // An empty product num becomes 1, and the text is trimmed to three decimals.
            OriginalNum = Num = DecimalUtils.Trim(string.IsNullOrEmpty(product.num) ? "1" : product.num, 3);
            // A quantity that trims to zero is forced to 1, so a new line never starts empty.
            if (Num == 0.0f)
            {
                OriginalNum = Num = 1.0f;
            }
            allowDiscount = product.allow_discount;
            // Goes through the clamping setter, so catalog rates outside 0..1 are bounded.
            DiscountRate = product.discount;
            DiscountFrom = product.discount_from;
            picUrl = product.pic_url;
            Name = product.name;
            Id = product.id;
            ProId = product.proid;
            BusinessType = product.business_type;
            Spe = product.spe;
            CostPrice = DecimalUtils.Parse(product.cost_price);
            TotalPrice = product.total_price;
            CateId = product.cate_id;
            BrandId = product.brand_id;
            UnitName = product.unit_name;
            // An empty sku_no becomes style "0", so StyleId is never null for Equals.
            StyleId = !string.IsNullOrEmpty(product.sku_no) ? product.sku_no : "0";
            Barcode = product.bar_code;
            IsCurrentPrices = product.is_current_prices;
            No = product.no;
            Type = product.type;
            StockNum = DecimalUtils.Trim(product.stock_sum, 2);
            IsLoose = product.is_loose;
            Expire_date = product.expire_date;
            CreatTime = product.create_time;
            // Loose goods are identified by their loose barcode instead of the normal one.
            if (IsLoose)
                Barcode = product.loose_bar_code;

            SupplierId = product.supplier_id;

            intercept_promotion = product.intercept_promotion;

            // An empty or null catalog list leaves the initialised empty list in place, so
            // VipPrices stays non-null.
            if (product.vip_price != null && product.vip_price.Count > 0)
                VipPrices = product.vip_price;

            IsRefundPro = product.is_refund_pro;
        }
        public string UIPrice => DecimalUtils.Format(OriginalPrice);
        public string UIRealPrice => DecimalUtils.Format(GetRealPrice());
        public string UIRealSinglePrice => DecimalUtils.Format(GetSingleRealPrice());
        public string UINum => DecimalUtils.Format3(Num);
        public string UIRealyPrice => DecimalUtils.Format(GetTotalOriginalPrice());
        public string VicePrice => UIPrice + "元/" + UnitName;
        public string ViceNum => UINum + UnitName;
        public string ViceRealSinglePrice => UIRealSinglePrice + "元/" + UnitName;
        public string ViceUIRealPrice => "￥" + UIRealPrice;
        /// <summary>
        /// Reading this calls GetIsOriginalPrice, which can change OriginalPrice.
        /// </summary>
        public bool IsOriginalPrice => GetIsOriginalPrice();

        /// <summary>
        /// 是否原价
        /// </summary>
        /// <returns></returns>
        public bool GetIsOriginalPrice()
        {
            // When the computed unit price exceeds OriginalPrice, OriginalPrice is raised to it
            // and the line counts as original price. Later reads then compare equal.
            if (OriginalPrice < GetSingleRealPrice())
            {
                OriginalPrice = GetSingleRealPrice();
                return true;
            }
            return OriginalPrice.Equals(GetSingleRealPrice());
        }

        /// <summary>
        /// 获取原价 未优惠
        /// </summary>
        /// <returns></returns>
        public float GetSingleOriginalPrice()
        {
            return DecimalUtils.Trim(Price, 2);
        }

        /// <summary>
        /// 原价总价
        /// </summary>
        /// <returns></returns>
        public float GetTotalOriginalPrice()
        {
            // The multiply runs in decimal to avoid float error on quantity × price.
            // isDiscountPrice false skips the first TotalPrice branch of GetPostSetPrice, but the
            // else branch can still substitute TotalPrice.
            decimal price = new decimal(Price);
            decimal num = new decimal(Num);
            decimal outcome = price * num;
            return GetPostSetPrice((float)outcome, false);
        }

        /// <summary>
        /// 获取实际价格 扣除优惠
        /// </summary>
        /// <returns></returns>
        public float GetRealPrice()
        {
            // Line total after all unit-level reductions; the line-level rules and rounding come
            // from GetPostSetPrice.
            decimal num = new decimal(Num);
            decimal price = new decimal(GetSingleRealPrice());
            decimal outcome = price * num;
            return GetPostSetPrice((float)outcome);
        }

        /// <summary>
        /// Turns a computed line amount into the amount shown and charged. Both branches use the
        /// preset TotalPrice only when it is positive, the quantity is unchanged (within 0.0001)
        /// and the price was not changed by hand.
        /// </summary>
        private float GetPostSetPrice(float realPrice, bool isDiscountPrice = true)
        {
            // For discounted totals, TotalPrice wins when the line is at original price or carries
            // a PromotionDiffPrice; otherwise the computed amount is kept.
            if (TotalPrice > 0 && Math.Abs(OriginalNum - Num) < 0.0001 && isDiscountPrice && !IsHandChangePrice)
            {
                // 整单优惠
                realPrice = IsOriginalPrice ? DecimalUtils.Trim(this.TotalPrice, 2) : DecimalUtils.Trim(PromotionDiffPrice > 0 ? TotalPrice : realPrice, 2);
            }
            else
            {
                realPrice = DecimalUtils.Trim(realPrice, 2);
                // A computed total that differs from a valid preset TotalPrice by more than 0.001
                // is replaced by it.
                if (IsOriginalPrice && !IsHandChangePrice && TotalPrice > 0 && Math.Abs(OriginalNum - Num) < 0.0001 && Math.Abs(realPrice- TotalPrice)>0.001)
                    realPrice = TotalPrice;
                // The preference amount applies to the whole line, after any substitution.
                if (PreferenceDiffPrice != 0)
                    realPrice = realPrice - PreferenceDiffPrice;
            }
   
            // MainWindow is an alias of TouchScreenMainWindowDialog, so both terms read the same
            // static flags.
            if (TouchScreenMainWindowDialog.orderProMatcha || MainWindow.orderProMatcha)
            {
                if (TouchScreenMainWindowDialog.giveUpMatcha || MainWindow.giveUpMatcha)
                {
                    // Amounts under 0.1 are kept as they are so they do not collapse to zero.
                    if (realPrice < 0.1f)
                        return realPrice;
                    // Only amounts that are not already whole tenths are passed to
                    // DecimalUtils.Down at one decimal.
                    if (realPrice.ToDecimal(2) % 0.1f.ToDecimal(2) > 0)
                        realPrice = DecimalUtils.Down(realPrice, 1);
                    return realPrice;
                }
                else
                {
                    // Without giveUpMatcha, amounts of 0.05 or more are trimmed to one decimal and
                    // smaller ones are kept.
                    return realPrice < 0.05f ? realPrice : DecimalUtils.Trim(realPrice, 1);
                }
            }
            else
            {
                return DecimalUtils.Trim(realPrice, 2);
            }
        }

        /// <summary>
        /// Gifts cost nothing. A usable member price replaces the base price; otherwise only the
        /// first positive reduction in the chain below is subtracted. The trade amount comes next,
        /// then a floor at zero, then the rate. Example: Price 10, PromotionDiffPrice 2,
        /// DiscountRate 0.9 gives (10 − 2) × 0.9 = 7.20.
        /// </summary>
        public float GetSingleRealPrice()
        {
            if (IsGift) return 0;
            float price = GetSingleOriginalPrice();
            if (UseVipPrice())
            {
                price = GetSingleVipPrice();
            }
            else  // 去除折扣
            if (PromotionDiffPrice > 0)
            {
                price -= PromotionDiffPrice;
            }
            else
            if (PromotionStagedDiffPrice > 0)
            {
                price -= PromotionStagedDiffPrice;
            }
            else
            if (PromotionComboDiffPrice > 0)
            {
                price -= PromotionComboDiffPrice;
            }
            else
            if (PromotionSpecialComboDiffPrice > 0)
            {
                price -= PromotionSpecialComboDiffPrice;
            } else
            if (VipDiacountDatePrice > 0)
            {
                price -= VipDiacountDatePrice;
            }else 
            if (ExtraSpecialDiffPrice > 0)
            {
                price -= ExtraSpecialDiffPrice;
            } else if (SecondSpecialPriceDiffPrice > 0) {
                price -= SecondSpecialPriceDiffPrice;
            }   
            else if (MassRetailDiffPrice > 0) //批量促销
            {
                price -= MassRetailDiffPrice;
            }

            if (use_trade) price -= trade_price;

            // The floor keeps stacked reductions from making the rate apply to a negative price.
            if (price < 0) price = 0;
            return DecimalUtils.Trim(price * DiscountRate, 2); //折扣价格为最后优惠
        }
        /// <summary>
        /// Despite its name this returns a line total: it applies only PromotionDiffPrice and skips
        /// member price, the other reductions, trade and DiscountRate.
        /// </summary>
        public float GetSingleRealPriceV2()
        {
            if (IsGift) return 0;
            float price = GetSingleOriginalPrice();
            if (PromotionDiffPrice > 0)
            {
                price -= PromotionDiffPrice;
            }
           
            decimal num = new decimal(Num);
            decimal realPrice = new decimal(price);
            decimal outcome = realPrice * num;
            return GetPostSetPrice((float)outcome);
        }

        public bool HasVipPrice()
        {
            return VipPrices != null && VipPrices.Count > 0;
        }

        /// <summary>
        /// Scale-code and hand-priced lines keep their price. isFriendPro is set even when no
        /// member prices exist.
        /// </summary>
        public void SetVipPriceIndex(int vipPriceIndex,bool isPriendPrice=false)
        {
            if (IsScaleCodePro || IsHandChangePrice) return;
            isFriendPro = isPriendPrice;
            if (!HasVipPrice())
            {
                return;
            }
            // An index above the count is ignored; lower indexes still need a matching entry
            // below.
            if (VipPrices.Count < vipPriceIndex)
            {
                return;
            }
            // Matches on each entry's index field and a positive trimmed price. GetSingleVipPrice
            // later reads by list position VipPriceIndex − 1.
            foreach (VipPrice vip in VipPrices.Where(vipPrice => vipPrice.index.Equals(vipPriceIndex)).Where(vipPrice => DecimalUtils.Trim(vipPrice.price, 2) > 0))
            {
                VipPriceIndex = vipPriceIndex;
                isFriendPrice = isPriendPrice;
            }
        }

        /// <summary>
        /// Decides whether the member price beats the other adjustments for this line.
        /// </summary>
        public bool UseVipPrice() {

            if (IsGift) return false;

            if (!HasVipPrice())
                return false;

            int vipPriceIndex = this.VipPriceIndex;
            int size = VipPrices.Count;

            // The index must lie in 1..Count, because GetSingleVipPrice subtracts one for the list
            // position.
            if (vipPriceIndex > size || vipPriceIndex <= 0)
                return false;
            float price = GetSingleVipPrice();

            if (new decimal(price) <= 0)
                return false;

            // These promotion types take precedence over a member price.
            if (PromotionComboDiffPrice > 0) return false;
            if (PromotionSpecialComboDiffPrice > 0) return false;
            if (SecondSpecialPriceDiffPrice > 0) return false;
            if (ExtraSpecialDiffPrice > 0) return false;
            if (MassRetailDiffPrice > 0) return false;

            float Diff = DecimalUtils.Trim(PromotionDiffPrice + PromotionStagedDiffPrice, 2);
            // Example: Price 10, promotion 3, member price 8; 10 − 3 = 7 is below 8, so the
            // promotion is kept.
            if (Diff > 0 && (Price - Diff) < price) return false; // 折扣金额超负

            // A member price is used only when it is actually below the base price.
            return price < Price;
        }

        public void CancelVipPrice()
        {
            VipPriceIndex = 0;
        }

        /// <summary>
        /// 获取单个会员价
        /// </summary>
        /// <returns></returns>
        public float GetSingleVipPrice()
        {
            // The list indexer throws when VipPriceIndex is 0 or above Count; UseVipPrice checks
            // the range first.
            return VipPrices[VipPriceIndex - 1].GetPrice();
        }

        public float getVipPrice()
        {//会员价总价
            // Member price times quantity, with no range check of its own.
            return DecimalUtils.Trim(GetSingleVipPrice() * Num, 2);
        }

        public bool IsDiscounted()
        {
            return DiscountRate < 1.0f && !IsGift;
        }

        public bool HasDiscounts()
        { //该商品是否有优惠
            // && binds tighter than ||, so the trade term counts only when use_trade is on and
            // trade_price is positive.
            return IsDiscounted() || UseVipPrice() || IsGift || use_trade && trade_price > 0 || IsMarkdownOfPromotion();
        }

        public bool IsMarkdownOfPromotion()
        {
            return PromotionDiffPrice != 0;
        }


        /// <summary>
        /// Decides whether two lines can merge. Quantity, remark and the reduction amounts are not
        /// compared. This overload is not an override of object.Equals, so collections that use
        /// object.Equals do not call it.
        /// </summary>
        public bool Equals(OrderPro another)
        {
            if (ProId.Equals(another.ProId) && StyleId.Equals(another.StyleId) && DiscountRate.CompareTo(another.DiscountRate) == 0 && GetStaffId().Equals(GetStaffId()) && IsGift == another.IsGift
                && Price.CompareTo(another.Price) == 0 && use_trade == another.use_trade && PromotionPlanNo.Equals(another.PromotionPlanNo) && PromotionId.Equals(another.PromotionId))
                return true;
            return false;
        }

        private static string GetStaffId()
        {
            return "";
        }

        /// <summary>
        /// OriginalNum is left alone, so after a change GetPostSetPrice stops substituting
        /// TotalPrice.
        /// </summary>
        public void AddNum(float num)
        {
            Num += num;
        }

        /// <summary>
        /// 总赠送价格
        /// </summary>
        /// <returns></returns>
        public float GetGiftPrice()
        {
            // Gift value is based on Price, not OriginalPrice.
            return IsGift ? DecimalUtils.Trim(Price * Num, 2) : 0;
        }

        /// <summary>
        /// 总商品折扣价格
        /// </summary>
        /// <returns></returns>
        public float getDiscountedPrice()
        {
            if (!IsDiscounted())
                return 0;
            float single = GetSingleOriginalPrice();
            if (UseVipPrice())
            {
                single = GetSingleVipPrice();
            }
            else if (PromotionDiffPrice > 0)
            {
                single -= PromotionDiffPrice;
            }
            if (use_trade) single -= trade_price;
            if (single < 0) return 0;
            float price = DecimalUtils.Trim(single * Num, 2);
            float singleDis = DecimalUtils.Trim(single * DiscountRate, 2);
            float dis = DecimalUtils.Trim(singleDis * Num, 2);
            return DecimalUtils.Trim(price - dis, 2);
        }

        /// <summary>
        /// Like getDiscountedPrice but ignores member price and trade, and does not check
        /// IsDiscounted; a rate of 1 yields 0.
        /// </summary>
        public float GetDiscountedPrice()
        {//商品折扣价格总和
           
            float single = GetSingleOriginalPrice();
            if (PromotionDiffPrice > 0) single -= PromotionDiffPrice;
            if (single < 0) return 0;
            float price = DecimalUtils.Trim(single * Num, 2);
            float singleDis = DecimalUtils.Trim(single * DiscountRate, 2);
            float dis = DecimalUtils.Trim(singleDis * Num, 2);
            return DecimalUtils.Trim(price - dis, 2);
        }

        public void CancelDiscount()
        {
            SetDiscountRate(1.0f);
        }

        public float GetDiscountRate()
        {
            return DecimalUtils.Trim(discountRate, 5);
        }

        public void SetDiscountRate(float discountRate)
        {
            // Rates within 0.001 of 1 are labelled as undiscounted, and any other rate as a
            // single-item discount.
            SetDiscountRate(discountRate, Math.Abs(discountRate - 1.0f) < 0.001 ? "未打折" : "单品打折");
        }

        public void SetDiscountRate(float discountRate, string discountFrom)
        {
            DiscountRate = discountRate;
            DiscountFrom = discountFrom;
        }

        /// <summary>
        /// Stores the per-unit amount off. Example: Price 20 and rate 0.85 give 20 × 0.15 = 3.00,
        /// consumed by GetSingleRealPrice.
        /// </summary>
        public void SetVipDiscountRatePrice(float rate)
        {
            float single = GetSingleOriginalPrice();
            VipDiacountDatePrice = DecimalUtils.Trim(single * DecimalUtils.Trim((1f - rate), 5), 2);
        }

        public void CancelGift()
        {
            SetGift(false, "未赠送");
        }

        public void SetGift(bool gift, string gift_from = "普通赠送")
        {
            IsGift = gift;
            // Clearing the gift flag always resets the source label, whatever label is passed.
            GiftFrom = gift ? gift_from : "未赠送";
        }

        public string getType()
        {
            return string.IsNullOrEmpty(Type) ? "普通" : Type;
        }
  
        /// <summary>
        /// Only an explicit "N" marks the product as excluded from discounts.
        /// </summary>
        public bool IsUnDiscount()
        {
            return allowDiscount.NotEmpty()&&allowDiscount.Equals("N");
        }

        /// <summary>
        /// Copies every pricing field. VipPrices entries are cloned one by one into the new list.
        /// attachInfo is not carried over.
        /// </summary>
        public OrderPro Copy()
        {
            OrderPro cart = new OrderPro {
                Price = Price, OriginalPrice = OriginalPrice, CostPrice = CostPrice, TotalPrice = TotalPrice, Name = Name, Num = Num,
                BusinessType = BusinessType, allowDiscount = allowDiscount, picUrl = picUrl, OriginalNum = OriginalNum,
                Remark = Remark, IsGift = IsGift,IsRefundPro = IsRefundPro,IsScaleCodePro = IsScaleCodePro, GiftFrom = GiftFrom,
                discountRate = discountRate, DiscountFrom = DiscountFrom, StockNum = StockNum, Type = Type, StyleId = StyleId,
                IsLoose = IsLoose, CateId = CateId, BrandId = BrandId, ProId = ProId, Id = Id, UnitName = UnitName,
                VipPriceIndex = VipPriceIndex,IsCurrentPrices = IsCurrentPrices, Barcode = Barcode, SaleStaff = SaleStaff,
                No = No, Spe = Spe, isFriendPro = isFriendPro, isFriendPrice = isFriendPrice, PromotionId = PromotionId,
                PromotionPlanNo = PromotionPlanNo, PromotionDiffPrice = PromotionDiffPrice, PreferenceDiffPrice = PreferenceDiffPrice,
                PromotionStagedDiffPrice = PromotionStagedDiffPrice, MassRetailDiffPrice = MassRetailDiffPrice,
                PromotionComboDiffPrice = PromotionComboDiffPrice, ExtraSpecialDiffPrice = ExtraSpecialDiffPrice,
                SupplierId = SupplierId, use_special_combo = use_special_combo, PromotionSpecialComboDiffPrice = PromotionSpecialComboDiffPrice,
                SecondSpecialPriceDiffPrice = SecondSpecialPriceDiffPrice, IsHandChangePrice = IsHandChangePrice,
                use_trade = use_trade, trade_bonus = trade_bonus, trade_price = trade_price, isRights = isRights, Expire_date = Expire_date,
                CreatTime = CreatTime, loose_bar_code = loose_bar_code, DiscountRate = DiscountRate, intercept_promotion = intercept_promotion,VipDiacountDatePrice= VipDiacountDatePrice,isCheck=isCheck
            };
            foreach (var vipPrice in VipPrices) {
                cart.VipPrices.Add(vipPrice.Copy());
            }
   
            return cart;
        }

        /// <summary>
        /// Gift lines never count as using the special combo or trade bonus.
        /// </summary>
        public bool UseSpecialCombo()
        {
            return use_special_combo && !IsGift;
        }

        public void UseSpecialCombo(bool use_special_combo)
        {
            this.use_special_combo = use_special_combo;
        }

        public bool UseBonus()
        {
            return use_trade && !IsGift;
        }

        public void SetUseBonus(bool use_trade)
        {
            this.use_trade = use_trade;
        }

        /// <summary>
        /// Any nonzero amount counts, negative ones included, and trade amounts are treated as
        /// promotion reductions here.
        /// </summary>
        public bool HasReduceOfPromotion()
        {
            return (PromotionDiffPrice != 0) || (PromotionStagedDiffPrice != 0) || (MassRetailDiffPrice != 0) ||
                (PromotionComboDiffPrice != 0) || (ExtraSpecialDiffPrice != 0) || (PromotionSpecialComboDiffPrice != 0) 
                || (SecondSpecialPriceDiffPrice != 0) || (this.trade_bonus != 0) || (this.trade_price != 0);
        }

        public bool IsCombo()
        {
            return !string.IsNullOrEmpty(Type) && Type.Equals("套餐");
        }

        /// <summary>
        /// Created on first use; values for an existing key are replaced.
        /// </summary>
        private Map<string, object> attachInfo;
        public void PutAttachValue(string key, string value)
        {
            if (attachInfo == null)
                attachInfo = new Map<string, object>();
            attachInfo.Put(key, value, KeyAlreadyExistAction.REPLACE);
        }

        public void RemoveAttachValue(string key)
        {
            attachInfo?.Remove(key);
        }
    }
}
