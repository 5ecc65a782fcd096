using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ride.module.database.dbhelper;
using Ride.module.runnable.task;
using Ride.module.shop;
using Ride.net.util;
using Ride.net.websocket;
using Ride.util;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// The login job below the login window. The window hands LoginTask to TaskManager, which runs
    /// Exec on a worker thread and passes its TaskResult to the done action on the UI thread; there
    /// is no UI thread under Mono, so the test takes the TaskResult from Exec itself.
    /// </summary>
    public class LoginTaskTests
    {
        [Fact]
        public void LoginPostsShopStaffAndMd5PasswordMapsRefusalUnknownTillAndNoServerAndStoresTheShopForAnOfflineLogin()
        {
            var wwj = DomainUtils.HOST_WWJ;
            var netCheck = DomainUtils.HOST_NET_CHECK;
            var mk = DomainUtils.HOST_MK;
            var socket = WebSocketManager.mCurrentStatus;
            var answer = "";
            SaleShop.Fresh("1001");
            LocalData.Init(Config.get("SHOP_ID")); // as the login window opens: no shop yet
            try
            {
                DomainUtils.HOST_NET_CHECK = "127.0.0.1";
                // The push socket counts as open, so the login opens none to its host.
                WebSocketManager.mCurrentStatus = WebSocketManager.STATUS_CONNECTED;
                using (var server = new LocalServer((path, form) => path == "/FastApi/loginCompany" ? answer
                           : path == "/FastApi/setShop" ? "{\"errcode\":\"0\",\"shop\":{\"id\":\"1001\",\"name\":\"测试小店\"},\"shop_conf\":{}}"
                           : ""))
                {
                    DomainUtils.HOST_MK = server.Url; // the after-sales query at login

                    answer = "{\"errcode\":\"1\",\"errmsg\":\"密码错误\"}";
                    var refused = new LoginTask("1001", "8", "123456").Exec();
                    Assert.False(refused.IsSucceed);
                    Assert.Equal("密码错误", refused.ErrMsg);
                    var login = Assert.Single(server.Requests);
                    Assert.Equal("/FastApi/loginCompany", login.Key);
                    Assert.Equal("1001", login.Value["shop_id"]);
                    Assert.Equal("8", login.Value["name"]);
                    Assert.Equal("e10adc3949ba59abbe56e057f20f883e", login.Value["password"]);
                    Assert.Equal("美客生鲜", login.Value["industry"]);
                    Assert.False(string.IsNullOrEmpty(login.Value["sign"]));

                    // "966": the server does not know this till; the window asks to enable it.
                    answer = "{\"errcode\":\"966\",\"errmsg\":\"\"}";
                    var unknownTill = new LoginTask("1001", "8", "123456").Exec();
                    Assert.True(unknownTill.IsSucceed);
                    Assert.Equal(-999, unknownTill.Data);

                    var noPassword = new LoginTask("1001", "8", "").Exec();
                    Assert.Equal("密码不能为空", noPassword.ErrMsg);
                    Assert.Equal(2, server.Requests.Count);

                    answer = "{\"errcode\":\"0\",\"sessionid\":\"S1\",\"jwt_token\":\"T1\",\"staff\":{\"id\":\"9\",\"no\":\"8\",\"name\":\"收银员甲\"},\"shoplist\":[{\"id\":\"1001\"}]}";
                    var ok = new LoginTask("1001", "8", "123456").Exec();
                    Assert.True(ok.IsSucceed, ok.ErrMsg);
                    Assert.Equal(LoginTask.RESULT_OK, ok.Data);
                    Assert.Equal("1001", server.Requests.Single(r => r.Key == "/FastApi/setShop").Value["shop_id"]);
                    // The members load on a background task; its request comes before the server goes.
                    Assert.True(SaleShop.Eventually(() => server.Requests.Any(r => r.Key == "/api/Vip/getVipList")));
                }

                // What the login stored, read back from the shop's store.
                LocalData.Init("1001");
                ShopConfigUtils.SetEmpty();
                Assert.Equal("S1", LocalData.Get("SESSIONS_ID"));
                Assert.Equal("8", LocalData.Get("STAFF_NO"));
                Assert.Equal("测试小店", ShopConfigUtils.Get().GetShop().name);
                Assert.Equal("收银员甲", ShopConfigUtils.Get().GetCurStaff().name);
                // The offline login's staff record keeps the password's MD5 and not the password.
                Assert.Equal("", DaoManager.Get().LocalStaffInfoDao().QueryAll("1001").Single().psw);

                // Nothing listens: the window offers offline login, which finds the shop stored at login.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                DomainUtils.HOST_WWJ = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var offline = new LoginTask("1001", "8", "123456").Exec();
                Assert.True(offline.IsSucceed);
                Assert.Equal(LoginTask.RESULT_OFFLINE, offline.Data);
                ShopConfigUtils.SetEmpty();
                var offlineLogin = new OfflineLoginTask("1001", "8", "123456").Exec();
                Assert.True(offlineLogin.IsSucceed, offlineLogin.ErrMsg);
                Assert.Equal("测试小店", ShopConfigUtils.Get().GetShop().name);
                Assert.Equal("密码错误", new OfflineLoginTask("1001", "8", "654321").Exec().ErrMsg);
            }
            finally
            {
                DomainUtils.HOST_WWJ = wwj;
                DomainUtils.HOST_NET_CHECK = netCheck;
                DomainUtils.HOST_MK = mk;
                WebSocketManager.mCurrentStatus = socket;
                GetDomainNameUtil.CloseTimer(); // the log-report timer the login started, as the logout stops it
            }
        }
    }
}
