/*
 * Keeps the app-wide set of promotion activities and answers which of them apply now and to which
 * order items. Set saves a fetched list through the DAO, and Replace then rebuilds three indexes
 * from it: a map from condition type to a comma-wrapped id list, a map from id to activity, and a
 * comma-terminated list of special-price product ids. getCurPromotions filters the activity list
 * by time window, daily slots, weekday or month-day cycle and excluded dates. setup, setupOrder
 * and getCoupon build on that filter, while promotional and the special-price checks read the
 * indexes. Until Set or Replace runs, the activity list is empty.
 */
using Ride.module.database.dbhelper;
using Ride.module.database.tablemodel;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.promotion.promotionplan;
using Ride.net.Result;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ride.module.promotion.promotionactivity
{
    public class PromotionManager
    {
        /// <summary>
        /// Single instance, created on the first Get call.
        /// </summary>
        private static PromotionManager sInstance;
        private List<PromotionActivity> activityList { get; set; }
        /// <summary>
        /// Maps each condition type (product, category, brand, supplier, all) to a comma-wrapped
        /// list of ids. Replace builds it and promotional reads it.
        /// </summary>
        private readonly Map<string, string> mMap = new Map <string, string>();
        /// <summary>
        /// Comma-terminated list of proid+sku strings taken from the result products of template
        /// "21" activities. It has no leading comma.
        /// </summary>
        private String mIsParticipationSpecialPrice = "";
        private List<PromotionActivity> mListPromotion = new List<PromotionActivity>();
        /// <summary>
        /// Maps activity id to activity. Only activities that have a condition type are put here.
        /// </summary>
        private readonly Map<string, PromotionActivity> mMapPromotion = new Map<string, PromotionActivity>();

        private PromotionManager()
        {
            // Init only reads the list, which is still empty at this point; data arrives later
            // through Set or Replace.
            Init();
        }

        private void Init()
        {
            getAllPromotion();
        }

        public static PromotionManager Get()
        {
            // Creates the instance on the first call and returns that same one on every later
            // call.
            return sInstance ?? (sInstance = new PromotionManager());
        }

        // 获取当前促销活动
        public List<PromotionActivity> getCurPromotions(bool coupon = false)
        {
            // coupon picks the set: true keeps only 满额返券 activities and false keeps every other
            // activity. An empty list, never null, is returned when nothing applies.
            List<PromotionActivity> curPromotionList = new List<PromotionActivity>();
            List<PromotionActivity> activityList = getAllPromotion();
            if (activityList == null || activityList.Count == 0)
                return curPromotionList;
            // 时间戳
            long timeMillis = DateUtils.getTimeStampSeconds();
            // 今天星期几
            int weekIndex = (int) DateTime.Now.DayOfWeek;
            // 今天几号
            int dayIndex = DateTime.Now.Day;
            foreach (PromotionActivity promotion in activityList)
            {
                if (!(coupon == "满额返券".Equals(promotion.template_type)))
                {
                    continue;
                }
                TimeLimit timeLimit = promotion.GetTimeLimit();
                if (timeLimit == null) continue;
                // Window bounds are in seconds and inclusive at both ends. An activity with no
                // TimeLimit is dropped.
                if (timeMillis < timeLimit.start_time || timeMillis > timeLimit.end_time)
                    continue;
                // 时间段
                List<string> timeSlotList = timeLimit.time_slot;
                // With no slots the activity runs all day. Otherwise the current minute must fall
                // inside at least one slot.
                if (timeSlotList != null && timeSlotList.Count > 0)
                {
                    int hourIndex = DateTime.Now.Hour;
                    int minuteIndex = DateTime.Now.Minute;
                    bool availableSlot = false;
                    foreach (string timeSlot in timeSlotList)
                    {
                        // A slot looks like "09:30-11:00", optionally with seconds, which are
                        // parsed away and ignored. A malformed slot is skipped rather than
                        // rejected.
                        string[] slotArr = timeSlot.Split('-');
                        if (slotArr.Length != 2)
                            continue;
                        string[] slotArrOne = slotArr[0].Split(':');
                        if (slotArrOne.Length != 3 && slotArrOne.Length != 2)
                            continue;
                        string[] slotArrTwo = slotArr[1].Split(':');
                        if (slotArrTwo.Length != 3 && slotArrTwo.Length != 2)
                            continue;
                        int startHourIndex = DecimalUtils.ParseInt(slotArrOne[0]);
                        int startMinuteIndex = DecimalUtils.ParseInt(slotArrOne[1]);
                        // Both ends are inclusive to the minute: for "09:30-11:00", 09:30 and
                        // 11:00 pass, while 09:29 and 11:01 do not.
                        if (hourIndex < startHourIndex)
                            continue;
                        if (hourIndex == startHourIndex && minuteIndex < startMinuteIndex)
                            continue;
                        int endHourIndex = DecimalUtils.ParseInt(slotArrTwo[0]);
                        int endMinuteIndex = DecimalUtils.ParseInt(slotArrTwo[1]);
                        if (hourIndex > endHourIndex) continue;
                        if (hourIndex == endHourIndex && minuteIndex > endMinuteIndex)
                            continue;
                        availableSlot = true;
                        break;
                    }
                    if (!availableSlot)
                        continue;
                }
                string cycle_type = timeLimit.cycle_type;
                string cycle_detail = timeLimit.cycle_detail;
                // An empty cycle type, "day", or empty detail means every day. "week" matches
                // DayOfWeek numbers, with Sunday as 0; any other type matches the day of the
                // month.
                if (!string.IsNullOrEmpty(cycle_type) && !cycle_type.Equals("day") && !string.IsNullOrEmpty(cycle_detail))
                {
                    int matchworkIndex = cycle_type.Equals("week") ? weekIndex : dayIndex;
                    // Commas around both sides make only whole entries match: detail "1,15"
                    // matches day 1 but not day 11 or day 5.
                    if (!("," + cycle_detail + ",").Contains("," + matchworkIndex + ","))
                        continue;
                }

                string expectDate = timeLimit.expect_date;
                // expect_date lists yyyy-MM-dd dates on which the activity is off, even inside its
                // window.
                if (!string.IsNullOrEmpty(expectDate))
                {
                    string date = DateTime.Now.ToString("yyyy-MM-dd");
                    if (("," + expectDate + ",").Contains("," + date + ","))
                        continue;
                }
                curPromotionList.Add(promotion);
            }
            return curPromotionList;
        }

        public PromotionActivity getPromotionById(string promotionId)
        {
            // Only activities indexed by Replace, meaning those with a condition type, can be
            // found here.
            return mMapPromotion.Get(promotionId);
        }

        public List<PromotionActivity> getAllPromotion()
        {
            // Returns the held list itself. Replace swaps in a new list and clears the old one.
            return mListPromotion;
        }

        public bool setup(OrderPro pro)
        {
            // The single item only gates the call. Once it is covered, every current non-coupon
            // promotion is reapplied to the whole order held by OrderManager.
            bool isPromotional = promotional(pro);
            if (!isPromotional)
                return false;

            List<PromotionActivity> curPromotions = getCurPromotions();
            List<OrderPro> pros = OrderManager.Get().GetPros();
            if (curPromotions == null || curPromotions.Count == 0 || pros.Count == 0)
                return false;
            // All promotions are cancelled before any Setup runs. Every Setup is still called
            // after one succeeds, and the result is true if any of them did.
            foreach (PromotionActivity promotion in curPromotions)
            {
                promotion.CancelPromotion();
            }
            bool result = false;
            foreach (PromotionActivity promotion in curPromotions)
            {
                bool setup = promotion.Setup();
                if (setup)
                    result = true;
            }
            return result;
        }

        public bool setupOrder(Order order)
        {
            // Works on the given order's own items rather than OrderManager's. Null items count as
            // not covered in the scan.
            List<OrderPro> pros = order.pro_list;
            if (pros.Count == 0)
                return false;
            bool isPromotional = false;
            foreach (OrderPro p in pros)
            {
                isPromotional = p != null && promotional(p);
                if (isPromotional)
                {
                    break;
                }
            }
            if (!isPromotional)
                return false;

            List<PromotionActivity> curPromotions = getCurPromotions();
            if (curPromotions == null || curPromotions.Count == 0 || pros.Count == 0)
                return false;
            foreach (PromotionActivity promotion in curPromotions)
            {
                promotion.CancelPromotion();
            }
            bool result = false;
            // The foreach drains the whole sequence, so Setup runs on every current promotion,
            // even after the first true.
            foreach (bool setup in curPromotions.Select(promotion => promotion.Setup()).Where(setup => setup))
            {
                result = true;
            }
            return result;
        }

        public bool Promotional(Order order)
        {
            // True when any item passes promotional; the check stops at the first one that does.
            return order.pro_list.Any(promotional);
        }

        public List<PromotionCoupon> getCoupon(Order order)
        {
            List<OrderPro> pros = order.pro_list;
            // Only 满额返券 activities are checked. Returns null when none are current or the order
            // has no items, and an empty list when none qualifies.
            List<PromotionActivity> curPromotions = getCurPromotions(true);
            if (curPromotions == null || curPromotions.IsEmpty() || pros.IsEmpty())
                return null;
            List<PromotionCoupon> resultCoupons = new List<PromotionCoupon>();
            Member member = order.member;
            bool isMemberExit = member != null;
            foreach (PromotionActivity promotion in curPromotions)
            {
                var vipType = promotion.getOnlyVip();
                // "Y" needs a member, "F" needs no member, and "C" needs a member whose grade
                // matches; any other value applies to everyone.
                switch (vipType)
                {
                    case "Y":// 会员
                        if (!isMemberExit) continue;
                        break;
                    case "F":// 非会员
                        if (isMemberExit) continue;
                        break;
                    case "C"://指定会员等级
                        if (!(isMemberExit && promotion.MatchedGradeId(member.GetGradeId()))) continue;
                        break;
                }
                // The threshold base is the summed real price of the items this activity has on
                // sale.
                float resultPrice = pros.Where(pro => promotion.isOnSale(pro)).Sum(pro => pro.GetRealPrice());
                bool isGetCoupon = false;
                float fullPrice = 0;
                List<PromotionCoupon> coupons = promotion.GetCoupon();
                // Coupons are taken in list order. The first coupon whose threshold is reached
                // fixes fullPrice, and later ones join only if they have the same threshold. With
                // a base of 120 and thresholds 100, 50, 100, both 100 coupons are returned and the
                // 50 is not; with the 50 listed first, only the 50 coupon would be returned.
                foreach (PromotionCoupon coupon in coupons)
                {
                    float full = DecimalUtils.Trim(coupon.full, 2);
                    if (full <= resultPrice)
                    {
                        if (fullPrice == 0)
                        {
                            resultCoupons.Add(coupon);
                            fullPrice = full;
                        }
                        else if (Math.Abs(full - fullPrice) < 0.001)
                        {
                            resultCoupons.Add(coupon);
                        }
                        isGetCoupon = true;
                    }
                }
                // The first activity that yields any coupon ends the search, and later activities
                // are not looked at.
                if (isGetCoupon)
                {
                    break;
                }
            }
            return resultCoupons;
        }

        public bool promotional(OrderPro pro)
        {
            // Product entries are stored as proid plus sku number, so the item's ProId and StyleId
            // are joined the same way: ProId "P1" with StyleId "0" becomes "P10".
            string proid = pro.ProId + pro.StyleId;
            string cateid = pro.CateId;
            string supplierId = pro.SupplierId;
            string brandId = pro?.BrandId;
            // Walks the condition types in map order. "all" matches at once; a key the item has no
            // value for is passed over.
            foreach (var entry in mMap)
            {
                string key = entry.Key;
                if (string.IsNullOrEmpty(key)) continue;
                if (key.Equals("all"))
                    return true;

                string v;
                switch (key)
                {
                    case "product":
                        v = proid;
                        break;
                    case "category":
                        v = cateid;
                        break;
                    case "brand":
                        v = brandId;
                        break;
                    case "supplier":
                        v = supplierId;
                        break;
                    default:
                        v = "";
                        break;
                }

                if (string.IsNullOrEmpty(v))
                    continue;
                string value = entry.Value;
                // Stored lists are comma-wrapped, so only a whole entry matches: "P10" does not
                // match ",P100,".
                if (value.Contains("," + v + ","))
                    return true;
            }
            return false;
        }

        /**
         * 是否参与特价活动
         *
         * @param product_id ID编号
         */
        public bool IsParticipationmSpecialPriceAndPromotionSpecialPrice(string product_id, string type = "特价活动") {
            if (StringExtensions.IsEmpty(product_id))
                return false;

            // Swaps the last character of the id for "0": "P12" becomes "P10", and a one-character
            // id becomes "0".
            string curPro = product_id.Substring(0, product_id.Length - 1) + 0;

            if (type.Equals("特价活动")) {
                long timeMillis;
                int size = 0;
                // Counts how often the adjusted id appears in the special-price list, stopping
                // once the count reaches two.
                foreach (string s in mIsParticipationSpecialPrice.Split(',')) {
                    if (!StringExtensions.NotEmpty(s) || !s.Equals(curPro)) {
                        continue;
                    }

                    size++;

                    if (size > 1) {
                        break;
                    }
                }

                bool isHas = false;
                // Only a repeated id consults the first current template "21" activity. If there
                // is none, First throws and the catch leaves isHas false.
                if (size > 1) {
                    try {
                        PromotionActivity first =
                                getCurPromotions().First(
                                        s => s.template_id.Equals("21"));

                        isHas = !first.IsScaleSpecialOffers();
                    }
                    catch (Exception) {
                        isHas = false;
                    }
                }

                if (isHas)
                    return true;

                // The time is in seconds and is compared with strict bounds here, unlike the
                // inclusive check in getCurPromotions.
                timeMillis = DateUtils.getTimeStampSeconds();

                List<PromotionPlan> promotions = PromotionUtils.get().getPromotionList();
                if (promotions == null || promotions.Count == 0)
                    return false;

                // Searches the plans that are not 特价活动 and are running now for one that lists the
                // unadjusted product_id exactly.
                bool anyPromotion = promotions
                        .Where(promotion => !promotion.type.Equals("特价活动"))
                        .Select(promotion => new {
                            promotion,
                            productPros = promotion.product_list
                        })
                        .Where(a => a.promotion.start_time < timeMillis && timeMillis < a.promotion.end_time)
                        .Select(x => x.productPros)
                        .Any(promotionPros =>
                                promotionPros.Any(promotionPro => product_id.Equals(promotionPro.product_id)));

                return anyPromotion;

            }
            else {

                // Other types only test whether the adjusted id is in the special-price list. The
                // added leading comma lets the list's first entry match too.
                return ("," + mIsParticipationSpecialPrice).Contains("," + curPro + ",");

            }
        }

        public bool IsParticipationSpecialPrice(string id) {
            // The list is "a,b,", so a leading comma makes every entry comma-wrapped and only a
            // whole id matches.
            return !StringExtensions.IsEmpty(id) && ("," + mIsParticipationSpecialPrice).Contains("," + id + ",");
        }

        public void Set(PromotionListResult promotion_result) {
            // Saving and rebuilding happen under one lock, so two Set calls cannot interleave. A
            // null result or a missing activity list saves and loads an empty list.
            lock (this) {
                List<PromotionActivity> activity = promotion_result?.result?.activity ?? new List<PromotionActivity>();

                // The list is saved as JSON before the in-memory indexes are replaced.
                Dao().Update(new PromotionActivityTableModel(activity.ToJson()));

                Replace(activity);
            }
        }

        public void Replace(List<PromotionActivity> activity)
        {
            if (activity == null)
                activity = new List<PromotionActivity>();
            // Clearing the old list also empties any reference to it that getAllPromotion handed
            // out earlier.
            mListPromotion?.Clear();
            mListPromotion = activity;
            mMap?.Clear();
            mIsParticipationSpecialPrice = "";
            mMapPromotion?.Clear();
            foreach (PromotionActivity promotion in mListPromotion)
            {
                // Each part is fetched through its getter and passed to the matching setter. The
                // same conditionPro, resultPro, conditionList and comboList values then feed the
                // id lists built below.
                promotion.SetTimeLimit(promotion.GetTimeLimit());
                List<PromotionPro> conditionPro = promotion.GetConditionPro();
                List<PromotionPro> resultPro = promotion.GetResultPro();
                List<PromotionCondition> conditionList = promotion.GetConditionList();
                promotion.SetProCondition(conditionPro);
                promotion.SetProResult(resultPro);
                promotion.SetConditionList(conditionList);
                promotion.SetCoupon(promotion.GetCoupon());
                promotion.SetFullFold(promotion.GetFullFold());
                promotion.SetExceptList(promotion.GetExceptList());
                List<PromotionCombo> comboList = promotion.GetComboList();
                promotion.SetComboList(comboList);

                List<PromotionPro> productsList = null;
                // For 组合特价活动, the activity's product_list replaces the condition products set
                // above and is also added to the product id list.
                bool isGroupSale = (promotion.template_type ?? "").Equals("组合特价活动");
                if (isGroupSale)
                {
                    productsList = promotion.product_list;
                    promotion.SetProCondition(productsList);
                }
                string conditionType = promotion.GetConditionType();
                // Activities without a condition type stay in mListPromotion, so getCurPromotions
                // still returns them, but they are left out of mMap and mMapPromotion.
                if (string.IsNullOrEmpty(conditionType))
                    continue;
                if (!mMap.ContainsKey(conditionType))
                    mMap.Put(conditionType, "", KeyAlreadyExistAction.REPLACE);

                mMapPromotion.Put(promotion.id, promotion, KeyAlreadyExistAction.REPLACE);

                // content already holds the comma-wrapped list from earlier activities of this
                // type and is wrapped again below. Commas pile up, but entries stay separated:
                // category ids 1 then 2 give ",1,," and then ",,1,,2,,", in which ",2," still
                // matches.
                string content = mMap.Get(conditionType);

                bool isCompose = (promotion.template_type ?? "").Equals("组合活动");
                switch (conditionType)
                {
                    case "category":
                    case "supplier":
                    case "brand":
                        content = conditionList.Aggregate(content,
                                (current, condition) => current + condition.id + ",");

                        break;
                    case "product":
                        // For 组合活动, every combo's products are added; combos with no product list
                        // are skipped.
                        if (isCompose && !(comboList is null))
                            content = comboList.Select(combo => combo.product_list).Where(pros => !(pros is null))
                                .Aggregate(content, (current1, pros) => pros.Aggregate(current1, (current, pro) => current + pro.proid + pro.getSkuNo() + ","));

                        if (isGroupSale && productsList != null)
                            content = productsList.Aggregate(content, (current, pro) => current + pro.proid + pro.getSkuNo() + ",");
                        if (conditionPro != null)
                            content = conditionPro.Aggregate(content,
                                    (current, pro) => current + pro.proid + pro.getSkuNo() + ",");
                        if (resultPro != null)
                        {
                            content = resultPro.Aggregate(content,
                                    (current, pro) => current + pro.proid + pro.getSkuNo() + ",");
                            // Result products of template "21" are also appended to the
                            // special-price list, each with a trailing comma and no leading one.
                            if (promotion.template_id.Equals("21"))
                                mIsParticipationSpecialPrice = resultPro.Aggregate(mIsParticipationSpecialPrice,
                                        (current, pro) => current + pro.proid + pro.getSkuNo() + ",");
                        }
                        break;
                    case "all":
                        // Only the key matters for "all", because promotional returns true on that
                        // key before reading its value.
                        content += promotion.activity_name;
                        break;

                }

                mMap.Put(conditionType, "," + content + ",", KeyAlreadyExistAction.REPLACE);
            }
        }

         private PromotionActivityDao Dao()
        {
            // The DAO is fetched from DaoManager on each call rather than held in a field.
            return DaoManager.Get().PromotionActivityDao();
        }
        
        public void cancelAllPromotion()
        {
            // Only current non-coupon activities are cancelled. Those outside their time window,
            // or of type 满额返券, are left as they are.
            var activityList = getCurPromotions();
            activityList.ForEach((activity) => activity.CancelPromotion());
        }
    }
}
