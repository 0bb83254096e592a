/*
 * Drives calls end to end through the running service: a test registers a unit on a fake site,
 * sends SIP from the phone line or the fake gateway, answers the NetCallRequest frame the site
 * receives, and feeds streaming server events (first radio audio, lost audio, DTMF) that decide
 * which SIP responses and BYEs the service sends. Every ending is checked the same way: a teardown
 * for the call's server id reaches the streaming server, and the line's gateway entry no longer
 * reports a call. The fixture and the configuration singleton are shared across the collection, so
 * tests that change settings or fake behaviour set them back in finally.
 */
using System;
using System.Net;
using System.Net.Sockets;
using TalleNia.Xrc.TrustedConnection.Messages;
using TalleNia.XriPipes.Messages;
using TalleNia.XriSip;
using Xunit;
using XriConfigurationLib;

namespace Xri.Tests
{
    /// <summary>
    /// Calls from the phone (the test's SIP line) through the service to the test's sites, with the
    /// test's streaming server answering its requests.
    /// </summary>
    [Collection("service")]
    public class CallTests
    {
        private readonly ServiceFixture service;
        private readonly SipPeer line;
        private readonly FakeStreamingServer streamingServer;

        public CallTests(ServiceFixture service)
        {
            this.service = service;
            this.line = service.Line;
            this.streamingServer = service.StreamingServer;
        }

        /// <summary>
        /// Groups are announced in a GroupListReg holding one group; radios and consoles are
        /// announced in an SuReg.
        /// </summary>
        private static void Register(FakeSite site, int id, UnitType type = UnitType.Radio)
        {
            if (type == UnitType.Group)
            {
                var groups = new XrcTcGroupListReg { Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
                groups.GroupList.Add(new XriUnit { Type = type, Id = id });
                site.Write(FakeSite.Frame(groups));
            }
            else
            {
                // Su = { ... } is a nested initializer: it sets Type and Id on the Su object the
                // message already holds, so that object must exist after construction.
                site.Write(FakeSite.Frame(new XrcTcSuReg { Su = { Type = type, Id = id }, Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }));
            }
        }

        /// <summary>
        /// The site registers target, the phone calls it, the site answers the call request with result;
        /// returns the call's streaming server id.
        /// </summary>
        private byte[] Call(FakeSite site, int target, string callId, TcCallRequestResultCode result = TcCallRequestResultCode.Incall, UnitType type = UnitType.Radio)
        {
            Register(site, target, type);
            // Gives the service time to record the registration before the INVITE arrives; an
            // unregistered target gets 603, as Supervision_UnregisteredTargetIsRefused shows.
            System.Threading.Thread.Sleep(100);
            this.line.SendToService(SipTests.Invite(this.line.Port, callId, target));
            Assert.NotNull(this.line.Expect("SIP/2.0 100", callId));
            // Skips any other frames the service sends first, such as keepalives, and returns the
            // request's message id, which the response must echo.
            var request = site.ReadFrame(XrcTcMsgOpCode.NetCallRequest);
            // Read only after the site has the request, so it relies on the service's setup
            // request having been auto-answered by then; otherwise an earlier call's id would be
            // returned.
            var serverId = this.streamingServer.LastServerId;
            // Target = { Id = target } again fills the response's existing Target object.
            site.Write(FakeSite.Frame(new XrcTcNetCallResponse { MessageId = request, Result = result, Port = 6000, Target = { Id = target } }));
            return serverId;
        }

        /// <summary>
        /// A private call to radio target on site, answered by the radio's first audio.
        /// </summary>
        private byte[] CallInProgress(FakeSite site, int target, string callId)
        {
            // A private call rings (180) and is only answered with 200 once the streaming server
            // reports the radio's first audio.
            var serverId = this.Call(site, target, callId);
            Assert.NotNull(this.line.Expect("SIP/2.0 180", callId));
            this.streamingServer.Write(FakeStreamingServer.Frame(new XssEventFirstRadioAudio { ServerId = serverId }));
            Assert.NotNull(this.line.Expect("SIP/2.0 200", callId));
            return serverId;
        }

        private void Bye(string callId)
        {
            this.line.SendToService(SipTests.Request("BYE", "1001", this.line.Port, callId, cseq: 2));
            // Both the INVITE and the BYE get a 200; the CSeq line naming BYE tells this one
            // apart.
            Assert.Contains("BYE", this.line.Expect("SIP/2.0 200", callId));
        }

        private void AssertEnded(byte[] serverId)
        {
            Assert.NotNull(this.streamingServer.Read(XriStreamingServerMessage.XSS_TEARDOWN, serverId));
            // Polls every 20 ms for up to 10 s, since the gateway leaves the call after the
            // teardown is sent.
            FakeSite.WaitFor(() => !XriSipServer.GetInstance().FindSipGateway("127.0.0.1", this.line.Port).IsIncall());
        }

        [Fact]
        public void PrivateCall_RingsUntilTheRadioAnswersAndEndsOnBye()
        {
            var serverId = this.Call(this.service.Site, 1001, "private");
            Assert.NotNull(this.line.Expect("SIP/2.0 180", "private"));
            // After ringing, the radio is added as a target on the call's streaming server.
            Assert.NotNull(this.streamingServer.Read(XriStreamingServerMessage.XSS_ADD_TARGET, serverId));
            this.streamingServer.Write(FakeStreamingServer.Frame(new XssEventFirstRadioAudio { ServerId = serverId }));
            var ok = this.line.Expect("SIP/2.0 200", "private");
            Assert.Contains("c=IN IP4 127.0.0.1\r\n", ok);
            // The audio port is 400 followed by one or two digits, so it matches 4001 or 40012,
            // for example.
            Assert.Matches(@"m=audio 400\d\d? RTP/AVP 8\r\n", ok);

            this.Bye("private");
            this.AssertEnded(serverId);
        }

        [Fact]
        public void GroupCall_IsAnsweredAtOnce()
        {
            var serverId = this.Call(this.service.Site, 300, "group", type: UnitType.Group);
            Assert.NotNull(this.line.Expect("SIP/2.0 200", "group"));
            // A group call skips ringing: waiting 300 ms must bring no 180.
            Assert.Null(this.line.Expect("SIP/2.0 180", "group", 300));
            this.Bye("group");
            this.AssertEnded(serverId);
        }

        [Fact]
        public void Supervision_UnregisteredTargetIsRefused()
        {
            // 4242 is never registered, so the service refuses it without asking any site.
            this.line.SendToService(SipTests.Invite(this.line.Port, "nobody", 4242));
            Assert.NotNull(this.line.Expect("SIP/2.0 603", "nobody"));
        }

        [Fact]
        public void Supervision_CancelWhileRingingEndsTheCall()
        {
            var serverId = this.Call(this.service.Site, 1001, "cancelled");
            Assert.NotNull(this.line.Expect("SIP/2.0 180", "cancelled"));
            this.line.SendToService(SipTests.Request("CANCEL", "1001", this.line.Port, "cancelled"));
            // CANCEL gets its own 200, and the pending INVITE then ends with 487.
            Assert.Contains("CANCEL", this.line.Expect("SIP/2.0 200", "cancelled"));
            Assert.NotNull(this.line.Expect("SIP/2.0 487", "cancelled"));
            this.AssertEnded(serverId);
        }

        [Fact]
        public void Supervision_NoPermissionEndsTheCall()
        {
            // A NoPermission result from the site turns into a 603 to the phone.
            var serverId = this.Call(this.service.Site, 1001, "nopermission", TcCallRequestResultCode.NoPermission);
            Assert.NotNull(this.line.Expect("SIP/2.0 603", "nopermission"));
            this.AssertEnded(serverId);
        }

        [Fact]
        public void Supervision_RingTimeoutEndsAnUnansweredCall()
        {
            // A 1 s ring timeout lets the unanswered call end quickly; finally sets it back to
            // 30000 for the tests that follow.
            XriConfiguration.GetInstance().InboundRingTimeoutMs = 1000;
            try
            {
                var serverId = this.Call(this.service.Site, 1001, "unanswered");
                Assert.NotNull(this.line.Expect("SIP/2.0 180", "unanswered"));
                Assert.NotNull(this.line.Expect("SIP/2.0 603", "unanswered"));
                this.AssertEnded(serverId);
            }
            finally
            {
                XriConfiguration.GetInstance().InboundRingTimeoutMs = 30000;
            }
        }

        [Fact]
        public void Supervision_LostAudioEndsTheCall()
        {
            var serverId = this.CallInProgress(this.service.Site, 1001, "lost");
            this.streamingServer.Write(FakeStreamingServer.Frame(new XssEventLostAudio { ServerId = serverId }));
            // Lost audio on an answered call makes the service hang up on the phone with its own
            // BYE.
            Assert.NotNull(this.line.Expect("BYE ", "lost"));
            this.AssertEnded(serverId);
        }

        [Fact]
        public void Supervision_DtmfSequenceEndsTheCall()
        {
            var serverId = this.CallInProgress(this.service.Site, 1001, "dtmf");
            this.streamingServer.Write(FakeStreamingServer.Frame(new XssEventPhoneDtmf { ServerId = serverId, Digit = '#', PressEvent = TalleNia.XriCall.DtmfPressEventType.Start }));
            // A single '#' press does not end the call; no BYE may come within 300 ms, and only
            // the second press ends it.
            Assert.Null(this.line.Expect("BYE ", "dtmf", 300));
            this.streamingServer.Write(FakeStreamingServer.Frame(new XssEventPhoneDtmf { ServerId = serverId, Digit = '#', PressEvent = TalleNia.XriCall.DtmfPressEventType.Start }));
            Assert.NotNull(this.line.Expect("BYE ", "dtmf"));
            this.AssertEnded(serverId);
        }

        /// <summary>
        /// Radio 1001 on the site dials digits with the test's gateway online; returns the INVITE the
        /// gateway gets, with its connection, and the call's streaming server id.
        /// </summary>
        private Tuple<string, NetworkStream> Dial(string digits, out byte[] serverId)
        {
            // The gateway must be marked online before the dial string arrives; Item1 of the
            // result is the INVITE text and Item2 is the connection to reply on.
            XriSipServer.GetInstance().FindSipGateway("127.0.0.1", this.service.Gateway.Port).IsOnline = true;
            this.service.Site.Write(FakeSite.Frame(new XrcTcDialString { Radio = { Id = 1001 }, Digits = digits }));
            var invite = this.service.Gateway.ExpectOn("INVITE sip:" + digits + "@");
            serverId = this.streamingServer.LastServerId;
            return invite;
        }

        [Fact]
        public void OutboundCall_FromDialStringToBye()
        {
            byte[] serverId;
            var invite = this.Dial("5551234", out serverId);
            Assert.Contains("m=audio 400", invite.Item1);
            // The offer lists payload types 0, 8 and 101, while the phone-side answer above
            // carries only 8.
            Assert.Contains("RTP/AVP 0 8 101\r\n", invite.Item1);
            SipPeer.Write(invite.Item2, SipPeer.Response(invite.Item1, "180 Ringing"));
            const string answer = "v=0\r\no=gw 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 6000 RTP/AVP 0\r\n";
            SipPeer.Write(invite.Item2, SipPeer.Response(invite.Item1, "200 OK", "Contact: <sip:gw@127.0.0.1:" + this.service.Gateway.Port + ">\r\nContent-Type: application/sdp\r\n", answer));
            // The ACK for a 2xx goes to the Contact URI that the 200 gave (gw@), as SIP requires.
            Assert.NotNull(this.service.Gateway.Expect("ACK sip:gw@"));
            // The site's NetCallRequest only comes after the gateway has answered.
            var request = this.service.Site.ReadFrame(XrcTcMsgOpCode.NetCallRequest);
            this.service.Site.Write(FakeSite.Frame(new XrcTcNetCallResponse { MessageId = request, Result = TcCallRequestResultCode.Incall, Port = 6000, Target = { Id = 1001 } }));
            Assert.NotNull(this.streamingServer.Read(XriStreamingServerMessage.XSS_ADD_TARGET, serverId));

            var callId = SipPeer.Header(invite.Item1, "Call-ID");
            // The gateway hangs up using the INVITE's own Call-ID, and the service must answer 200
            // and tear the call down.
            this.service.Gateway.SendToService(SipTests.Request("BYE", "1001", this.service.Gateway.Port, callId));
            Assert.NotNull(this.service.Gateway.Expect("SIP/2.0 200", callId));
            Assert.NotNull(this.streamingServer.Read(XriStreamingServerMessage.XSS_TEARDOWN, serverId));
        }

        [Theory]
        [InlineData("5550603", "603 Decline")]
        [InlineData("5550486", "486 Busy Here")]
        public void OutboundCall_DeclinedByTheGatewayEnds(string digits, string status)
        {
            byte[] serverId;
            var invite = this.Dial(digits, out serverId);
            SipPeer.Write(invite.Item2, SipPeer.Response(invite.Item1, status));
            // For a non-2xx final response, SIP sends the ACK to the INVITE's request URI (the
            // digits) within the same Call-ID.
            Assert.NotNull(this.service.Gateway.Expect("ACK sip:" + digits + "@", SipPeer.Header(invite.Item1, "Call-ID")));
            Assert.NotNull(this.streamingServer.Read(XriStreamingServerMessage.XSS_TEARDOWN, serverId));
        }

        [Fact]
        public void OutboundCall_NoAvailableGatewayMakesNoCall()
        {
            var gateway = XriSipServer.GetInstance().FindSipGateway("127.0.0.1", this.service.Gateway.Port);
            // Keeps the fake gateway from answering OPTIONS while it is marked offline; finally
            // restores answering for later tests.
            this.service.Gateway.AnswerOptions = false;
            try
            {
                gateway.IsOnline = false;
                this.service.Site.Write(FakeSite.Frame(new XrcTcDialString { Radio = { Id = 1001 }, Digits = "5559999" }));
                // Without an online gateway, no INVITE may arrive within 1 s.
                Assert.Null(this.service.Gateway.Expect("INVITE sip:5559999@", timeoutMs: 1000));
            }
            finally
            {
                this.service.Gateway.AnswerOptions = true;
            }
        }

        [Fact]
        public void Supervision_SiteLinkLossEndsTheCallsOnIt()
        {
            var serverId = this.CallInProgress(this.service.OtherSite, 2002, "linklost");
            // Closing the second site's socket drops its link, and every call on that site must
            // end with a BYE to the phone.
            this.service.OtherSite.Dispose();
            Assert.NotNull(this.line.Expect("BYE ", "linklost"));
            this.AssertEnded(serverId);
        }
    }
}
