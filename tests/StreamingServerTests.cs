/*
 * Tests the client side of the streaming-server link against a fake server that the "service"
 * collection fixture shares. The tests write framed bytes into the fake server and read back, by
 * message type, what the client sent. They check three things. Transactions end on a reply with
 * the matching message id, on a custom validation, or on timeout. The receive pipe joins split
 * frames and skips malformed ones, and it hands each message only to the registered user whose id
 * matches. A ping is answered with a pong.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TalleNia;
using TalleNia.XriCall;
using TalleNia.XriPipes;
using TalleNia.XriPipes.Messages;
using Xunit;

namespace Xri.Tests
{
    [Collection("service")]
    public class StreamingServerTests
    {
        private readonly FakeStreamingServer streamingServer;

        public StreamingServerTests(ServiceFixture service)
        {
            this.streamingServer = service.StreamingServer;
        }

        /// <summary>
        /// Collects every message the controller routes to it, matched on StreamingServerId; the
        /// lock keeps concurrent adds to Got from colliding.
        /// </summary>
        private sealed class Call : IStreamingServerUser
        {
            public readonly List<XriStreamingServerMessage> Got = new List<XriStreamingServerMessage>();

            public byte[] StreamingServerId { get; set; }

            public void OnStreamingServerMessage(XriStreamingServerMessage msg)
            {
                lock (this.Got)
                    this.Got.Add(msg);
            }
        }

        [Fact]
        public void Transaction_EndsOnItsReplyOnItsValidationOrOnTimeout()
        {
            // With auto-answer off the fake sends nothing on its own, so the test writes every
            // reply; the finally turns it back on for other tests that share the fixture.
            this.streamingServer.AutoAnswer = false;
            try
            {
                this.Transactions();
            }
            finally
            {
                this.streamingServer.AutoAnswer = true;
            }
        }

        private void Transactions()
        {
            var controller = XriController.GetInstance();
            var byId = controller.GetStreamingServerTransaction();
            TransactionState? ended = null;
            byId.OnStateChange += (state, sender) => ended = state;
            byId.Send(new XssTeardown(Guid.NewGuid().ToByteArray()));
            var teardown = this.streamingServer.Read(XriStreamingServerMessage.XSS_TEARDOWN);
            // An ack whose MessageId is 1000 above the teardown's must not end the transaction;
            // the Received assertion shows that only the second ack, with the exact id, did.
            this.streamingServer.Write(FakeStreamingServer.Frame(new XssAck { MessageId = FakeStreamingServer.MessageId(teardown) + 1000 }));
            this.streamingServer.Write(FakeStreamingServer.Frame(new XssAck { MessageId = FakeStreamingServer.MessageId(teardown) }));
            FakeSite.WaitFor(() => ended == TransactionState.Done);
            Assert.Equal(FakeStreamingServer.MessageId(teardown), byId.Received.MessageId);

            var serverId = Guid.NewGuid().ToByteArray();
            var byValidation = controller.GetStreamingServerTransaction();
            // Only a buffer-dry event for this server id passes; Received being that event shows
            // the ack written first did not end the transaction.
            byValidation.CustomMsgValidation += msg => msg is XssEventSendBufferDry && ((XssEventSendBufferDry)msg).ServerId.SequenceEqual(serverId);
            byValidation.Send(new XssPlayWave(3) { ServerId = serverId });
            var play = this.streamingServer.Read(XriStreamingServerMessage.XSS_PLAY_WAV);
            this.streamingServer.Write(FakeStreamingServer.Frame(new XssAck { MessageId = FakeStreamingServer.MessageId(play) }));
            this.streamingServer.Write(FakeStreamingServer.Frame(new XssEventSendBufferDry { ServerId = serverId }));
            FakeSite.WaitFor(() => byValidation.State == TransactionState.Done);
            Assert.IsType<XssEventSendBufferDry>(byValidation.Received);

            var unanswered = controller.GetStreamingServerTransaction();
            // No reply is ever written, so SendWait gives Timeout once the 200 ms pass and
            // Received stays null.
            unanswered.TimeoutMs = 200;
            Assert.Equal(TransactionState.Timeout, unanswered.SendWait(new XssTeardown(serverId)));
            Assert.Null(unanswered.Received);
        }

        [Fact]
        public void Pipe_FramesMessagesAndRoutesThemByServerId()
        {
            var call = new Call { StreamingServerId = Guid.NewGuid().ToByteArray() };
            var other = new Call { StreamingServerId = Guid.NewGuid().ToByteArray() };
            XriController.GetInstance().AddStreamingServerUser(call);
            XriController.GetInstance().AddStreamingServerUser(other);
            try
            {
                var audio = FakeStreamingServer.Frame(new XssEventFirstRadioAudio { ServerId = call.StreamingServerId });
                // Sends the first 10 bytes, pauses, then sends the rest, so the pipe must keep a
                // partial frame and complete it from the next read.
                this.streamingServer.Write(audio.Take(10).ToArray());
                Thread.Sleep(100);
                this.streamingServer.Write(audio.Skip(10).ToArray());
                FakeSite.WaitFor(() => call.Got.Count == 1);

                var lost = FakeStreamingServer.Frame(new XssEventLostAudio { ServerId = call.StreamingServerId });
                var badHash = FakeStreamingServer.Frame(new XssEventMaxCallTimeExceeded { ServerId = call.StreamingServerId });
                // The header checksum sits at offset SIZE_OF_HEADER_CHECKSUMMED, as the next
                // frame's build shows, so flipping that byte breaks the hash.
                badHash[XriStreamingServerMessage.SIZE_OF_HEADER_CHECKSUMMED] ^= 0xFF;
                // a header hash that matches, but no start word: not a header
                var noStartWord = new byte[XriStreamingServerMessage.SIZE_OF_BASE_CLASS];
                noStartWord[2] = 4;
                BitConverter.GetBytes(TridentCommon.ByteShift.Fletcher16(noStartWord, 0, XriStreamingServerMessage.SIZE_OF_HEADER_CHECKSUMMED)).CopyTo(noStartWord, XriStreamingServerMessage.SIZE_OF_HEADER_CHECKSUMMED);
                // Good, bad, bad, good: the pipe must drop both bad frames and still find the
                // lost-audio frame after them, giving three delivered messages in all.
                this.streamingServer.Write(audio.Concat(badHash).Concat(noStartWord).Concat(lost).ToArray());
                FakeSite.WaitFor(() => call.Got.Count == 3);
                // The pause lets any extra message wrongly parsed from the bad bytes arrive before
                // the exact list is compared.
                Thread.Sleep(200);
                Assert.Equal(new[] { typeof(XssEventFirstRadioAudio), typeof(XssEventFirstRadioAudio), typeof(XssEventLostAudio) }, call.Got.Select(msg => msg.GetType()));
                Assert.Empty(other.Got);
            }
            finally
            {
                // Both users are removed even when an assertion fails, so later tests are not
                // routed to them.
                XriController.GetInstance().RemoveStreamingServerUser(call);
                XriController.GetInstance().RemoveStreamingServerUser(other);
            }
        }

        [Fact]
        public void Ping_IsAnsweredWithPong()
        {
            // The pong must carry the ping's MessageId, here 77.
            this.streamingServer.Write(FakeStreamingServer.Frame(new XssPing { MessageId = 77 }));
            Assert.Equal(77, FakeStreamingServer.MessageId(this.streamingServer.Read(XriStreamingServerMessage.XSS_PONG)));
        }
    }
}
