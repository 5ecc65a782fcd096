using System.Net;
using System.Net.Sockets;
using Ride.module.runnable.task;
using Ride.net.util;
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
        public void LoginPostsShopStaffAndMd5PasswordAndMapsRefusalUnknownTillAndNoServer()
        {
            var wwj = DomainUtils.HOST_WWJ;
            var netCheck = DomainUtils.HOST_NET_CHECK;
            var answer = "";
            try
            {
                DomainUtils.HOST_NET_CHECK = "127.0.0.1";
                using (var server = new LocalServer((path, form) => answer))
                {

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
                }

                // Nothing listens: the window offers offline login.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                DomainUtils.HOST_WWJ = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var offline = new LoginTask("1001", "8", "123456").Exec();
                Assert.True(offline.IsSucceed);
                Assert.Equal(LoginTask.RESULT_OFFLINE, offline.Data);
            }
            finally
            {
                DomainUtils.HOST_WWJ = wwj;
                DomainUtils.HOST_NET_CHECK = netCheck;
            }
        }
    }
}
