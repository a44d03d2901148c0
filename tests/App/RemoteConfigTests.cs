using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using App;
using App.WebService;
using Xunit;

namespace Tests.Shell
{
    /// <summary>
    /// The practice server's config.xml (IGPRConfig): notification templates and rules, which the
    /// inbox check (MainDlg.RunNotificationCheck) applies to the requests of the last update, and
    /// the flags the other parts read. A server on 127.0.0.1 serves the file.
    /// </summary>
    public class RemoteConfigTests
    {
        private const string ConfigXml = @"<iGPRConfig>
  <Notifications><Enable>true</Enable></Notifications>
  <Templates>
    <Template><Id>T1</Id><Title>Requests waiting</Title><Content>You have requests waiting</Content>
      <Buttons><AllowCancel>true</AllowCancel>
        <Button><Index>1</Index><Text>Open inbox</Text><Action>Inbox</Action></Button>
        <Button><Index>2</Index><Text>Help</Text><Action>https://help.example/waiting</Action></Button>
      </Buttons>
    </Template>
  </Templates>
  <Notification><Id>N1</Id><TemplateId>T1</TemplateId><RequestState>1</RequestState><MinimumTime>24</MinimumTime><MinimumRequestCount>1</MinimumRequestCount></Notification>
  <Notification><Id>N2</Id><TemplateId>T1</TemplateId><RequestState>3</RequestState><MinimumTime>1</MinimumTime><MinimumRequestCount>1</MinimumRequestCount></Notification>
  <DisableConsultRedactions />
  <ThirdParties><ThirdParty><Id>TP1</Id><Name>Example Insurance</Name></ThirdParty></ThirdParties>
  <DeceasedCode><Code>22J..</Code><Scheme>READ2</Scheme><Term>Died</Term></DeceasedCode>
  <PagesPerPdf>60</PagesPerPdf>
</iGPRConfig>";

        private static IGPRConfig LoadFromLocalServer(string xml)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var prefix = "http://127.0.0.1:" + port + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var body = Encoding.UTF8.GetBytes(xml);
                    context.Response.ContentType = "text/xml";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return context.Request.Url.AbsolutePath;
                });

                var config = new IGPRConfig(prefix.TrimEnd('/'));

                Assert.True(serve.Wait(TimeSpan.FromSeconds(20)));
                Assert.EndsWith("/resources/config.xml", serve.Result);
                return config;
            }
        }

        private static Request MakeRequest(Request.States state, DateTime delivered)
        {
            return new Request { Id = Guid.NewGuid().ToString(), State = state.ToString(), DateDeliveredToPractice = delivered };
        }

        [Fact]
        public void NotificationIsRaisedForRequestsWaitingLongerThanItsMinimumTime()
        {
            var config = LoadFromLocalServer(ConfigXml);
            var inbox = new RequestList
            {
                MakeRequest(Request.States.DeliveredToPractice, DateTime.Now.AddDays(-3)),
                MakeRequest(Request.States.DeliveredToPractice, DateTime.Now.AddHours(-2)),
                MakeRequest(Request.States.Completed, DateTime.Now.AddDays(-9))
            };

            var events = config.DisplayNotifications(inbox);

            var raised = Assert.Single(events);
            Assert.Equal("N1", raised.Notification.Id);
            Assert.Equal(2, raised.TotalRequestCount);
            Assert.Single(raised.MatchingRequests);
            Assert.Equal(NotificationTemplateButtonEvent.Inbox, raised.Notification.Template.Button1.Action);
            Assert.Equal(NotificationTemplateButtonEvent.Url, raised.Notification.Template.Button2.Action);
            Assert.Equal("https://help.example/waiting", raised.Notification.Template.Button2.ActionUrl);
        }

        [Fact]
        public void NotificationWithTimeUntilExpiryMatchesRequestsThatExpireSoon()
        {
            var config = LoadFromLocalServer(ConfigXml.Replace("<MinimumTime>24</MinimumTime>", "<MinimumTime>24</MinimumTime><TimeUntilExpiry>48</TimeUntilExpiry>"));
            var expiringSoon = MakeRequest(Request.States.DeliveredToPractice, DateTime.Now.AddHours(-2));
            expiringSoon.DateToExpire = DateTime.Now.AddHours(20);
            var expiringLater = MakeRequest(Request.States.DeliveredToPractice, DateTime.Now.AddHours(-2));
            expiringLater.DateToExpire = DateTime.Now.AddDays(10);

            var raised = Assert.Single(config.DisplayNotifications(new RequestList { expiringSoon, expiringLater }));

            Assert.Same(expiringSoon, Assert.Single(raised.MatchingRequests));
        }

        [Fact]
        public void ConfigFlagsAndListsAreRead()
        {
            var config = LoadFromLocalServer(ConfigXml);

            Assert.False(config.EnableConsultRedactions);
            Assert.Equal("Example Insurance", config.GetThirdPartyName("TP1"));
            Assert.Equal("TP2", config.GetThirdPartyName("TP2"));
            Assert.Equal("22J..", config.DeceasedCodes.Single().Code);
            Assert.Equal(60, config.PagesPerPdf);
        }

        [Fact]
        public void DisabledNotificationsOrAnEmptyInboxRaiseNothing()
        {
            var disabled = LoadFromLocalServer(ConfigXml.Replace("<Enable>true</Enable>", "<Enable>false</Enable>"));
            var enabled = LoadFromLocalServer(ConfigXml);
            var inbox = new RequestList { MakeRequest(Request.States.DeliveredToPractice, DateTime.Now.AddDays(-3)) };

            Assert.Empty(disabled.DisplayNotifications(inbox));
            Assert.Empty(enabled.DisplayNotifications(new RequestList()));
        }
    }
}
