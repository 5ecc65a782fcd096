using System;
using System.Collections.Generic;
using Ride.module.coupon;
using Ride.module.order.model;
using Ride.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// CouponUtils' checks on a coupon for the order, as the coupon dialogs and the automatic
    /// redemption at face/code pay (MicroPayWrapperTask) call them. The cap on the coupon and the
    /// threshold sum the order's products through OrderPro's price rounding, which reads the
    /// cashier window's settings (WPF), so the orders here carry no products.
    /// </summary>
    public class CouponTests
    {
        private static Voucher Coupon(string no, string price) =>
            new Voucher { no = no, name = "券" + no, price = price, limit = "0", status = "未使用", type = "代金券" };

        [Fact]
        public void AutomaticRedemptionPicksTheCouponOfHighestValue()
        {
            var coupons = new List<Voucher> { Coupon("SV1", "5"), Coupon("SV2", "10"), Coupon("SV3", "50"), Coupon("SV4", "20") };

            Assert.Equal("SV3", CouponUtils.GetBestOne(coupons, new Order()).no);
        }

        [Fact]
        public void CouponIsRefusedWithTheReasonTheDialogsShow()
        {
            var order = new Order();
            string Refusal(Voucher voucher) => Assert.ThrowsAny<Exception>(() => CouponUtils.isEnable(voucher, order)).Message;

            var used = Coupon("SV1", "10");
            used.status = "已使用";
            Assert.Equal("该券已使用", Refusal(used));

            var otherDay = Coupon("SV2", "10");
            var today = (int)DateTime.Now.DayOfWeek;
            otherDay.week_days = ((today + 2) % 7 + 1).ToString();
            Assert.Equal("该券在当前时间不可用", Refusal(otherDay));

            var alone = Coupon("SV3", "10");
            alone.allow_other_discount = "否";
            order.fraction(0.3f);
            Assert.True(CouponUtils.isEnable(alone, order));
            order.pay_list.Add(PayMethod.newDiscountPaymethod(2f));
            Assert.Equal("该券不与其他优惠共享", Refusal(alone));

            var one = Coupon("SV4", "10");
            one.stack_num = 1;
            order.pay_list.Add(PayMethod.newVoucherPaymethod(Coupon("SV5", "5"), null, true));
            Assert.Equal("该类型券最多可用1张", Refusal(one));

            var threshold = Coupon("SV6", "10");
            threshold.limit = "30";
            Assert.Equal("不满足优惠券规定商品优惠门槛30元", Refusal(threshold));
            Assert.Equal("优惠券不可用：不满足优惠券规定商品优惠门槛30元",
                Assert.ThrowsAny<Exception>(() => CouponUtils.GetBestOne(new List<Voucher> { threshold }, order)).Message);
        }
    }
}
