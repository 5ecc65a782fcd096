using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Ride.net.util;
using Xunit;

// The code under test keeps its state in singletons, so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ride.Tests
{
    /// <summary>
    /// Plays the shop's servers on 127.0.0.1: answers each POST with what the handler returns for its
    /// path and form fields, and keeps every request it got. While it runs, the code's three server
    /// base addresses (DomainUtils.HOST_TP5/WWJ/LORSALIA) point at it; Dispose puts them back.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<string, Dictionary<string, string>, string> handler;
        public readonly List<KeyValuePair<string, Dictionary<string, string>>> Requests =
            new List<KeyValuePair<string, Dictionary<string, string>>>();
        public string Url { get; }
        private readonly string tp5 = DomainUtils.HOST_TP5, wwj = DomainUtils.HOST_WWJ, lorsalia = DomainUtils.HOST_LORSALIA;

        public LocalServer(Func<string, Dictionary<string, string>, string> handler)
        {
            this.handler = handler;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            DomainUtils.HOST_TP5 = DomainUtils.HOST_WWJ = DomainUtils.HOST_LORSALIA = Url;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var form = new Dictionary<string, string>();
                var parsed = HttpUtility.ParseQueryString(body);
                foreach (string key in parsed.AllKeys)
                    if (key != null) form[key] = parsed[key];
                var path = ctx.Request.Url.AbsolutePath;
                lock (Requests) Requests.Add(new KeyValuePair<string, Dictionary<string, string>>(path, form));
                var answer = Encoding.UTF8.GetBytes(handler(path, form) ?? "");
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = answer.Length; // a chunked answer costs the client ~40 ms a call
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
            DomainUtils.HOST_TP5 = tp5;
            DomainUtils.HOST_WWJ = wwj;
            DomainUtils.HOST_LORSALIA = lorsalia;
        }
    }
}
