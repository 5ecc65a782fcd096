/*
 * Pairs a member with a shopping card in one object.
 */
using Ride.module.member.model;
using Ride.module.shoppingcard;

namespace Ride.module.memberAndShoppingCard {
    public class MemberAndShoppingCard {
        public Member member { get; set; }
        public ShoppingCard shoppingCard { get; set; }
    }
}
