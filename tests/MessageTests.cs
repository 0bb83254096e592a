/*
 * Round-trip tests for the streaming-server message framing. Frame turns a message into bytes with
 * its own Encode, and Parse reads those bytes back the way the pipe server does: ValidateHeader
 * checks the header and gives the opcode, and XssMessageFactory decodes by that opcode. Messages
 * the factory knows must come back as the same type and re-encode to identical bytes. The
 * service's own requests get null from the factory and are decoded by a blank instance of their
 * class. Further tests cover a corrupted header, an unknown opcode, and how XssBasePlayWave.Create
 * chooses its class from a prompt file on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalleNia.XriCall;
using TalleNia.XriPipes.Messages;
using Xunit;

namespace Xri.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// One random GUID's 16 bytes, shared by every sample in a run; the tests only compare
        /// frames with each other, so any id value serves.
        /// </summary>
        private static readonly byte[] ServerId = Guid.NewGuid().ToByteArray();

        private static byte[] Frame(XriStreamingServerMessage msg)
        {
            var str = new MemoryStream();
            // The whole frame, header included, is what the tests compare and feed back into
            // Parse.
            msg.Encode(new BinaryWriter(str));
            return str.ToArray();
        }

        /// <summary>
        /// Reads a frame as the pipe server does: the header is validated, then the factory decodes it.
        /// </summary>
        private static XriStreamingServerMessage Parse(byte[] frame)
        {
            ushort opcode;
            int bodyLength;
            ushort bodyHash;
            Assert.True(XriStreamingServerMessage.ValidateHeader(frame, frame.Length, out opcode, out bodyLength, out bodyHash));
            // The header's body length must cover exactly the bytes after the base-class part, so
            // a frame with extra or missing body bytes fails here.
            Assert.Equal(frame.Length - XriStreamingServerMessage.SIZE_OF_BASE_CLASS, bodyLength);
            // The factory reads from the start of the frame, header included; it gives null for an
            // opcode it does not decode, as the request and 0x1234 cases rely on.
            return new XssMessageFactory().ParseMessage(new BinaryReader(new MemoryStream(frame)), opcode);
        }

        /// <summary>
        /// One sample for each message type the factory decodes; MessageId -2 shows that a negative
        /// id must also survive the round trip.
        /// </summary>
        public static IEnumerable<object[]> FactoryMessages()
        {
            // XssVersionInfo is created by reflection from its full name in the assembly that
            // holds XssPong, and its Version property is also set by reflection.
            var version = (XriStreamingServerMessage)Activator.CreateInstance(typeof(XssPong).Assembly.GetType("TalleNia.XriPipes.Messages.XssVersionInfo"));
            version.GetType().GetProperty("Version").SetValue(version, 0x0102030405UL);
            return new[]
            {
                new object[] { new XssSetupPcmToIpscResp { MessageId = 7, ServerType = 3, Result = 1, ServerId = ServerId } },
                new object[] { new XssTeardown(ServerId) { MessageId = 8 } },
                new object[] { new XssEventFirstRadioAudio { ServerId = ServerId } },
                new object[] { new XssEventLostAudio { ServerId = ServerId } },
                new object[] { new XssEventMaxCallTimeExceeded { ServerId = ServerId } },
                new object[] { new XssEventSendBufferDry { ServerId = ServerId } },
                new object[] { new XssEventPhoneDtmf { ServerId = ServerId, Digit = '#', PressEvent = DtmfPressEventType.Start } },
                new object[] { new XssAck { MessageId = -2 } },
                new object[] { new XssNak { MessageId = 9 } },
                new object[] { new XssPing { MessageId = 10 } },
                new object[] { new XssPong { MessageId = 11 } },
                new object[] { version },
            };
        }

        [Theory]
        [MemberData(nameof(FactoryMessages))]
        public void Factory_DecodesEachMessageItLists(XriStreamingServerMessage msg)
        {
            var frame = Frame(msg);
            var parsed = Parse(frame);
            // Same type plus byte-identical re-encoding means every field Decode reads is written
            // back unchanged by Encode.
            Assert.IsType(msg.GetType(), parsed);
            Assert.Equal(frame, Frame(parsed));
        }

        /// <summary>
        /// Each request is paired with a blank instance of the same class; Decode fills that
        /// instance from the frame.
        /// </summary>
        public static IEnumerable<object[]> RequestMessages()
        {
            return new[]
            {
                new object[] { new XssSetupGroupInterconnect { MessageId = 1, EncodeTgtId = 200, PcmReceivePort = 4000, TargetType = 2 }, new XssSetupGroupInterconnect() },
                new object[] { new XssPromptToInterconnectGroupCall { SessionId = ServerId, IpscReceivePort = 4001, MaxCallTimeMs = 60000 }, new XssPromptToInterconnectGroupCall() },
                new object[] { new XssPlayWave(3) { ServerId = ServerId, PlayDirection = 2 }, new XssPlayWave(0) },
                new object[] { new XssPlayWaveFile(5) { ServerId = ServerId, PlayDirection = 1 }, new XssPlayWaveFile(0) },
                new object[] { new XssAddTarget { ServerId = ServerId, IpAddr = "127.0.0.1", Port = 5000, TargetType = XssAddTarget.XSS_TARGET_TYPE_CLIENT }, new XssAddTarget() },
            };
        }

        /// <summary>
        /// The requests the service sends are not the factory's: it gives null, and the request's own
        /// class decodes them.
        /// </summary>
        [Theory]
        [MemberData(nameof(RequestMessages))]
        public void Requests_RoundTripThroughTheirOwnClass(XriStreamingServerMessage msg, XriStreamingServerMessage fresh)
        {
            var frame = Frame(msg);
            // A valid header with an opcode the factory does not take gives null, not an
            // exception.
            Assert.Null(Parse(frame));
            fresh.Decode(new BinaryReader(new MemoryStream(frame)));
            // Re-encoding the filled blank must reproduce the original frame byte for byte.
            Assert.Equal(frame, Frame(fresh));
        }

        [Fact]
        public void Header_BadHashIsRefusedAndUnknownOpcodeGivesNull()
        {
            var frame = Frame(new XssPing());
            // Flipping the lowest bit of the byte at index SIZE_OF_HEADER_CHECKSUMMED must make
            // the header check fail.
            frame[XriStreamingServerMessage.SIZE_OF_HEADER_CHECKSUMMED] ^= 0x01;
            ushort opcode;
            int bodyLength;
            ushort bodyHash;
            Assert.False(XriStreamingServerMessage.ValidateHeader(frame, frame.Length, out opcode, out bodyLength, out bodyHash));
            // On a refused header the opcode out value stays 0.
            Assert.Equal(0, opcode);

            // Even a well-formed ping frame gives null when it is paired with an opcode the
            // factory does not know.
            Assert.Null(new XssMessageFactory().ParseMessage(new BinaryReader(new MemoryStream(Frame(new XssPing()))), 0x1234));
        }

        [Fact]
        public void PlayWave_UsesThePromptFileWhenItExists()
        {
            var path = "/trident/promptfiles/TONE_KEYUP";
            // With no prompt file present, Create gives the plain XssPlayWave; this assumes the
            // file does not exist when the test starts.
            Assert.IsType<XssPlayWave>(XssBasePlayWave.Create(XriStreamingServerMessage.TONE_KEYUP));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // An empty file is enough: its existence alone switches Create to XssPlayWaveFile,
            // which carries the path.
            File.WriteAllBytes(path, new byte[0]);
            try
            {
                var msg = Assert.IsType<XssPlayWaveFile>(XssBasePlayWave.Create(XriStreamingServerMessage.TONE_KEYUP));
                Assert.Equal(path, msg.FilePath);
            }
            finally
            {
                // Deleting the file in finally leaves the first case true for later runs.
                File.Delete(path);
            }
        }
    }
}
