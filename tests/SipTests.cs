/*
 * Tests of the service's SIP server. They share the one ServiceFixture instance through the
 * "service" collection. Request builds request text aimed at ServicePort, with the given Via port,
 * a branch made from callId and cseq, and a From tag; Invite adds a Contact and an SDP offer. Some
 * tests send from a new SipPeer and wait for the status line. Others drive XriSipServer and its
 * sessions directly while the fixture's Gateway peer plays the far end. Tests that change shared
 * state, such as digest or gateway status, set it back or use it on purpose, because the fixture
 * stays up for the whole collection.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using TalleNia.XriSip;
using Xunit;
using XriConfigurationLib;

namespace Xri.Tests
{
    [Collection("service")]
    public class SipTests
    {
        private readonly ServiceFixture service;

        public SipTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Content-Length counts characters, so the body must be ASCII for it to match the byte
        /// count.
        /// </summary>
        internal static string Request(string method, string target, int viaPort, string callId, string extra = "", string body = "", int cseq = 1)
        {
            return method + " sip:" + target + "@127.0.0.1:" + SipPeer.ServicePort + " SIP/2.0\r\nVia: SIP/2.0/TCP 127.0.0.1:" + viaPort
                + ";branch=z9hG4bK" + callId + cseq + "\r\nFrom: <sip:phone@127.0.0.1:" + viaPort + ">;tag=ph\r\nTo: <sip:" + target + "@127.0.0.1:"
                + SipPeer.ServicePort + ">\r\nCall-ID: " + callId + "\r\nCSeq: " + cseq + " " + method + "\r\n" + extra
                + "Content-Length: " + body.Length + "\r\n\r\n" + body;
        }

        internal static string Invite(int viaPort, string callId, int target = 1001)
        {
            // The offer lists payload types 8 and 0 on port 7000.
            const string offer = "v=0\r\no=phone 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 7000 RTP/AVP 8 0\r\n";
            return Request("INVITE", target.ToString(), viaPort, callId, "Contact: <sip:phone@127.0.0.1:" + viaPort + ">\r\nContent-Type: application/sdp\r\n", offer);
        }

        private static string Md5(string text)
        {
            // Lowercase hex of the MD5 of the UTF-8 bytes, the form the digest values are compared
            // in.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        [Fact]
        public void Options_IsAnsweredWithTheAllowedMethods()
        {
            using (var phone = new SipPeer())
            {
                phone.SendToService(Request("OPTIONS", "xri", 5999, "options"));
                // The Allow header must list exactly these methods, in this order.
                Assert.Equal("OPTIONS, BYE, CANCEL, INVITE", SipPeer.Header(phone.Expect("SIP/2.0 200"), "Allow"));
            }
        }

        [Fact]
        public void Digest_ChallengesAndChecksTheResponse()
        {
            // The fixture leaves digest off, so this test switches it on and the finally block
            // switches it back for the other tests.
            XriConfiguration.GetInstance().SipDigestEnabled = true;
            try
            {
                using (var phone = new SipPeer())
                {
                    phone.SendToService(Request("OPTIONS", "xri", 5999, "digest1"));
                    var challenge = SipPeer.Header(phone.Expect("SIP/2.0 401"), "WWW-Authenticate");
                    Assert.Contains("realm=\"test\"", challenge);
                    Assert.Contains("algorithm=MD5", challenge);
                    // The nonce is the text between nonce=" and the next quote, and it must be 32
                    // characters long.
                    var nonce = challenge.Split("nonce=\"")[1].Split('"')[0];
                    Assert.Equal(32, nonce.Length);

                    var uri = "sip:xri@127.0.0.1:" + SipPeer.ServicePort;
                    // The response is MD5(MD5(user:realm:password):nonce:MD5(method:uri)), with
                    // the uri matching the request line that Request builds.
                    var response = Md5(Md5("xri:test:secret") + ":" + nonce + ":" + Md5("OPTIONS:" + uri));
                    var authorization = "Authorization: Digest username=\"xri\", realm=\"test\", nonce=\"" + nonce + "\", uri=\"" + uri + "\", response=\"{0}\", algorithm=MD5\r\n";
                    phone.SendToService(Request("OPTIONS", "xri", 5999, "digest2", string.Format(authorization, response)));
                    Assert.Contains("digest2", phone.Expect("SIP/2.0 200"));
                    // The same nonce and response, which were accepted once, must be refused when
                    // used again.
                    phone.SendToService(Request("OPTIONS", "xri", 5999, "digest3", string.Format(authorization, response)));
                    Assert.Contains("digest3", phone.Expect("SIP/2.0 401"));
                    // A response hash that does not match the credentials must be refused with
                    // 401.
                    phone.SendToService(Request("OPTIONS", "xri", 5999, "digest4", string.Format(authorization, Md5("wrong"))));
                    Assert.Contains("digest4", phone.Expect("SIP/2.0 401"));
                }
            }
            finally
            {
                XriConfiguration.GetInstance().SipDigestEnabled = false;
            }
        }

        [Fact]
        public void Invite_FromAnUnknownResourceIsDeclined()
        {
            using (var phone = new SipPeer())
            {
                // Via port 5999 matches no configured SIP resource, so the INVITE is declined with
                // 603.
                phone.SendToService(Invite(5999, "unknown"));
                Assert.NotNull(phone.Expect("SIP/2.0 603"));
            }
        }

        [Fact]
        public void Invite_WithNoViaPortComesFromTheDefaultPort()
        {
            using (var phone = new SipPeer())
            {
                phone.SendToService(Invite(5999, "defaultport", 4242).Replace("TCP 127.0.0.1:5999", "TCP 127.0.0.1"));
                Assert.NotNull(phone.Expect("SIP/2.0 100"));
                Assert.NotNull(phone.Expect("SIP/2.0 603"));
            }
        }

        [Fact]
        public void Outbound_OffersTheCodecsAndTakesTheAnswer()
        {
            var gateway = this.service.Gateway;
            // The gateway has to be online before the session can be sent to it.
            XriSipServer.GetInstance().FindSipGateway("127.0.0.1", gateway.Port).IsOnline = true;
            var session = XriSipServer.GetInstance().GetOutboundSession();
            session.SetSipUri("1001", "5551234");
            session.InMediaPort = 4000;
            session.SendInvite();

            // ExpectOn also keeps the connection, so the replies below reach the service on the
            // stream the INVITE came in on.
            var invite = gateway.ExpectOn("INVITE sip:5551234@127.0.0.1:" + gateway.Port);
            // The offer's media port comes from InMediaPort, with payload types 0, 8 and 101,
            // where 101 is mapped to telephone-event.
            Assert.Contains("m=audio 4000 RTP/AVP 0 8 101\r\n", invite.Item1);
            Assert.Contains("a=rtpmap:101 telephone-event/8000\r\n", invite.Item1);
            SipPeer.Write(invite.Item2, SipPeer.Response(invite.Item1, "100 Trying"));
            const string answer = "v=0\r\no=gw 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 6000 RTP/AVP 8\r\n";
            SipPeer.Write(invite.Item2, SipPeer.Response(invite.Item1, "200 OK", "Contact: <sip:gw@127.0.0.1:" + gateway.Port + ">\r\nContent-Type: application/sdp\r\n", answer));
            FakeSite.WaitFor(() => session.State == SipSessionState.Incall);
            // The answer carries only payload 8, so the session settles on G711_PCMA. The far
            // media endpoint comes from the c= address and the m= port 6000.
            Assert.Equal(CodecType.G711_PCMA, session.Codec);
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 6000), session.OutMediaEndPoint);
            session.AckOk();
            // The ACK goes to the Contact from the 200 OK.
            Assert.NotNull(gateway.Expect("ACK sip:gw@127.0.0.1"));

            // Setting State to Shutdown is what sends the BYE to that same Contact.
            session.State = SipSessionState.Shutdown;
            Assert.NotNull(gateway.Expect("BYE sip:gw@127.0.0.1"));
        }

        /// <summary>
        /// TotalCallsAllowed is 1 in the fixture, so one session fills the gateway until that
        /// session shuts down.
        /// </summary>
        [Fact]
        public void Gateway_TakesTotalCallsAllowedAndFreesRoom()
        {
            var gateway = XriSipServer.GetInstance().FindSipGateway("127.0.0.1", this.service.Gateway.Port);
            gateway.IsOnline = true;
            var first = new XriSipOutboundSession();
            var second = new XriSipOutboundSession();
            Assert.True(first.SetSipResource(gateway));
            Assert.False(gateway.IsAvailable());
            Assert.False(second.SetSipResource(gateway));
            first.State = SipSessionState.Shutdown;
            Assert.True(second.SetSipResource(gateway));
            // Shutting down the second session leaves the gateway free for the other tests that
            // share it.
            second.State = SipSessionState.Shutdown;
        }

        [Fact]
        public void Ping_MarksResourcesOnlineAndOffline()
        {
            var answering = XriSipServer.GetInstance().FindSipGateway("127.0.0.1", this.service.Gateway.Port);
            var dead = XriSipServer.GetInstance().FindSipGateway("127.0.0.1", this.service.DeadPort);
            // Both flags start out the opposite of what pinging should find. The Gateway peer
            // answers OPTIONS, while nothing listens on DeadPort.
            answering.IsOnline = false;
            dead.IsOnline = true;
            FakeSite.WaitFor(() => answering.IsOnline && !dead.IsOnline, 15);
        }
    }
}
