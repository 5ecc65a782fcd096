/*
 * Builds a ShopConfigList from 是 and 否 strings and checks what each switch getter returns.
 */
using Ride.module.shop.model;
using Xunit;

namespace Ride.Tests
{
    public class ShopConfigListTests
    {
        [Fact]
        public void SwitchSettingsFollowTheirYesOrNo()
        {
            var config = new ShopConfigList
            {
                vip_balance_payment_advanced = "是",
                pos_edit_shopping_cart_password_is_swiping_card = "是",
                blind_handover = "是",
                open_single_product_discount = "否",
            };

            Assert.True(config.AllowInputVipNoQueryVip());
            // This one is inverted: 是 for swiping a card to unlock cart edits means the password
            // is not typed by hand.
            Assert.False(config.getIsHandInputPsw());
            Assert.True(config.getBlindHandOver());
            Assert.False(config.AllowChangePrice());
            // An unset receipt setting takes its default 是.
            Assert.True(config.getIsPrintHandTrick());
        }
    }
}
