/*
 * Drives the cart's promotion engine through the same steps as a scan in the cashier window, then
 * checks the unit prices and pay lines that result. Open resets the singleton shop, cart and
 * activity list. Activity builds a currently running activity of one template type. Pro ties an
 * activity entry to a product, and Scan adds a line through the plan price and
 * OrderManager.addPro. Since the managers are singletons, each case opens before scanning, and
 * reopening with a changed activity object starts over on a new cart. Assertions read sorted
 * per-unit prices (UnitPrices) and the amounts booked on named pay lines (Pay).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.database.dbhelper;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.promotion.promotionactivity;
using Ride.module.promotion.promotionplan;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.net.Result;
using Ride.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Promotion activities on the cart, as the cashier window adds a scanned product: the plan price
    /// (PromotionUtils.onSale), then OrderManager.addPro, which runs PromotionManager.setup over the
    /// current activities (their handlers) and recounts the order's discount lines. The activities
    /// come in through PromotionManager.Replace, the step of Set (RefreshPromotionTask) and of the
    /// offline login that builds the lookups. Lines are priced per
    /// unit (GetSingleRealPrice): line totals go through OrderPro.GetPostSetPrice, which reads the
    /// cashier window's static rounding flags (WPF), so the setup of 满减活动 and of the pooled
    /// 满折 (both sum line totals) and the coupons of 满额返券 (getCoupon) cannot run here.
    /// </summary>
    public class PromotionTests
    {
        /// <summary>
        /// The shop of SaleShop with an empty cart for its cashier and these activities.
        /// </summary>
        private static Order Open(params PromotionActivity[] activities)
        {
            // SaleShop.Open and OrderManager.SetEmpty reset the shared state, so every call starts
            // a new cart and a case may call Open again to start over.
            SaleShop.Open();
            OrderManager.SetEmpty();
            var order = OrderManager.Get().GetOrder();
            order.setNo("B1TEST0001");
            // Replace installs exactly these activities and drops any a previous case left; with
            // no arguments, the cart runs without activities.
            PromotionManager.Get().Replace(activities.ToList());
            return order;
        }

        /// <summary>
        /// The time limit spans an hour on either side of now, so the activity counts as current
        /// unless a case changes it.
        /// </summary>
        private static PromotionActivity Activity(string id, string templateType, string conditionType = "product")
        {
            long now = DateUtils.getTimeStampSeconds();
            return new PromotionActivity
            {
                id = id, template_id = "1", activity_name = templateType + id, template_type = templateType,
                condition_type = conditionType, condition_pro = "Y", result_pro = "Y",
                timelimit = new TimeLimit { start_time = now - 3600, end_time = now + 3600 }
            };
        }

        /// <summary>
        /// Proid, bar code and name are copied from the product so that the entry matches that
        /// product's line; prices, rates and counts are left to the caller.
        /// </summary>
        private static PromotionPro Pro(Product product) => new PromotionPro
            { proid = product.proid, bar_code = product.bar_code, name = product.name };

        private static PromotionPro Pro(Product product, Action<PromotionPro> set)
        {
            var pro = Pro(product);
            set(pro);
            return pro;
        }

        /// <summary>A scan in the cashier window's way; num, if given, is the quantity on the line.</summary>
        private static OrderPro Scan(Product product, float num = 0)
        {
            // The quantity is written to the product as text before the line is built, so
            // Scan(cola, 3) starts a line of 3 units; 0 keeps the product's own num.
            if (num > 0) product.num = num.ToString();
            var line = new OrderPro(product);
            // The plan price is applied before the activities, unless the line refuses promotions.
            if (!line.intercept_promotion) PromotionUtils.get().onSale(line);
            // With Overlay off (the default), the flag is true and each scan gets its own line,
            // which the one-line-a-scan cases rely on.
            OrderManager.Get().addPro(line, !GlobalSetting.Get().ShoppingCartSetting.Overlay);
            return line;
        }

        /// <summary>
        /// A missing pay line reads as 0, so asserting 0 means the activity booked nothing.
        /// </summary>
        private static float Pay(Order order, string name) => order.GetPayByName(name)?.price ?? 0;

        /// <summary>
        /// Prices are sorted ascending so that the asserts do not depend on the order of the lines.
        /// </summary>
        private static float[] UnitPrices(Order order) =>
            order.pro_list.Select(line => line.GetSingleRealPrice()).OrderBy(price => price).ToArray();

        /// <summary>Sets the shop's cart to add a repeated scan onto its line (累积结算).</summary>
        private static void Overlay() => GlobalSetting.Get().ShoppingCartSetting.Overlay = true;

        [Fact]
        public void DiscountActivityTakesItsRateOffTheProductAndBooksItAsTheDiscountLine()
        {
            var cola = SaleShop.Cola();
            var discount = Activity("11", "打折促销");
            discount.pro_result = new List<PromotionPro> { Pro(cola, p => p.discount = "0.8") };
            var order = Open(discount);

            // Cola 3.50 × 0.8 = 2.80, and the discount line holds the 0.70 taken off; chips are
            // not listed and stay at 6.00.
            var line = Scan(cola);
            var chips = Scan(SaleShop.Chips());

            Assert.Equal(2.8f, line.GetSingleRealPrice());
            Assert.Equal("打折促销", line.DiscountFrom);
            Assert.Equal("11", line.PromotionId);
            Assert.Equal(6f, chips.GetSingleRealPrice());
            Assert.Equal(0.7f, Pay(order, "打折"));
        }

        [Fact]
        public void SpecialPriceActivitySellsAtItsPriceAsARate()
        {
            var cola = SaleShop.Cola();
            var special = Activity("21", "特价活动");
            // Template id 21 is set alongside the type; every special-price case below sets it the
            // same way.
            special.template_id = "21";
            special.pro_result = new List<PromotionPro> { Pro(cola, p => p.price = "2.80") };
            var order = Open(special);

            // 2.80 against 3.50 is applied as a 0.8 rate, so two units book 2 × 0.70 = 1.40 on the
            // discount line.
            var line = Scan(cola, 2);

            Assert.Equal(2.8f, line.GetSingleRealPrice());
            Assert.Equal("特价促销", line.DiscountFrom);
            Assert.Equal(1.4f, Pay(order, "打折"));
        }

        [Fact]
        public void SecondUnitDiscountTakesItsRateOffEverySecondUnit()
        {
            var cola = SaleShop.Cola();
            var second = Activity("12", "第二件打折");
            second.pro_condition = new List<PromotionPro> { Pro(cola, p => p.discount = "0.5") };
            var order = Open(second);

            // Three one-unit lines: the second unit takes 0.5 (1.75), and the third is unpaired
            // and stays at 3.50, so 1.75 is booked.
            Scan(SaleShop.Cola());
            Scan(SaleShop.Cola());
            Scan(SaleShop.Cola());

            Assert.Equal(new[] { 1.75f, 3.5f, 3.5f }, UnitPrices(order));
            Assert.Equal(1.75f, Pay(order, "打折"));
        }

        [Fact]
        public void SecondUnitDiscountTakesTheActivitysRateForAProductListedWithoutARate()
        {
            var second = Activity("14", "第二件打折");
            second.discount_rate = 0.8f;
            // Chips carry their own 0.5, so the second bag costs 3.00; cola lists no rate and
            // takes the activity's 0.8, so the second cola costs 2.80.
            second.pro_condition = new List<PromotionPro> { Pro(SaleShop.Chips(), p => p.discount = "0.5"), Pro(SaleShop.Cola()) };
            var order = Open(second);

            Scan(SaleShop.Chips());
            Scan(SaleShop.Chips());
            Scan(SaleShop.Cola());
            Scan(SaleShop.Cola());

            Assert.Equal(new[] { 2.8f, 3f, 3.5f, 6f }, UnitPrices(order));
        }

        [Fact]
        public void SecondUnitSpecialPriceBooksTheGapOfEverySecondUnitOnItsOwnLine()
        {
            var second = Activity("13", "第二件特价");
            second.pro_condition = new List<PromotionPro> { Pro(SaleShop.Cola(), p => p.price = "1.00") };
            var order = Open(second);
            // The second cola sells at 1.00, and the 3.50 − 1.00 = 2.50 gap goes on a line named
            // after the activity rather than on the discount line.
            Scan(SaleShop.Cola());
            Scan(SaleShop.Cola());
            Assert.Equal(new[] { 1f, 3.5f }, UnitPrices(order));
            Assert.Equal(2.5f, Pay(order, "第二件特价"));

            // Scans adding up on one line (累积结算) keep the cheap unit on a line of its own.
            order = Open(second);
            Overlay();
            // One scan of 2 units under Overlay ends as two lines priced 1.00 and 3.50, the same
            // as two separate scans.
            Scan(SaleShop.Cola(), 2);
            Assert.Equal(new[] { 1f, 3.5f }, UnitPrices(order));
            Assert.Equal(2.5f, Pay(order, "第二件特价"));
        }
        [Fact]
        public void MeetCountReduceSellsWholeGroupsAtTheGroupPrice()
        {
            var cola = SaleShop.Cola();
            var meet = Activity("15", "满件活动");
            meet.pro_result = new List<PromotionPro> { Pro(cola, p => { p.per_order_limit = 2; p.price = "3.00"; }) };
            var order = Open(meet);

            // Of 3 units, 2 form the group at 3.00 each and book 2 × 0.50 = 1.00; the third is
            // split off at 3.50.
            var line = Scan(cola, 3);

            // Only the whole group of 2 takes the group price; the third unit goes on its own line.
            Assert.Equal(2f, line.Num);
            Assert.Equal(3f, line.GetSingleRealPrice());
            Assert.Equal(3.5f, order.pro_list.Single(pro => pro != line).GetSingleRealPrice());
            Assert.Equal(1f, Pay(order, "满件活动"));
        }

        [Fact]
        public void MassRetailTakesThePriceOfTheLargestTierReached()
        {
            var cola = SaleShop.Cola();
            var mass = Activity("16", "量贩特价");
            mass.pro_condition = new List<PromotionPro>
            {
                Pro(cola, p => { p.num = 3; p.price = "3.00"; }),
                Pro(cola, p => { p.num = 6; p.price = "2.50"; })
            };
            var order = Open(mass);

            // 2 units are below the 3-unit tier and stay at 3.50. 4 units reach it at 3.00 and
            // book 4 × 0.50 = 2.00. 7 units reach the 6-unit tier at 2.50 and book 7 × 1.00 =
            // 7.00, repricing the first line each time.
            var line = Scan(cola, 2);
            Assert.Equal(3.5f, line.GetSingleRealPrice());
            Scan(SaleShop.Cola(), 2);
            Assert.Equal(3f, line.GetSingleRealPrice());
            Assert.Equal(2f, Pay(order, "量贩特价"));
            Scan(SaleShop.Cola(), 3);
            Assert.Equal(2.5f, line.GetSingleRealPrice());
            Assert.Equal(7f, Pay(order, "量贩特价"));
        }

        [Fact]
        public void MassRetailCountsDifferentListedProductsTogetherTowardsTheTier()
        {
            var mass = Activity("24", "量贩特价");
            mass.pro_condition = new List<PromotionPro>
            {
                Pro(SaleShop.Cola(), p => { p.num = 4; p.price = "3.00"; }),
                Pro(SaleShop.Chips(), p => { p.num = 4; p.price = "5.00"; })
            };
            var order = Open(mass);

            // 2 colas and 2 chips make 4 units and meet both 4-unit tiers, so cola sells at 3.00
            // and chips at 5.00, although neither reaches 4 alone.
            Scan(SaleShop.Cola(), 2);
            Scan(SaleShop.Chips(), 2);

            Assert.Equal(new[] { 3f, 5f }, UnitPrices(order));
        }

        [Fact]
        public void ExtraSpecialPriceSellsTheUnitsBeyondTheNeededCountOrEveryUnitWhenSetSo()
        {
            var extra = Activity("17", "超量特价");
            // With need_num 2 and no units beyond it, two colas stay at 3.50.
            extra.pro_result = new List<PromotionPro> { Pro(SaleShop.Cola(), p => { p.need_num = 2; p.special_price = 2f; }) };
            Open(extra);
            Assert.Equal(3.5f, Scan(SaleShop.Cola(), 2).GetSingleRealPrice());

            var order = Open(extra);
            // Of 3 units, the first 2 stay at 3.50 on the scanned line and the third splits off at
            // 2.00, booking 1.50.
            var line = Scan(SaleShop.Cola(), 3);
            Assert.Equal(2f, line.Num);
            Assert.Equal(3.5f, line.GetSingleRealPrice());
            var beyond = order.pro_list.Single(pro => pro != line);
            Assert.Equal(1f, beyond.Num);
            Assert.Equal(2f, beyond.GetSingleRealPrice());
            Assert.Equal(1.5f, Pay(order, "超量特价"));

            // The same activity object is changed and reinstalled by Open; method "all" prices all
            // 3 units at 2.00, booking 3 × 1.50 = 4.50.
            extra.special_price_method = "all";
            order = Open(extra);
            Assert.Equal(2f, Scan(SaleShop.Cola(), 3).GetSingleRealPrice());
            Assert.Equal(4.5f, Pay(order, "超量特价"));
        }
        [Fact]
        public void ComboSharesItsPriceOverTheBundleByListPriceUpToItsLimitOfBundles()
        {
            var cola = SaleShop.Cola();
            var chips = SaleShop.Chips();
            var combo = Activity("18", "组合活动");
            combo.combinate_list = new List<PromotionCombo>
            {
                new PromotionCombo
                {
                    // One bundle is a cola and a bag of chips at 8.00; this entry object is reused
                    // and edited by the later parts of the case.
                    combination_id = "c1", combination_name = "套餐", combination_count = "2", combination_price = "8.00",
                    product_list = new List<PromotionPro> { Pro(cola), Pro(chips) }
                }
            };
            var order = Open(combo);

            var colaLine = Scan(cola);
            // A cola alone forms no bundle, so nothing is booked yet.
            Assert.Equal(0f, Pay(order, "组合活动"));
            var chipsLine = Scan(chips);

            // 8.00 over 3.50 + 6.00: the first takes its share, the last the rest.
            Assert.Equal(2.95f, colaLine.GetSingleRealPrice());
            // Cola's share is 8.00 × 3.50 / 9.50 ≈ 2.947, read as 2.95; chips take the rest, 8.00
            // − 2.95 = 5.05; the pay line holds 9.50 − 8.00 = 1.50.
            Assert.Equal(5.05f, chipsLine.GetSingleRealPrice());
            Assert.Equal(1.5f, Pay(order, "组合活动"));

            // Bundles of 2 colas at 5.00, one bundle an order: the second pair stays at list price.
            combo.combinate_limit_count = "1";
            combo.combinate_list[0].product_list = new List<PromotionPro> { Pro(cola) };
            combo.combinate_list[0].combination_price = "5.00";
            order = Open(combo);
            // Four colas make two pairs, but the limit of 1 lets only one pair sell at 5.00: 2 ×
            // 3.50 − 5.00 = 2.00.
            Scan(SaleShop.Cola(), 4);
            Assert.Equal(2f, Pay(order, "组合活动"));

            // Cola fixed in a bundle of cola and chips: two colas alone are no bundle, and the
            // activity reports nothing applied.
            combo.combinate_limit_count = "0";
            // The limit goes back to "0" and cola is marked fixed, so a bundle now needs chips as
            // well.
            combo.combinate_list[0].product_list = new List<PromotionPro> { Pro(cola, p => p.is_fixed = 1), Pro(chips) };
            order = Open(combo);
            var colas = Scan(SaleShop.Cola(), 2);
            // setup returns false when it applies no activity to the line.
            Assert.False(PromotionManager.Get().setup(colas));
            Assert.Equal(0f, Pay(order, "组合活动"));
        }

        [Fact]
        public void SpecialComboPricesItsProductsOnlyWhenEveryTeamIsInTheCart()
        {
            var cola = SaleShop.Cola();
            var chips = SaleShop.Chips();
            var special = Activity("19", "组合特价活动");
            // Team A needs one cola at 3.00, and team B needs one bag of chips at 5.00.
            special.product_list = new List<PromotionPro>
            {
                Pro(cola, p => { p.team = "A"; p.need_num = 1; p.special_price = 3f; }),
                Pro(chips, p => { p.team = "B"; p.need_num = 1; p.special_price = 5f; })
            };
            var order = Open(special);

            var colaLine = Scan(cola);
            // With only team A in the cart, the cola keeps its 3.50.
            Assert.Equal(3.5f, colaLine.GetSingleRealPrice());
            var chipsLine = Scan(chips);

            Assert.Equal(3f, colaLine.GetSingleRealPrice());
            Assert.Equal(5f, chipsLine.GetSingleRealPrice());
            // Once both teams are present: (3.50 − 3.00) + (6.00 − 5.00) = 1.50.
            Assert.Equal(1.5f, Pay(order, "组合特价活动"));
        }

        [Fact]
        public void BuyTwoGetOneMakesTheThirdUnitAGiftOrWaitsForTheNextScansOfIt()
        {
            // Buy 2 colas, get giftNum colas; condition and result are tied by group "g", and each
            // call builds a fresh activity.
            PromotionActivity Gift(int giftNum)
            {
                var gift = Activity("20", "搭赠促销");
                gift.pro_condition = new List<PromotionPro> { Pro(SaleShop.Cola(), p => { p.num = 2; p.group_id = "g"; }) };
                gift.pro_result = new List<PromotionPro> { Pro(SaleShop.Cola(), p => { p.num = giftNum; p.group_id = "g"; }) };
                return gift;
            }

            var order = Open(Gift(1));
            // Three colas in one scan: 2 meet the condition and 1 becomes a gift, the cart still
            // holds 3 units, and the gift's 3.50 is booked on the 赠送 line.
            Scan(SaleShop.Cola(), 3);
            Assert.Equal(1f, order.pro_list.Where(line => line.IsGift).Sum(line => line.Num));
            Assert.Equal(3f, order.pro_list.Sum(line => line.Num));
            Assert.Equal(3.5f, Pay(order, "赠送"));

            // Buy 2 get 2: the gift not yet in the cart waits for the next scans of it.
            order = Open(Gift(2));
            Scan(SaleShop.Cola(), 2);
            // Only the 2 bought units are in the cart, so both gift units wait in the pending
            // gifts.
            Assert.Equal(2f, Assert.Single(OrderManager.Get().GetGiftPros()).Num);
            Assert.DoesNotContain(order.pro_list, line => line.IsGift);
            // The next cola scanned becomes a gift, and the pending count drops from 2 to 1.
            Assert.True(Scan(SaleShop.Cola()).IsGift);
            Assert.Equal(1f, Assert.Single(OrderManager.Get().GetGiftPros()).Num);
        }

        [Fact]
        public void SupplierGiftCountsEachSuppliersOwnGoodsTowardsItsEntry()
        {
            var gift = Activity("22", "搭赠促销", "supplier");
            gift.condition_list = new List<PromotionCondition>
            {
                new PromotionCondition { id = "S1", per_order_limit = 2 }, new PromotionCondition { id = "S2", per_order_limit = 2 }
            };
            gift.pro_result = new List<PromotionPro> { Pro(SaleShop.Cola(), p => { p.num = 1; p.group_id = "g"; }) };
            var order = Open(gift);
            // Counts gift units both in the cart and still pending, so a gift counts wherever it
            // sits.
            float Gifts() => order.pro_list.Concat(OrderManager.Get().GetGiftPros()).Where(line => line.IsGift).Sum(line => line.Num);
            var cola = SaleShop.Cola();
            cola.supplier_id = "S1";
            Scan(cola, 3);
            // Three S1 colas bring no gift; the gift appears only after two S2 chips are scanned
            // as well.
            Assert.Equal(0f, Gifts());
            var chips = SaleShop.Chips();
            chips.supplier_id = "S2";
            Scan(chips, 2);
            Assert.Equal(1f, Gifts());
        }
        [Fact]
        public void BonusTradeTakesPartOfThePriceInTheMembersPointsWhileTheyLast()
        {
            var cola = SaleShop.Cola();
            var trade = Activity("22", "积分换购");
            trade.only_vip = "Y";
            // Cola sells at 1.50 plus 100 points, and the member holds 150 points.
            trade.pro_result = new List<PromotionPro> { Pro(cola, p => { p.price = "1.50"; p.bonus = "100"; }) };
            var order = Open(trade);
            order.member = new Member { card_no = "V1", bonus = 150 };

            Assert.Equal(1.5f, Scan(cola).GetSingleRealPrice());
            // The trade pay line holds 3.50 − 1.50 = 2.00, paid with 100 points and not yet marked
            // paid.
            var pay = order.getBonusTradePay();
            Assert.Equal(2f, pay.price);
            Assert.Equal(100f, pay.deduct_bonus);
            Assert.False(pay.paid);

            // A second unit would need 200 of the 150 points.
            Assert.Equal(3.5f, Scan(SaleShop.Cola()).GetSingleRealPrice());
            // The second cola keeps its 3.50, and the points traded stay at 100.
            Assert.Equal(100f, order.getBonusTrade());
        }
        [Fact]
        public void MeetCountDiscountTakesTheLargestTierReachedAndLeavesUnitsBeyondTheTiersAtFullPrice()
        {
            var fold = Activity("23", "满折促销", "all");
            // Tiers: 3 units at 0.8 and 5 units at 0.7.
            fold.full_fold = new List<FullFold> { new FullFold { count = 3, rate = 0.8f }, new FullFold { count = 5, rate = 0.7f } };
            var order = Open(fold);

            // One line a scan (the cart's default).
            for (int i = 0; i < 2; i++) Scan(SaleShop.Cola());
            // Two units reach no tier, so nothing is booked.
            Assert.Equal(0f, Pay(order, "打折"));
            for (int i = 0; i < 2; i++) Scan(SaleShop.Cola());
            // Four units meet the 3-unit tier: three at 2.80 and one at 3.50, booking 3 × 0.70 =
            // 2.10.
            Assert.Equal(new[] { 2.8f, 2.8f, 2.8f, 3.5f }, UnitPrices(order));
            Assert.Equal(2.1f, Pay(order, "打折"));

            for (int i = 0; i < 4; i++) Scan(SaleShop.Cola());
            // Eight units: five take the 5-unit tier at 3.50 × 0.7 = 2.45, and the other three
            // meet the 3-unit tier at 2.80; 5 × 1.05 + 3 × 0.70 = 7.35 is compared to 2 decimals
            // because of float sums.
            Assert.Equal(5, order.pro_list.Count(line => line.GetSingleRealPrice() == 2.45f));
            Assert.Equal(3, order.pro_list.Count(line => line.GetSingleRealPrice() == 2.8f));
            Assert.Equal(7.35f, Pay(order, "打折"), 2);
        }
        [Fact]
        public void AProductWithoutABrandStillMeetsTheProductActivitiesListedAfterABrandActivity()
        {
            var cola = SaleShop.Cola();
            var brand = Activity("25", "打折促销", "brand");
            brand.discount_rate = 0.9f;
            brand.condition_list = new List<PromotionCondition> { new PromotionCondition { id = "B9", discount_rate = "0.9" } };
            var product = Activity("26", "打折促销");
            product.pro_result = new List<PromotionPro> { Pro(cola, p => p.discount = "0.8") };
            // The brand activity comes first in the list, yet the cola still gets 3.50 × 0.8 =
            // 2.80 from the product activity after it.
            Open(brand, product);

            Assert.Equal(2.8f, Scan(cola).GetSingleRealPrice());
        }

        [Fact]
        public void OnlyActivitiesInsideTheirWindowSlotAndDaysAreCurrent()
        {
            // now and seconds are both read once at the start; every window below is built
            // relative to them.
            var now = DateTime.Now;
            long seconds = DateUtils.getTimeStampSeconds();
            PromotionActivity With(string id, Action<TimeLimit> set, string type = "打折促销")
            {
                var activity = Activity(id, type);
                set(activity.timelimit);
                return activity;
            }
            // Two hours ahead, wrapped at 24: at 22:xx it gives "00" and a slot of 00:00-00:59,
            // which excludes the current hour.
            var otherHour = ((now.Hour + 2) % 24).ToString("00");
            Open(With("41", t => { }),
                With("42", t => t.end_time = seconds - 60),
                With("43", t => t.start_time = seconds + 60),
                With("44", t => t.time_slot = new List<string> { "00:00-23:59" }),
                With("45", t => t.time_slot = new List<string> { otherHour + ":00-" + otherHour + ":59" }),
                With("46", t => { t.cycle_type = "week"; t.cycle_detail = "9," + (int)now.DayOfWeek; }),
                With("47", t => { t.cycle_type = "week"; t.cycle_detail = (((int)now.DayOfWeek + 3) % 7).ToString(); }),
                With("48", t => { t.cycle_type = "month"; t.cycle_detail = now.Day.ToString(); }),
                With("49", t => t.expect_date = "2000-01-01," + now.ToString("yyyy-MM-dd")),
                With("50", t => { }, "满额返券"),
                With("51", t => { }, null));

            // Current: 41 with the default window, 44 with a whole-day slot, 46 with a week list
            // holding today's weekday, 48 with today's month day, and 51 with no type. Not
            // current: 42 (ended), 43 (not started), 45 (another hour), 47 (another weekday), 49
            // (date list holding today) and 50.
            Assert.Equal(new[] { "41", "44", "46", "48", "51" }, PromotionManager.Get().getCurPromotions().Select(a => a.id));
            // The true flag returns only the 满额返券 activity, which the default list leaves out.
            Assert.Equal(new[] { "50" }, PromotionManager.Get().getCurPromotions(true).Select(a => a.id));
        }

        [Fact]
        public void MemberOnlyActivitiesFollowTheLoggedInMemberAndItsGrade()
        {
            // Each call builds a fresh cart and scans once; the activity counts as applied when
            // the line takes its id.
            bool Applies(string onlyVip, string grades, string memberGrade)
            {
                var cola = SaleShop.Cola();
                var discount = Activity("51", "打折促销");
                discount.only_vip = onlyVip;
                discount.vip_grade_id = grades;
                discount.pro_result = new List<PromotionPro> { Pro(cola, p => p.discount = "0.8") };
                var order = Open(discount);
                if (memberGrade != null) order.member = new Member { card_no = "V1", grade_id = memberGrade };
                return Scan(cola).PromotionId == "51";
            }

            // null only_vip applies to everyone and "Y" needs a member. "F" applies only without a
            // member. "C" needs a member whose grade_id is in the comma list, and an empty list
            // matches no grade.
            Assert.True(Applies(null, null, null));
            Assert.False(Applies("Y", null, null));
            Assert.True(Applies("Y", null, "1"));
            Assert.True(Applies("F", null, null));
            Assert.False(Applies("F", null, "1"));
            Assert.True(Applies("C", "3,12", "12"));
            Assert.False(Applies("C", "3,12", "2"));
            Assert.False(Applies("C", "3,12", null));
            Assert.False(Applies("C", "", "12"));
        }

        [Fact]
        public void CategoryActivityTakesTheCategorysRateAndLeavesExceptedProductsAlone()
        {
            var category = Activity("52", "打折促销", "category");
            category.discount_rate = 0.5f;
            // Cola gets the category entry's 0.9, not the activity's 0.5: 3.50 × 0.9 = 3.15; chips
            // and apple keep 6.00 and 15.00.
            category.condition_list = new List<PromotionCondition> { new PromotionCondition { id = "1", discount_rate = "0.9" } };
            category.exceptType = "product";
            category.exceptList = new List<string> { "102" };
            Open(category);

            Assert.Equal(3.15f, Scan(SaleShop.Cola()).GetSingleRealPrice());
            Assert.Equal(6f, Scan(SaleShop.Chips()).GetSingleRealPrice());
            Assert.Equal(15f, Scan(SaleShop.Apple()).GetSingleRealPrice());
        }

        [Fact]
        public void PerOrderLimitSplitsOffTheUnitsBeyondIt()
        {
            var cola = SaleShop.Cola();
            var discount = Activity("53", "打折促销");
            discount.pro_result = new List<PromotionPro> { Pro(cola, p => { p.discount = "0.8"; p.per_order_limit = 2; }) };
            var order = Open(discount);

            // With a limit of 2, two units sell at 2.80 and the third splits off at 3.50, booking
            // 2 × 0.70 = 1.40.
            var line = Scan(cola, 3);

            Assert.Equal(2f, line.Num);
            Assert.Equal(2.8f, line.GetSingleRealPrice());
            Assert.Equal(3.5f, order.pro_list.Single(pro => pro != line).GetSingleRealPrice());
            Assert.Equal(1.4f, Pay(order, "打折"));
        }

        [Fact]
        public void APromotedProductKeepsItsFirstDiscountUnlessASpecialPriceIsCheaper()
        {
            PromotionActivity Discount(string id, string rate)
            {
                var discount = Activity(id, "打折促销");
                discount.pro_result = new List<PromotionPro> { Pro(SaleShop.Cola(), p => p.discount = rate) };
                return discount;
            }
            PromotionActivity Special(string id, string price)
            {
                var special = Activity(id, "特价活动");
                special.template_id = "21";
                special.pro_result = new List<PromotionPro> { Pro(SaleShop.Cola(), p => p.price = price) };
                return special;
            }

            // Both discounts list cola; the first-listed 0.9 keeps the line even though 0.8 is
            // cheaper.
            Open(Discount("54", "0.9"), Discount("55", "0.8"));
            Assert.Equal("54", Scan(SaleShop.Cola()).PromotionId);
            // A special price of 3.00 is dearer than the discount's 2.80, so the discount stays;
            // 2.50 is cheaper and takes over with id 56.
            Open(Discount("54", "0.8"), Special("56", "3.00"));
            Assert.Equal(2.8f, Scan(SaleShop.Cola()).GetSingleRealPrice());
            Open(Discount("54", "0.8"), Special("56", "2.50"));
            var line = Scan(SaleShop.Cola());
            Assert.Equal(2.5f, line.GetSingleRealPrice());
            Assert.Equal("56", line.PromotionId);
        }

        [Fact]
        public void CancellingAPriceReductionDropsOnlyItsOwnReductionLine()
        {
            var reduce = Activity("61", "满减活动", "all");
            reduce.full_fold = new List<FullFold> { new FullFold { count = 10, rate = 2 } };
            var order = Open(reduce);
            // The tagged line and both reduction pay lines are put on the order directly, with no
            // setup run.
            var line = new OrderPro(SaleShop.Cola()) { PromotionId = "61" };
            order.pro_list.Add(line);
            OrderManager.Get().AddPay(PayMethod.newMeetPriceReducePayMethod(2f, "61"));
            OrderManager.Get().AddPay(PayMethod.newMeetPriceReducePayMethod(5f, "62"));

            // Only promotion 61's pay line goes; 62's remains, and the line tagged 61 loses its
            // id.
            reduce.CancelPromotion();

            Assert.Equal("62", Assert.Single(order.pay_list).promotion_id);
            Assert.Equal("", line.PromotionId);
        }

        [Fact]
        public void ActivitiesFetchedAtLoginApplyAndAreStoredForAnOfflineLogin()
        {
            var meet = Activity("62", "满件活动");
            meet.pro_result = new List<PromotionPro> { Pro(SaleShop.Cola(), p => { p.per_order_limit = 2; p.price = "3.00"; }) };
            var order = Open();
            // Only the current-activity call answers with the activity; every other path gets an
            // error.
            using (new LocalServer((path, form) => path.EndsWith("/Marketing/getCurrentActivity")
                       ? "{\"errcode\":\"0\",\"result\":{\"template_list\":[],\"activity\":" + new List<PromotionActivity> { meet }.ToJson() + "}}"
                       : "{\"errcode\":\"1\",\"errmsg\":\"no plans\"}"))
                new RefreshPromotionTask().Exec();
            // Two colas at the group price book 2 × 0.50 = 1.00, which shows the fetched activity
            // was installed.
            Scan(SaleShop.Cola(), 2);
            Assert.Equal(1f, Pay(order, "满件活动"));

            // An offline login (of the staff the login stored) reads the stored list back.
            PromotionManager.Get().Replace(new List<PromotionActivity>());
            // A stored staff record with the password's MD5 lets the offline login pass; its shop
            // info is empty.
            DaoManager.Get().LocalStaffInfoDao().Insert(new LocalStaffInfo { shopid = SaleShop.ShopId, staffid = "1001",
                pswMd5 = EncryptUtils.MD5("123456"), shopInfo = new GetShopInfoResult { shop = new Shop(), shop_conf = new ShopConf() } });
            // The offline login installs the stored activities again, and the fresh cart below
            // books the same 1.00.
            Assert.True(new OfflineLoginTask(SaleShop.ShopId, "1001", "123456").Exec().IsSucceed);
            OrderManager.SetEmpty();
            order = OrderManager.Get().GetOrder();
            Scan(SaleShop.Cola(), 2);
            Assert.Equal(1f, Pay(order, "满件活动"));
        }

        [Fact]
        public void AFailedPromotionFetchKeepsTheOldVersionSoTheNextQueryFetchesAgain()
        {
            var meet = Activity("65", "满件活动");
            meet.pro_result = new List<PromotionPro> { Pro(SaleShop.Cola(), p => { p.per_order_limit = 2; p.price = "3.00"; }) };
            var order = Open();
            // A stored version of 4 against the server's 5 makes the query fetch the activities.
            LocalData.Put("PROMOTION_VER_ID", "4");
            var online = false;
            // The version call always answers 5; while online is false, every other call fails
            // with busy.
            using (new LocalServer((path, form) => path.EndsWith("/productUpdateVersion")
                       ? "{\"errcode\":\"0\",\"latest_version_id\":\"0\",\"promotion_version_id\":\"5\"}"
                       : !online ? "{\"errcode\":\"1\",\"errmsg\":\"busy\"}"
                       : path.EndsWith("/Marketing/getCurrentActivity")
                           ? "{\"errcode\":\"0\",\"result\":{\"template_list\":[],\"activity\":" + new List<PromotionActivity> { meet }.ToJson() + "}}"
                           : "{\"errcode\":\"0\",\"list\":[],\"total\":0}"))
            {
                new QueryAndReportVerIdTask().Exec();
                // The fetch failed, so the version stays at 4.
                Assert.Equal("4", LocalData.Get("PROMOTION_VER_ID"));

                online = true;
                new QueryAndReportVerIdTask().Exec();
                // The successful fetch moves the version to 5 and installs the activity that the
                // scan below applies.
                Assert.Equal("5", LocalData.Get("PROMOTION_VER_ID"));
            }
            Scan(SaleShop.Cola(), 2);
            Assert.Equal(1f, Pay(order, "满件活动"));
        }

        [Fact]
        public void AMembersRateStacksOnASpecialPriceOnlyWhenTheShopSaysSo()
        {
            float Rate(string onVipLevel)
            {
                var cola = SaleShop.Cola();
                var special = Activity("63", "特价活动");
                special.template_id = "21";
                special.pro_result = new List<PromotionPro> { Pro(cola, p => p.price = "2.80") };
                var order = Open(special);
                var shop = ShopConfigUtils.Get();
                // The shop config turns on the member discount; the config list setting decides
                // whether it stacks on a special price.
                shop.saveShopConfig(new ShopConf { vip_discount = new List<string> { "discount" } });
                shop.SaveShopConfigList(new ShopConfigList { special_price_on_vip_level = onVipLevel });
                order.member = new Member { card_no = "V1", discount_rate = 0.9f };
                return Scan(cola).DiscountRate;
            }

            // "是" stacks the rates: 0.8 (2.80 / 3.50) × 0.9 = 0.72; "否" keeps 0.8.
            Assert.Equal(0.72f, Rate("是"));
            Assert.Equal(0.8f, Rate("否"));
        }

        [Fact]
        public void TheSpecialPriceListMatchesWholeProductIdsFromItsFirstEntryOn()
        {
            var special = Activity("64", "特价活动");
            special.template_id = "21";
            special.pro_result = new List<PromotionPro>
                { Pro(SaleShop.Apple(), p => p.price = "12.00"), new PromotionPro { proid = "2101", price = "2.00" } };
            Open(special);
            var manager = PromotionManager.Get();

            // With Apple's entry and a bare "2101" entry listed, "2010" counts as taking part and
            // "1010" does not.
            Assert.True(manager.IsParticipationSpecialPrice("2010"));
            Assert.False(manager.IsParticipationSpecialPrice("1010"));
            // A plan's product id "201|" stands for product 201 without a SKU.
            Assert.True(manager.IsParticipationmSpecialPriceAndPromotionSpecialPrice("201|", "促销特价"));
            // "101|" does not match the activity.
            Assert.False(manager.IsParticipationmSpecialPriceAndPromotionSpecialPrice("101|", "促销特价"));
        }
    }
}
