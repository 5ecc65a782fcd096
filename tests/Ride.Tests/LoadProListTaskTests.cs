using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable.task;
using Ride.net.util;
using Xunit;

namespace Ride.Tests
{
    public class LoadProListTaskTests
    {
        [Fact]
        public void ProductListLoadsIntoThePoolWhereAScanFindsItByBarcode()
        {
            var tp5 = DomainUtils.HOST_TP5;
            ProPool.SetEmpty();
            try
            {
                using (var server = new LocalServer((path, form) =>
                {
                    switch (path)
                    {
                        case "/api/Product/getCurrVersion":
                            return "{\"errcode\":\"0\",\"result\":{\"latest_version_id\":\"7\",\"update_time\":\"1700000000\"}}";
                        case "/api/Product/getProductList":
                            return "{\"errcode\":\"0\",\"result\":{\"current_page\":1,\"last_page\":1,\"data\":[" +
                                   "{\"proid\":\"11\",\"no\":\"A11\",\"bar_code\":\"6901234567892\",\"name\":\"矿泉水\",\"type\":\"普通\",\"cate_id\":\"5\",\"price\":\"2.00\"}]}}";
                        case "/api/ProductV2/multiBarCodeProductRelationList":
                            return "{\"errcode\":\"0\",\"result\":{\"current_page\":1,\"last_page\":1,\"data\":[]}}";
                    }
                    return "{\"errcode\":\"1\",\"errmsg\":\"unexpected\"}";
                }))
                {
                    DomainUtils.HOST_TP5 = server.Url;
                    // As the login window sets it up after a successful login. The task fills the
                    // pool, then stores the version through LocalData, whose database path is read
                    // from the kernel32 ini file (util/Config.cs): under Mono it stops there, so its
                    // result is not looked at, only the pool it filled.
                    new LoadProListTask().setIsActive(false).setForceOnlineLoad(false).setProcessCallback(true).Exec();

                    // Checked first: a code the pool lacks would be looked up on the server in the
                    // background, possibly after the test has put the real address back.
                    Assert.True(ProPool.Get().Contains("6901234567892"));
                    Product found = null;
                    ProPool.Get().FindProByCode("6901234567892", res => found = res.Data.ProList[0]);
                    Assert.Equal("矿泉水", found.name);
                    Assert.Equal("11", ProPool.Get().GetProByProId("11").proid);
                    Assert.False(ProPool.Get().Contains("6900000000000"));
                }
            }
            finally
            {
                DomainUtils.HOST_TP5 = tp5;
                ProPool.SetEmpty();
            }
        }
    }
}
