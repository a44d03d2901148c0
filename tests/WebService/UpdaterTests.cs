using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using App.WebService;
using Xunit;

namespace Tests.WebService
{
    /// <summary>
    /// The update check asks the practice server's /Version/ page which release is current and
    /// reads its answer into a VersionResponse.
    /// </summary>
    public class UpdaterTests
    {
        /// <summary>
        /// Answers one GET on 127.0.0.1 with the body and returns the address and the query seen.
        /// </summary>
        private static string Serve(string body, out Task<string> query)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            query = Task.Run(() =>
            {
                var context = listener.GetContext();
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                listener.Stop();
                return context.Request.Url.PathAndQuery;
            });
            return "http://127.0.0.1:" + port;
        }

        [Fact]
        public void VersionCheckReadsTheReleaseOnOffer()
        {
            Task<string> query;
            var url = Serve("<VersionResponse><Code>Outdated</Code><Release><Version>2.0.0.0</Version><Checksum>AB CD</Checksum>" +
                            "<Critical>true</Critical><URL>https://127.0.0.1/a.exe</URL><URL>https://127.0.0.1/b.exe</URL></Release></VersionResponse>", out query);

            Updater.VersionResponse response;
            var status = new Updater(url, "EmisWeb", "A81001").CheckForUpdate(out response);

            Assert.True(status.IsSuccess());
            Assert.StartsWith("/Version/?version=", query.Result);
            Assert.EndsWith("&clinicalsystem=EmisWeb&practiceid=A81001", query.Result);
            Assert.Equal(Updater.State.Outdated, response.CodeState);
            Assert.Equal("2.0.0.0", response.Release.Version);
            Assert.True(response.Release.Critical);
            Assert.Equal(new[] { "https://127.0.0.1/a.exe", "https://127.0.0.1/b.exe" }, response.Release.URL.ToArray());
        }

        [Fact]
        public void UnknownCodeIsInvalidAndBrokenAnswersFail()
        {
            Task<string> query;
            Updater.VersionResponse response;

            var status = new Updater(Serve("<VersionResponse><Code>Later</Code></VersionResponse>", out query), "EmisWeb", "A81001").CheckForUpdate(out response);
            Assert.True(status.IsSuccess());
            Assert.Equal(Updater.State.Invalid, response.CodeState);
            Assert.Null(response.Release);

            status = new Updater(Serve("<VersionResponse><Code>", out query), "EmisWeb", "A81001").CheckForUpdate(out response);
            Assert.False(status.IsSuccess());
            Assert.Null(response);
            query.Wait();

            var closed = Serve("", out query);
            new WebClient().DownloadString(closed + "/");
            status = new Updater(closed, "EmisWeb", "A81001").CheckForUpdate(out response);
            Assert.False(status.IsSuccess());
            Assert.Null(response);
        }
    }
}
