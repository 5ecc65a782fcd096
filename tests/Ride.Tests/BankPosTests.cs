using Ride.hardware.bankpos.hmg;
using Ride.module.runnable.task.pay;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shop.model;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// The bank card terminal (HmgPos over extend\bankpos\bankpos.dll), which the one shop allowed
    /// bank pay charges through MicroPayTask and refunds through the refund dialogs. The library is
    /// Windows-only, so what runs here is how each call reports a terminal it cannot reach.
    /// </summary>
    public class BankPosTests
    {
        [Fact]
        public void WithoutTheTerminalNothingIsChargedRefundedOrFoundAsPaid()
        {
            SaleShop.LogIn();
            ShopConfigUtils.Get().saveShop(new Shop { id = "156143", name = "测试小店" });
            try
            {
                GlobalSetting.Get().CashierSetting.IsAllowBankPay = true;
                using var server = new LocalServer((path, form) => "");

                var pay = new MicroPayTask(12.5f, "134567890123456789", "B1001", false).Exec();

                Assert.False(pay.IsSucceed);
                Assert.Equal("好买购支付异常", pay.ErrMsg);
                Assert.Empty(server.Requests);
                Assert.False(HmgPos.HMGRefund("12.50", "000000123456"));
                Assert.Null(HmgPos.QueryPay());
            }
            finally
            {
                GlobalSetting.SetEmpty();
                ShopConfigUtils.SetEmpty();
            }
        }
    }
}
