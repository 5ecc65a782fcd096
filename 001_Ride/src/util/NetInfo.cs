    /*
     * Returns an IPv4 address of this machine as text. If none is found or the DNS lookup throws,
     * it returns the fixed placeholder text instead.
     */
    using System;
    using System.Net;
    using System.Net.Sockets;

    namespace Ride.util
    {
        public static class NetInfo
        {
            public static string GetLocalIPAddress()
            {
                var localIP = "未获取到";

                try
                {
                    var host = Dns.GetHostEntry(Dns.GetHostName());
                    // Each IPv4 entry overwrites localIP, so on a machine with several adapters
                    // the last IPv4 address in AddressList is returned.
                    foreach (var ip in host.AddressList)
                    {
                        // InterNetwork is the AddressFamily name for IPv4. IPv6 entries report
                        // InterNetworkV6 and are skipped.
                        if (ip.AddressFamily.ToString() == "InterNetwork")
                        {
                            localIP = ip.ToString();
                        }
                    }
                }
                catch (Exception)
                {

                }

                return localIP;
            }
        }
    }
