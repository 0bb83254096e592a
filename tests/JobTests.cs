/*
 * Covers the service's jobs one by one: that startup opens the debug console on TCP port 5555 with
 * its login prompts; that unreadable settings make Main return 1; that console commands switch
 * debug levels and show their lines; that an XrcSite raises incoming messages and matches replies
 * to its transactions; and that site registrations end up in the controller. Most tests use the
 * shared running service, but Job3 builds its own site link against a private FakeSite. The debug
 * level singleton is reset after use so other tests see it off.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using TalleNia;
using TalleNia.Units;
using TalleNia.Util;
using TalleNia.Xrc.Site;
using TalleNia.Xrc.TrustedConnection;
using TalleNia.Xrc.TrustedConnection.Messages;
using Xunit;
using XriConfigurationLib;

namespace Xri.Tests
{
    [Collection("service")]
    public class JobTests
    {
        private readonly ServiceFixture service;

        public JobTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Logs in up to the point the caller needs: with a null password it stops after the user
        /// name, leaving the password prompt unread.
        /// </summary>
        private static Socket Console(string user, string password)
        {
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            socket.Connect("127.0.0.1", 5555);
            FakeSite.ReadUntil(socket, "User Name : ");
            socket.Send(Encoding.ASCII.GetBytes(user + "\r\n"));
            if (password != null)
            {
                FakeSite.ReadUntil(socket, "Password : ");
                socket.Send(Encoding.ASCII.GetBytes(password + "\r\n"));
            }
            return socket;
        }

        [Fact]
        public void Job1_StartConnectsTheSitesAndOpensTheConsole()
        {
            Assert.Equal(2000, XriConfiguration.GetInstance().DefaultMessageTimeoutMs);
            using (var console = Console("DebugXRI", null))
            {
                Assert.Contains("Password : ", FakeSite.ReadUntil(console, "Password : "));
            }
        }

        [Fact]
        public void Job1_UnreadableSettingsEndTheProgram()
        {
            // A settings path that cannot be read makes Main return 1.
            Assert.Equal(1, Program.Main(new[] { "/nonexistent/XriConfiguration.xml" }));
        }

        [Fact]
        public void Job2_ConsoleSwitchesLevelsAndShowsTheirLines()
        {
            XriDebug.GetInstance()[DebugLvl.XRC_RAW] = false;
            using (var console = Console("DebugXRI", "<DEBUG_PASSWORD>"))
            {
                FakeSite.ReadUntil(console, "XRI_SIP_RESOURCE");
                console.Send(Encoding.ASCII.GetBytes("xrc_raw\r\n"));
                Assert.Matches(@"XRC_RAW\s+on", FakeSite.ReadUntil(console, "XRI_SIP_RESOURCE"));
                // A line logged at an enabled level reaches the console prefixed with the level's
                // name.
                XriDebug.GetInstance().LogLine(DebugLvl.XRC_RAW, "marker {0}", 42);
                Assert.Contains("XRC_RAW marker 42", FakeSite.ReadUntil(console, "marker 42"));
            }
            XriDebug.GetInstance()[DebugLvl.XRC_RAW] = false;

            using (var console = Console("someone", null))
            {
                // "[closed]" is never sent, so ReadUntil reads until the service closes the
                // socket, and the last text read must be the refusal.
                Assert.EndsWith("Invalid User Name!", FakeSite.ReadUntil(console, "[closed]"));
            }
            using (var console = Console("DebugXRI", "guess"))
            {
                Assert.EndsWith("Invalid Passwrod!", FakeSite.ReadUntil(console, "[closed]"));
            }
        }

        [Fact]
        public void Job3_SiteLinkRaisesMessagesAndMatchesReplies()
        {
            using (var far = new FakeSite())
            {
                var site = new XrcSite(7, 2, "127.0.0.1", far.Port);
                var statuses = new System.Collections.Concurrent.ConcurrentQueue<SiteConnectionStatus>();
                object sender = null;
                XrcTcMsg got = null;
                site.OnConnectionStatus += (s, status) => statuses.Enqueue(status);
                site.OnTcMessage += (s, msg) => { sender = s; got = msg; };
                // Start connects out to the fake site's port, which Accept then takes.
                site.Start();
                far.Accept();

                far.Write(FakeSite.Frame(new XrcTcDialString { Radio = { Id = 1001 }, Digits = "5551234" }));
                FakeSite.WaitFor(() => got != null);
                Assert.Same(site, sender);
                Assert.Equal("5551234", ((XrcTcDialString)got).Digits);

                // The transaction sends the request; once the far end replies with the same
                // message id, Result turns Complete and Received holds the reply.
                var trans = site.GetTransaction();
                trans.Send(new XrcTcNetCallRequest { Radio = { Id = 1001 }, Port = 4000 });
                var request = far.ReadFrame(XrcTcMsgOpCode.NetCallRequest);
                far.Write(FakeSite.Frame(new XrcTcNetCallResponse { MessageId = request, Result = TcCallRequestResultCode.Incall }));
                FakeSite.WaitFor(() => trans.Result == XrcTrustedNetServer.XrcTcTransResult.Complete);
                Assert.Equal(TcCallRequestResultCode.Incall, ((XrcTcNetCallResponse)trans.Received).Result);

                far.Dispose();
                FakeSite.WaitFor(() => statuses.Contains(SiteConnectionStatus.Disconnected));
                // Exactly one Connected and one Disconnected are raised over the link's life, in
                // that order.
                Assert.Equal(new[] { SiteConnectionStatus.Connected, SiteConnectionStatus.Disconnected }, statuses);
            }
        }

        [Fact]
        public void Job4_SiteRegistrationsAreRecorded()
        {
            var controller = XriController.GetInstance();
            this.service.Site.Write(FakeSite.Frame(new XrcTcSuReg { Su = { Id = 1001 }, Timestamp = 100 }));
            var groups = new XrcTcGroupListReg { Timestamp = 100 };
            groups.GroupList.Add(new XriUnit { Type = UnitType.Group, Id = 200 });
            this.service.Site.Write(FakeSite.Frame(groups));
            // The group frame follows the radio's, so once the group record exists the radio's
            // record is expected to be there as well.
            FakeSite.WaitFor(() => controller.GetRegistration(XriGroupRegRecord.MakeKey(200)) != null);
            var radio = (XriSuRegRecord)controller.GetRegistration(XriSuRegRecord.MakeKey(1001));
            Assert.Equal("SITE_1_3", radio.RegisteredSite.Key);
            Assert.True(controller.GetRegistration(XriGroupRegRecord.MakeKey(200)).IsRegistered());

            // A deregistration with the later timestamp 101 clears the same record object that was
            // read above.
            this.service.Site.Write(FakeSite.Frame(new XrcTcUnitDereg { Unit = { Id = 1001 }, Timestamp = 101 }));
            FakeSite.WaitFor(() => !radio.IsRegistered());
        }
    }
}
