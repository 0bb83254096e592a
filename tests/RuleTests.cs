/*
 * Tests for the XRC trusted link, the byte ring buffer, link transactions and registration
 * records. The link tests run an XrcSite or XrcTrustedNetServer on loopback against a FakeSite:
 * the link connects out, the fake accepts, and then it writes crafted frames or reads the frames
 * it was sent. The registration test needs no sockets, because its sites are never started.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using TalleNia.Units;
using TalleNia.Util;
using TalleNia.Xrc.Site;
using TalleNia.Xrc.TrustedConnection;
using TalleNia.Xrc.TrustedConnection.Messages;
using Xunit;

namespace Xri.Tests
{
    public class RuleTests
    {
        [Fact]
        public void Link_DropsFramesWithABadCrcAndReadsTheNextOne()
        {
            using (var far = new FakeSite())
            {
                var site = new XrcSite(1, 1, "127.0.0.1", far.Port);
                var got = new ConcurrentQueue<XrcTcMsg>();
                site.OnTcMessage += (s, msg) => got.Enqueue(msg);
                site.Start();
                far.Accept();

                var badHeader = FakeSite.Frame(new XrcTcKeepAlive());
                // Changing the last header byte must make the link drop the whole frame, not just
                // misread it.
                badHeader[XrcTcMsg.HEADER_LEN - 1] ^= 0xFF;
                var badBody = FakeSite.Frame(new XrcTcSuReg { Su = { Id = 1 } });
                // The second frame has a valid header but a changed last body byte, so only its
                // body check fails.
                badBody[badBody.Length - 1] ^= 0xFF;
                far.Write(badHeader, badBody, FakeSite.Frame(new XrcTcSuReg { Su = { Id = 2 } }));

                // Once something has arrived, the extra 200 ms gives any late frame time to show
                // up, and Single then requires that exactly one message, the Id 2 registration,
                // got through.
                FakeSite.WaitFor(() => got.Count > 0);
                System.Threading.Thread.Sleep(200);
                Assert.Equal(2, ((XrcTcSuReg)got.Single()).Su.Id);
            }
        }

        [Fact]
        public void Link_StartsAgainAfterAFailedConnectAndAfterAStop()
        {
            using (var far = new FakeSite())
            {
                // The port comes from a FakeSite that is disposed before use, so nothing listens
                // on it.
                var dead = new FakeSite();
                var server = new XrcTrustedNetServer(1, 1, "127.0.0.1", dead.Port);
                dead.Dispose();
                // StartServer connects before it returns: a refused connection shows up as a
                // SocketException from the call itself, and IsConnected is already true after the
                // second call.
                Assert.ThrowsAny<SocketException>(() => server.StartServer());
                server.Port = far.Port;
                server.StartServer();
                Assert.True(server.IsConnected);

                server.StopServer();
                // After the stop, the test waits PING_TIMEOUT_MS minus PING_INTERVAL_MS plus one
                // second before restarting, then a full PING_INTERVAL_MS plus one second before it
                // checks the link.
                Thread.Sleep(XrcTrustedNetServer.PING_TIMEOUT_MS - XrcTrustedNetServer.PING_INTERVAL_MS + 1000);
                server.StartServer();
                Thread.Sleep(XrcTrustedNetServer.PING_INTERVAL_MS + 1000);
                Assert.True(server.IsConnected);
                server.StopServer();
            }
        }

        [Fact]
        public void RingBuffer_TakesASliceFromAnOffset()
        {
            var ring = new ByteRingBuffer(4);
            // Writing 4 bytes from offset 1 skips the leading 9 and fills the capacity-4 buffer
            // exactly; all four bytes must read back in order.
            ring.Write(new byte[] { 9, 1, 2, 3, 4 }, 1, 4);
            var read = new byte[4];
            Assert.Equal(4, ring.Read(read, 0, 4));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, read);
        }

        [Fact]
        public void Transaction_IgnoresOtherRepliesAndTimesOut()
        {
            using (var far = new FakeSite())
            {
                var site = new XrcSite(1, 1, "127.0.0.1", far.Port);
                site.Start();
                far.Accept();
                var trans = site.GetTransaction();
                // The request is sent with a 500 ms timeout.
                trans.Send(new XrcTcNetCallRequest(), 500);
                far.ReadFrame(XrcTcMsgOpCode.NetCallRequest);
                // The fake answers with a freshly built NetCallResponse that is not tied to the
                // request; the transaction must still end in Timeout with nothing in Received.
                far.Write(FakeSite.Frame(new XrcTcNetCallResponse { Result = TcCallRequestResultCode.Incall }));

                FakeSite.WaitFor(() => trans.Result != XrcTrustedNetServer.XrcTcTransResult.Waiting);
                Assert.Equal(XrcTrustedNetServer.XrcTcTransResult.Timeout, trans.Result);
                Assert.Null(trans.Received);
            }
        }

        [Fact]
        public void Registrations_FollowTimestampsAndSites()
        {
            var siteA = new XrcSite(1, 1, "127.0.0.1", 1);
            var siteB = new XrcSite(2, 1, "127.0.0.1", 1);

            var radio = new XriSuRegRecord { Id = 1001 };
            // Radio records keep one site: registering on B at 200 replaces A from 100.
            radio.Register(siteA, 100);
            radio.Register(siteB, 200);
            Assert.Same(siteB, radio.RegisteredSite);
            // Deregistering A at 300 leaves B, and B at 150 is older than B's registration at 200
            // and is ignored; only B at 200 clears the record.
            radio.Deregister(siteA, 300);
            radio.Deregister(siteB, 150);
            Assert.Same(siteB, radio.RegisteredSite);
            radio.Deregister(siteB, 200);
            Assert.False(radio.IsRegistered());

            var group = new XriGroupRegRecord { Id = 200 };
            // Group records can hold several sites at once; after the two deregistrations of A, at
            // 100 and 101, only B remains.
            group.Register(siteA, 100);
            group.Register(siteB, 100);
            group.Deregister(siteA, 100);
            group.Deregister(siteA, 101);
            Assert.True(group.IsRegistered());
            Assert.Same(siteB, group.RegisteredSites.Single());
            // A deregistration without a timestamp removes B outright.
            group.Deregister(siteB);
            Assert.False(group.IsRegistered());
        }
    }
}
