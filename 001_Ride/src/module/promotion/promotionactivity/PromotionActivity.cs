/*
 * Holds the settings of one promotion activity and decides whether and how it applies to the
 * current order. Setup lets a handler chosen by template_type first cancel the activity's earlier
 * effect, then checks the only_vip rule against the order's member and login state, and only then
 * asks the handler to apply it. The list settings load lazily: each getter parses its private JSON
 * string only while the public list is null, and each setter stores the list and rewrites that
 * string together. isOnSale and IsExcept test one order line against the condition and except
 * lists, using lookup maps built once and cached.
 */
using Newtonsoft.Json;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.promotion.promotionactivity.handler;
using Ride.util;
using System.Collections.Generic;
using System.Linq;

namespace Ride.module.promotion.promotionactivity
{
    public class PromotionActivity
    {

        /// <summary>
        /// Created lazily by genHandler from template_type and kept for later Setup and
        /// CancelPromotion calls, so changing template_type afterwards does not swap the handler;
        /// it is excluded from JSON along with the settings.
        /// </summary>
        [JsonIgnore]
        private PromotionHandler mHandler;

        public string id { get; set; }
        public string company_id { get; set; }
        public string shop_id { get; set; }
        public string template_id { get; set; }
        public string activity_name { get; set; }
        public string condition_pro { get; set; }
        public string result_pro { get; set; }
        /// <summary>
        /// Defaults to "exceed"; ExtraSpecialPriceSaleType is true only for that exact value.
        /// </summary>
        public string special_price_method { get; set; } = "exceed";
        public string set_activity_join_count { get; set; } = "zero";
        public string condition_type { get; set; }
        /// <summary>
        /// Defaults to the per-order value; LimitedQuantitySystemIsDays is true only for the
        /// per-day value "每天", and any other text makes it return false.
        /// </summary>
        public string limited_range_purchase { get; set; } = "每单";
        public bool LimitedQuantitySystemIsDays() {
            return StringExtensions.NotEmpty(limited_range_purchase) && limited_range_purchase.Equals("每天");
        }
        public bool ExtraSpecialPriceSaleType() {
            return StringExtensions.NotEmpty(special_price_method) && special_price_method.Equals("exceed");
        }
        public List<PromotionPro> pro_condition { get; set; }
        public List<PromotionPro> product_list { get; set; }
        public string combination { get; set; } = "0";
        //是否开启活动叠加
        public bool isCombination => combination.Equals("1");
        public int priority = 0;
        public string discount_after_discount { get; set; }
        public string only_vip { get; set; }
        public string vip_grade_id { get; set; }
        public string shared_vip_discount { get; set; }
        // 最低进货金额
        public float minimum_spending_price { get; set; }
        // 最低进货数量
        public float minimum_pro_num { get; set; }
        public string second_pro_discount { get; set; }
        public float discount_rate { get; set; }
        public float reduction_price { get; set; }
        public float wallet_back_price { get; set; }
        public float exchange_buy_pro_num { get; set; }
        public string pro_show_mode { get; set; }
        public float all_pro_special_price { get; set; }
        public float per_order_limit { get; set; }
        /**
		 * 积分换购一元需要多少积分
		 */
		public float per_yuan_need_bonus { get; set; }
        //组合条数限制
        public string combinate_limit_count { get; set; }
        //是否按比例进行给特价
        public string scale { get; set; } = "0";
        public bool IsScaleSpecialOffers() { 
            return StringExtensions.NotEmpty(scale) && scale.Equals("1");
        }
        public string create_time { get; set; }
        public string template_type { get; set; }
        public string rule_type { get; set; }
        public string active_price_set { get; set; }
        public string exceptType { get; set; }

        private string time_limit_json { get; set; } = "";
        public TimeLimit timelimit { get; set; }

        private string pro_condition_json { get; set; } = "";
        private string condition_list_json { get; set; } = "";
        public List<PromotionCondition> condition_list { get; set; }

        private string pro_result_json { get; set; } = "";
        public List<PromotionPro> pro_result { get; set; }

        private string coupon_json { get; set; } = "";
        public List<PromotionCoupon> coupon { get; set; }

        private string full_fold_json { get; set; } = "";
        public List<FullFold> full_fold { get; set; }

        private string except_list_json { get; set; } = "";
        public List<string> exceptList { get; set; }

        private string combinate_list_json { get; set; } = "";
        public List<PromotionCombo> combinate_list { get; set; }

        [JsonIgnore]
        private Map<string, PromotionPro> mMapConditionPro { get; set; }
        [JsonIgnore]
        private Map<string, PromotionPro> mMapResultPro { get; set; }
        [JsonIgnore]
        private Map<string, PromotionCondition> mMapCondition { get; set; }
        /// <summary>
        /// Both the "Y" flag and a non-empty list are required; calling this also triggers the lazy
        /// parsing of the condition product list.
        /// </summary>
        public bool HasConditionPro()
        {
            return !string.IsNullOrEmpty(condition_pro) && condition_pro.Equals("Y") && GetConditionPro() != null && GetConditionPro().Count > 0;
        }
        public bool HasResultPro()
        {
            return !string.IsNullOrEmpty(result_pro) && result_pro.Equals("Y") && GetResultPro() != null && GetResultPro().Count > 0;
        }
        /// <summary>
        /// Same lazy pattern as the other getters: the JSON string is parsed only while the public
        /// property is null, so a value already on the property, for example from deserializing the
        /// activity, wins over the string, and a null result leaves the property null so the next
        /// call parses again.
        /// </summary>
        public TimeLimit GetTimeLimit()
        {
            if (timelimit == null)
                timelimit = JsonUtils.FromJson<TimeLimit>(time_limit_json);
            return timelimit;
        }
        public void SetTimeLimit(TimeLimit timeLimit)
        {
            // The assignment inside the call stores the object and refreshes the JSON string in
            // one step, keeping the two in agreement.
            time_limit_json = JsonUtils.ToJson(timelimit = timeLimit);
        }
        public List<PromotionPro> GetConditionPro()
        {
            if (pro_condition == null)
                pro_condition = JsonUtils.FromJson<List<PromotionPro>>(pro_condition_json);
            return pro_condition;
        }
        public void SetProCondition(List<PromotionPro> pro_condition)
        {
            pro_condition_json = JsonUtils.ToJson(this.pro_condition = pro_condition);
        }
        public List<PromotionPro> GetResultPro()
        {
            if (pro_result == null)
                pro_result = JsonUtils.FromJson<List<PromotionPro>>(pro_result_json);
            return pro_result;
        }
        public void SetProResult(List<PromotionPro> pro_result)
        {
            pro_result_json = JsonUtils.ToJson(this.pro_result = pro_result);
        }
        public void SetConditionList(List<PromotionCondition> condition_list)
        {
            condition_list_json = JsonUtils.ToJson(this.condition_list = condition_list);
        }
        public List<PromotionCondition> GetConditionList()
        {
            if (condition_list == null)
                condition_list = JsonUtils.FromJson<List<PromotionCondition>>(condition_list_json);
            return condition_list;
        }
        public void SetExceptList(List<string>except_list)
        {
            except_list_json = JsonUtils.ToJson(this.exceptList = except_list);
        }
        public List<string> GetExceptList()
        {
            if (exceptList == null)
                exceptList = JsonUtils.FromJson<List<string>>(except_list_json);
            return exceptList;
        }
        public void SetComboList(List<PromotionCombo> combinate_list)
        {
            combinate_list_json = JsonUtils.ToJson(this.combinate_list = combinate_list);
        }
        public List<PromotionCombo> GetComboList()
        {
            if (combinate_list == null)
                combinate_list = JsonUtils.FromJson<List<PromotionCombo>>(combinate_list_json);
            return combinate_list;
        }
        public void SetCoupon(List<PromotionCoupon> coupon_list)
        {
            coupon_json = JsonUtils.ToJson(this.coupon = coupon_list);
        }
        public List<PromotionCoupon> GetCoupon()
        {
            if (coupon == null)
                coupon = JsonUtils.FromJson<List<PromotionCoupon>>(coupon_json);
            return coupon;
        }
        /// <summary>
        /// Sorts the given list in place, largest getCount first, before storing it: each pass
        /// swaps position i with any later entry that has a larger count. Example counts [1,3,2]:
        /// at i=0 the 3 is swapped forward giving [3,1,2]; at i=1 the 2 is swapped forward giving
        /// [3,2,1]. Equal counts are never swapped, and a null list skips the sort and is stored as
        /// null.
        /// </summary>
        public void SetFullFold(List<FullFold> full_fold)
        {
            if (full_fold != null)
            {
                for (int i = 0; i < full_fold.Count - 1; ++i)
                {
                    for (int j = i; j < full_fold.Count; j++)
                    {
                        // first is re-read on every j so each comparison uses the entry now at
                        // position i after earlier swaps.
                        FullFold first = full_fold[i];
                        FullFold second = full_fold[j];
                        if (!(first.getCount() < second.getCount()))
                        {
                            continue;
                        }
                        full_fold[i] = second;
                        full_fold[j] = first;
                    }
                }
            }

            full_fold_json = JsonUtils.ToJson(this.full_fold = full_fold);
        }
        public List<FullFold> GetFullFold()
        {
            if (full_fold == null)
                full_fold = JsonUtils.FromJson<List<FullFold>>(full_fold_json);
            return full_fold;
        }
        public bool GetDiscountAfterDiscount()
        {
            return !string.IsNullOrEmpty(discount_after_discount) && discount_after_discount.Equals("Y");
        }
        /// <summary>
        /// Returns whether anything changed: father is the result of first cancelling the
        /// activity's earlier effect, son the result of applying it again. Cancelling runs before
        /// the membership check, so an activity that no longer qualifies is still removed from the
        /// order. With no handler for template_type it returns false and does nothing.
        /// </summary>
        public bool Setup()
        {
            genHandler();
            if (mHandler == null)
            {
                return false;
            }
            bool father = mHandler.cancelPromotion();
            Member member = OrderManager.Get().GetOrder().member;
            bool isLogined = OrderManager.Get().GetOrder().isLogined();
            // only_vip codes: "Y" needs a logged-in member, "F" needs no login, "C" needs a
            // logged-in member whose grade is listed in vip_grade_id; any other value, including
            // the "N" that getOnlyVip writes for an empty field, applies to everyone. A failed
            // check returns only the cancel result.
            switch (getOnlyVip())
            {
                case "Y":
                    if (!isLogined)
                    {
                        return father;
                    }
                    break;
                case "F":
                    if (isLogined)
                    {
                        return father;
                    }
                    break;
                case "C":
                    // An empty vip_grade_id under "C" means no grade qualifies, so the activity is
                    // not applied.
                    if (!TextUtils.isEmpty(vip_grade_id))
                    {
                        // Stays empty when no friend-price grade is set; since vip_grade_id is
                        // non-empty here, that cannot match and the activity is skipped.
                        string friendPriceGradeId = "";
                        if (PayShotCut.Get().SetFriendPirceGiade != null)
                            friendPriceGradeId = PayShotCut.Get().SetFriendPirceGiade.id;
                        if (!isLogined)
                        {
                            return father;
                        }
                        // For template "21" on a friend-price order, the selected friend-price
                        // grade must equal vip_grade_id exactly rather than appear in its comma
                        // list as MatchedGradeId allows; other orders fall back to the member's
                        // own grade.
                        if (template_id.Equals("21"))
                        {
                            if (OrderManager.Get().GetOrder().isFriendPrice)
                            {
                                if (!friendPriceGradeId.Equals(vip_grade_id))
                                {
                                    return father;
                                }
                            }
                            else
                            {
                                if (!MatchedGradeId(member.GetGradeId()))
                                {
                                    return father;
                                }
                            }
                        }
                        else
                        {
                            if (!MatchedGradeId(member.GetGradeId()))
                            {
                                return father;
                            }
                        }
                    }
                    else
                    {
                        return father;
                    }
                    break;
                default:
                    break;
            }
            bool son = false;
            if (mHandler != null)
            {
                try
                {
                    // A handler exception is logged with the activity name and leaves son false,
                    // so the return then reflects only the cancel; exceptions from cancelPromotion
                    // above are not caught here.
                    son = mHandler.setup();
                }
                catch (System.Exception e)
                {
                    LogHelper.Error(e, "应用促销活动异常：" + activity_name);
                }
            }
            return son || father;
        }
        public void CancelPromotion()
        {
            genHandler();
            mHandler?.cancelPromotion();
        }
        /// <summary>
        /// Maps template_type to a handler only while none exists. "打折特价" and "打折促销" share the
        /// discount handler; "阶梯优惠", "满额返券", "换购促销", "自定义" and any unlisted type leave mHandler
        /// null, which makes Setup return false and CancelPromotion do nothing, and the switch runs
        /// again on each call.
        /// </summary>
        private void genHandler()
        {
            if (mHandler != null)
            {
                return;
            }
            switch (template_type)
            {
                case "打折特价":
                case "打折促销":
                    mHandler = new DiscountPromotionHandler(this);
                    break;
                case "特价活动":
                    mHandler = new SpecialPricePromotionHandler(this);
                    break;
                case "第二件打折":
                    mHandler = new SecondDiscountPromotionHandler(this);
                    break;
                case "第二件特价":
                    mHandler = new SecondSpecialPricePromotionHandler(this);
                    break;
                case "满折促销":
                    mHandler = new MeetCountDiscountPromotionHandler(this);
                    break;
                case "满件活动":
                    mHandler = new MeetCountReducePromotionHandler(this);
                    break;
                case "满减活动":
                    mHandler = new MeetPriceReducePromotionHandler(this);
                    break;
                case "阶梯优惠":
                    break;
                case "满额返券":
                    break;
                case "积分换购":
                    mHandler = new BonusTradePromotionHandler(this);
                    break;
                case "换购促销":
                    break;
                case "量贩特价":
                    mHandler = new MassRetailPromotionHandler(this);
                    break;
                case "搭赠促销":
                    mHandler = new GiftPromotionHandler(this);
                    break;
                case "组合活动":
                    mHandler = new ComboPromotionHandler(this);
                    break;
                case "组合特价活动":
                    mHandler = new SpecialComboPromotionHandler(this);
                    break;
                case "超量特价":
                    mHandler = new ExtraSpecialPricePromotionHandler(this);
                    break;      
	            case "自定义":
                    break;
            }
        }
        public bool isOnlyVip()
        {
            return !string.IsNullOrEmpty(only_vip) && only_vip.Equals("Y");
        }
        /// <summary>
        /// Writes "N" back into only_vip when it is empty, so Setup's switch always sees a value;
        /// isOnlyVip checks only for "Y" and does not normalize.
        /// </summary>
        public string getOnlyVip()
        {
            if (string.IsNullOrEmpty(only_vip))
                only_vip = "N";
            return only_vip;
        }
        /// <summary>
        /// 顾客gradeId是否包含在activty中配置的gradeId中
        /// </summary>
        /// <param name="gradeId"></param>
        /// <returns></returns>
        public bool MatchedGradeId(string gradeId)
        {
            if (TextUtils.isEmpty(gradeId) || TextUtils.isEmpty(vip_grade_id))
            {
                return false;
            }
            // Wrapping both sides in commas makes the match whole-item: with vip_grade_id
            // "3,5,12", gradeId "12" finds ",12," in ",3,5,12,", while "2" does not, though a
            // plain substring test would find it inside "12". Empty input on either side never
            // matches.
            return ("," + vip_grade_id + ",").Contains("," + gradeId + ",");
        }
        public bool SharedVipDiscount()
        {
            return !string.IsNullOrEmpty(shared_vip_discount) && shared_vip_discount.Equals("Y");
        }
        public string GetConditionType()
        {
            return condition_type;
        }
        /// <summary>
        /// Built once from the condition product list and cached, so a later SetProCondition does
        /// not rebuild it, and a null list caches an empty map. Keys are proid followed by the SKU
        /// number; isOnSale looks them up with ProId + StyleId, so both keys must be built the same
        /// way. A duplicate key replaces the earlier product.
        /// </summary>
        public Map<string, PromotionPro> GetConditionProMap()
        {
            if (mMapConditionPro != null)
            {
                return mMapConditionPro;
            }
            mMapConditionPro = new Map<string, PromotionPro>();
            List<PromotionPro> pros = GetConditionPro();
            if (pros == null)
            {
                return mMapConditionPro;
            }
            foreach (PromotionPro pro in pros)
            {
                mMapConditionPro.Put(pro.proid + pro.getSkuNo(), pro, KeyAlreadyExistAction.REPLACE);
            }
            return mMapConditionPro;
        }
        /// <summary>
        /// Same build-once caching and key scheme as GetConditionProMap, for the result products.
        /// </summary>
        public Map<string, PromotionPro> GetResultProMap()
        {
            if (mMapResultPro != null)
            {
                return mMapResultPro;
            }
            mMapResultPro = new Map<string, PromotionPro>();
            List<PromotionPro> pros = GetResultPro();
            if (pros == null)
            {
                return mMapResultPro;
            }
            foreach (PromotionPro pro in pros)
            {
                mMapResultPro.Put(pro.proid + pro.getSkuNo(), pro, KeyAlreadyExistAction.REPLACE);
            }
            return mMapResultPro;
        }
        /// <summary>
        /// Keyed by condition id with the same build-once caching; duplicate ids keep the last
        /// condition.
        /// </summary>
        public Map<string, PromotionCondition> GetConditionMap()
        {
            if (mMapCondition != null)
            {
                return mMapCondition;
            }
            mMapCondition = new Map<string, PromotionCondition>();
            List<PromotionCondition> pros = GetConditionList();
            if (pros == null)
            {
                return mMapCondition;
            }
            foreach (PromotionCondition pro in pros)
            {
                mMapCondition.Put(pro.id, pro, KeyAlreadyExistAction.REPLACE);
            }
            return mMapCondition;
        }
        /// <summary>
        /// 活动组合类型的促销,限制多少条可以组合.
        /// </summary>
        public int GetComboLimit()
        {
            return DecimalUtils.ParseInt(combinate_limit_count);
        }
        /// <summary>
        /// Exclusions are checked first and win over every condition type. "all" accepts any
        /// remaining line; "product" looks up ProId + StyleId; "category", "supplier" and "brand"
        /// look up the line's id of that kind in the condition map, and an unknown type looks up an
        /// empty id.
        /// </summary>
        public bool isOnSale(OrderPro pro)
        {
            if (IsExcept(pro))
            {
                return false;
            }
            string type = GetConditionType();
            Map<string, PromotionCondition> conditionMap;
            string id;
            switch (type)
            {
                case "all":
                    return true;
                case "product":
                    id = pro.ProId + pro.StyleId;
                    return GetConditionProMap().ContainsKey(id);
                default:
                    id = type switch
                    {
                        "category" => pro.CateId,
                        "supplier" => pro.SupplierId,
                        "brand" => pro?.BrandId,
                        _ => "",
                    };
                    conditionMap = GetConditionMap();
                    if (type.Equals("category"))
                    {
                        foreach (var subsetCatIds in conditionMap.Values.Select(condition => condition.subset_cat_ids))
                        {
                            if (subsetCatIds != null && subsetCatIds.Contains(id))
                            {
                                return true;
                            }
                        }
                    }
                    return conditionMap != null && conditionMap.ContainsKey(id);
            }
        }
        /// <summary>
        /// Returns false when the except list is empty or exceptType is unset or unknown. "product"
        /// compares ProId alone, without the style, so excluding a product excludes every style of
        /// it.
        /// </summary>
        public bool IsExcept(OrderPro pro)
        {
            List<string> list_except = GetExceptList();
            string type = exceptType;
            if (list_except == null || list_except.Count == 0 || string.IsNullOrEmpty(type))
            {
                return false;
            }
            string id = "";
            switch (type)
            {
                case "product":
                    id = pro.ProId;
                    break;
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
                    return false;
            }
            return list_except.Contains(id);
        }
    }
}
