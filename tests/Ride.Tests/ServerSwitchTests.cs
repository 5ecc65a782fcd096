using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Ride.@global;
using Ride.module.database.dbhelper;
using Ride.module.runnable.task;
using Ride.net.RestCsharp;
using Ride.net.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// HttpRequester's move to another server: a request to the main host that gets no answer while
    /// this machine's network is up asks the host's health check; when that gets none either, the
    /// host is marked down in the shop's domain table and the next domain becomes the main host,
    /// leaving out the down domains already tried.
    /// </summary>
    public class ServerSwitchTests
    {
        private static HttpRequestInfo Domain(string domain, string active, int weight) =>
            new HttpRequestInfo { protocol = "http", domain = domain, is_active = active, weight = weight };

        [Fact]
        public void ALoginThatFindsTheMainHostDownMovesToADownDomainNotTriedBefore()
        {
            var wwj = DomainUtils.HOST_WWJ;
            var netCheck = DomainUtils.HOST_NET_CHECK;
            var tried = Global.mIsUsedNotActiveHttpRequest;
            SaleShop.LogIn();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var main = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            try
            {
                DomainUtils.HOST_NET_CHECK = "127.0.0.1";
                DomainUtils.HOST_WWJ = "http://" + main;
                var dao = DaoManager.Get().DomainNameDao();
                dao.Insert(Domain(main, "1", 60), Domain("127.0.0.1:7", "0", 90), Domain("127.0.0.1:8", "0", 80), Domain("127.0.0.1:9", "0", 70));
                Global.mIsUsedNotActiveHttpRequest = new List<HttpRequestInfo> { Domain("127.0.0.1:7", "0", 90), Domain("127.0.0.1:8", "0", 80) };

                Assert.Equal(LoginTask.RESULT_OFFLINE, new LoginTask(SaleShop.ShopId, "1001", "123456").Exec().Data);

                Assert.Equal("http://127.0.0.1:9", DomainUtils.HOST_WWJ);
                Assert.Empty(dao.QueryDomainNameForActive());
            }
            finally
            {
                DomainUtils.HOST_WWJ = wwj;
                DomainUtils.HOST_NET_CHECK = netCheck;
                Global.mIsUsedNotActiveHttpRequest = tried;
            }
        }
    }
}
