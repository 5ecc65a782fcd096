using System;
using System.Collections.Generic;
using System.Linq;
using Ride.module.database.dbhelper;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.promotion.promotionactivity;
using Ride.module.promotion.promotionplan;
using Ride.module.setting;
using Ride.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Promotion activities on the cart, as the cashier window adds a scanned product: the plan price
    /// (PromotionUtils.onSale), then OrderManager.addPro, which runs PromotionManager.setup over the
    /// current activities (their handlers) and recounts the order's discount lines. The activities
    /// come in through PromotionManager.Replace, the step of Set (RefreshPromotionTask) and of the
    /// offline login that builds the lookups; Set's PromotionListResult carries a WPF-typed field
    /// (System.Windows.Documents.List template_list) that cannot load here.
    /// </summary>
    public class PromotionTests
    {
        private class Carts : ShoppingCartProDao { protected override string DbPath() => ShopDb.Source; }

        /// <summary>
        /// The shop of SaleShop with an empty cart for its cashier and these activities. Order.clear
        /// ends by writing through LocalData (kernel32 ini path), after everything is cleared.
        /// </summary>
        private static Order Open(params PromotionActivity[] activities)
        {
            SaleShop.Open();
            ShopDb.Use("_mDaoShoppingCartPro", new Carts()).DeleteByStaffNo("1001");
            SaleShop.Saved(OrderManager.SetEmpty);
            var order = OrderManager.Get().GetOrder();
            order.setNo("B1TEST0001");
            PromotionManager.Get().Replace(activities.ToList());
            return order;
        }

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

        private static PromotionPro Pro(Product product) => new PromotionPro
            { proid = product.proid, bar_code = product.bar_code, name = product.name };

        /// <summary>A scan of the product in the cashier window's way, num units on one line.</summary>
        private static OrderPro Scan(Product product, float num = 1)
        {
            product.num = num.ToString();
            var line = new OrderPro(product);
            if (!line.intercept_promotion) PromotionUtils.get().onSale(line);
            OrderManager.Get().addPro(line, !GlobalSetting.Get().ShoppingCartSetting.Overlay);
            return line;
        }

        private static float Pay(Order order, string name) => order.GetPayByName(name)?.price ?? 0;

        private static PromotionPro Pro(Product product, Action<PromotionPro> set)
        {
            var pro = Pro(product);
            set(pro);
            return pro;
        }

        /// <summary>Sets the shop's cart to add a repeated scan onto its line (累积结算).</summary>
        private static void Overlay() => SaleShop.Saved(() => GlobalSetting.Get().ShoppingCartSetting.Overlay = true);

        [Fact]
        public void DiscountActivityTakesItsRateOffTheProductAndBooksItAsTheDiscountLine()
        {
            var cola = SaleShop.Cola();
            var discount = Activity("11", "打折促销");
            var entry = Pro(cola);
            entry.discount = "0.8";
            discount.pro_result = new List<PromotionPro> { entry };
            var order = Open(discount);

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
            special.template_id = "21";
            special.pro_result = new List<PromotionPro> { Pro(cola, p => p.price = "2.80") };
            var order = Open(special);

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

            Scan(SaleShop.Cola());
            Scan(SaleShop.Cola());
            Scan(SaleShop.Cola());

            var rates = order.pro_list.Select(line => line.GetSingleRealPrice()).OrderBy(price => price).ToList();
            Assert.Equal(new[] { 1.75f, 3.5f, 3.5f }, rates);
            Assert.Equal(1.75f, Pay(order, "打折"));
        }

        [Fact]
        public void SecondUnitSpecialPriceBooksTheGapOfEverySecondUnit()
        {
            var cola = SaleShop.Cola();
            var second = Activity("13", "第二件特价");
            second.pro_condition = new List<PromotionPro> { Pro(cola, p => p.price = "1.00") };
            var order = Open(second);

            Scan(SaleShop.Cola());
            Scan(SaleShop.Cola());

            Assert.Equal(new[] { 1f, 3.5f }, order.pro_list.Select(line => line.GetSingleRealPrice()).OrderBy(price => price));
            Assert.Equal(2.5f, Pay(order, "第二件特价"));
        }

        [Fact]
        public void MeetCountDiscountGivesItsRateOnceTheCountIsReached()
        {
            var fold = Activity("14", "满折促销", "all");
            fold.full_fold = new List<FullFold> { new FullFold { count = 3, rate = 0.8f } };
            var order = Open(fold);

            Scan(SaleShop.Cola());
            Scan(SaleShop.Cola());
            Assert.Equal(0f, Pay(order, "打折"));
            Scan(SaleShop.Cola());

            Assert.All(order.pro_list, line => Assert.Equal(2.8f, line.GetSingleRealPrice()));
            Assert.Equal(2.1f, Pay(order, "打折"));
        }

        [Fact]
        public void MeetCountReduceSellsWholeGroupsAtTheGroupPrice()
        {
            var cola = SaleShop.Cola();
            var meet = Activity("15", "满件活动");
            meet.pro_result = new List<PromotionPro> { Pro(cola, p => { p.per_order_limit = 2; p.price = "3.00"; }) };
            var order = Open(meet);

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
        public void ExtraSpecialPriceSellsOnlyTheUnitsBeyondTheNeededCount()
        {
            var cola = SaleShop.Cola();
            var extra = Activity("17", "超量特价");
            extra.pro_result = new List<PromotionPro> { Pro(cola, p => { p.need_num = 2; p.special_price = 2f; }) };
            var order = Open(extra);

            var line = Scan(cola, 3);

            Assert.Equal(2f, line.Num);
            Assert.Equal(3.5f, line.GetSingleRealPrice());
            var beyond = order.pro_list.Single(pro => pro != line);
            Assert.Equal(1f, beyond.Num);
            Assert.Equal(2f, beyond.GetSingleRealPrice());
            Assert.Equal(1.5f, Pay(order, "超量特价"));
        }

        [Fact]
        public void ComboSharesItsPriceOverTheBundleByListPrice()
        {
            var cola = SaleShop.Cola();
            var chips = SaleShop.Chips();
            var combo = Activity("18", "组合活动");
            combo.combinate_list = new List<PromotionCombo>
            {
                new PromotionCombo
                {
                    combination_id = "c1", combination_name = "套餐", combination_count = "2", combination_price = "8.00",
                    product_list = new List<PromotionPro> { Pro(cola), Pro(chips) }
                }
            };
            var order = Open(combo);

            var colaLine = Scan(cola);
            Assert.Equal(0f, Pay(order, "组合活动"));
            var chipsLine = Scan(chips);

            // 8.00 over 3.50 + 6.00: the first takes its share, the last the rest.
            Assert.Equal(2.95f, colaLine.GetSingleRealPrice());
            Assert.Equal(5.05f, chipsLine.GetSingleRealPrice());
            Assert.Equal(1.5f, Pay(order, "组合活动"));
        }

        [Fact]
        public void SpecialComboPricesItsProductsOnlyWhenEveryTeamIsInTheCart()
        {
            var cola = SaleShop.Cola();
            var chips = SaleShop.Chips();
            var special = Activity("19", "组合特价活动");
            special.product_list = new List<PromotionPro>
            {
                Pro(cola, p => { p.team = "A"; p.need_num = 1; p.special_price = 3f; }),
                Pro(chips, p => { p.team = "B"; p.need_num = 1; p.special_price = 5f; })
            };
            var order = Open(special);

            var colaLine = Scan(cola);
            Assert.Equal(3.5f, colaLine.GetSingleRealPrice());
            var chipsLine = Scan(chips);

            Assert.Equal(3f, colaLine.GetSingleRealPrice());
            Assert.Equal(5f, chipsLine.GetSingleRealPrice());
            Assert.Equal(1.5f, Pay(order, "组合特价活动"));
        }

        [Fact]
        public void BuyTwoGetOneMakesTheThirdUnitAGift()
        {
            var cola = SaleShop.Cola();
            var gift = Activity("20", "搭赠促销");
            gift.pro_condition = new List<PromotionPro> { Pro(cola, p => { p.num = 2; p.group_id = "g"; }) };
            gift.pro_result = new List<PromotionPro> { Pro(cola, p => { p.num = 1; p.group_id = "g"; }) };
            var order = Open(gift);

            Scan(SaleShop.Cola(), 3);

            Assert.Equal(1f, order.pro_list.Where(line => line.IsGift).Sum(line => line.Num));
            Assert.Equal(3f, order.pro_list.Sum(line => line.Num));
            Assert.Equal(3.5f, Pay(order, "赠送"));
        }

        [Fact]
        public void BonusTradeTakesPartOfThePriceInTheMembersPoints()
        {
            var cola = SaleShop.Cola();
            var trade = Activity("22", "积分换购");
            trade.only_vip = "Y";
            trade.pro_result = new List<PromotionPro> { Pro(cola, p => { p.price = "1.50"; p.bonus = "100"; }) };
            var order = Open(trade);
            order.member = new Ride.module.member.model.Member { card_no = "V1", bonus = 500 };

            var line = Scan(cola);

            Assert.Equal(1.5f, line.GetSingleRealPrice());
            var pay = order.getBonusTradePay();
            Assert.Equal(2f, pay.price);
            Assert.Equal(100f, pay.deduct_bonus);
            Assert.False(pay.paid);
        }

        [Fact]
        public void MeetCountTiersTakeTheLargestFirstAndLeaveUnitsBeyondTheTiersAtFullPrice()
        {
            var fold = Activity("23", "满折促销", "all");
            fold.full_fold = new List<FullFold> { new FullFold { count = 3, rate = 0.8f }, new FullFold { count = 5, rate = 0.7f } };
            var order = Open(fold);

            // One line a scan (the cart's default): 4 units reach the tier of 3 once.
            for (int i = 0; i < 4; i++) Scan(SaleShop.Cola());
            Assert.Equal(new[] { 2.8f, 2.8f, 2.8f, 3.5f }, order.pro_list.Select(line => line.GetSingleRealPrice()).OrderBy(p => p));
            Assert.Equal(2.1f, Pay(order, "打折"));

            for (int i = 0; i < 4; i++) Scan(SaleShop.Cola());
            Assert.Equal(5, order.pro_list.Count(line => line.GetSingleRealPrice() == 2.45f));
            Assert.Equal(3, order.pro_list.Count(line => line.GetSingleRealPrice() == 2.8f));
            Assert.Equal(7.35f, Pay(order, "打折"), 2);
        }

        [Fact]
        public void SecondUnitSpecialPriceKeepsTheCheapUnitOnItsOwnLineWhenScansAddUp()
        {
            var cola = SaleShop.Cola();
            var second = Activity("24", "第二件特价");
            second.pro_condition = new List<PromotionPro> { Pro(cola, p => p.price = "1.00") };
            var order = Open(second);
            Overlay();

            Scan(cola, 2);

            Assert.Equal(new[] { 1f, 3.5f }, order.pro_list.Select(line => line.GetSingleRealPrice()).OrderBy(price => price));
            Assert.Equal(2.5f, Pay(order, "第二件特价"));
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
            Open(brand, product);

            Assert.Equal(2.8f, Scan(cola).GetSingleRealPrice());
        }
    }
}
