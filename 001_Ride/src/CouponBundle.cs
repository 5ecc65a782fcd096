/*
 * Carries a list of coupons that starts out empty, never null.
 */
using Ride.module.coupon;
using System.Collections.Generic;

public class CouponBundle
{
    public List<Coupon> couponList { get; set; }
    public CouponBundle() {
        couponList = new List<Coupon>();
    }
}
