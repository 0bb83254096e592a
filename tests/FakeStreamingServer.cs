using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using TalleNia.XriPipes.Messages;

namespace Xri.Tests
{
    /// <summary>
    /// The streaming server's end of the service's pipe, played by a test: it writes raw bytes and
    /// queues every frame the service sends.
    /// </summary>
    public sealed class FakeStreamingServer
    {
        private readonly NamedPipeClientStream pipe;
        private readonly BlockingCollection<byte[]> frames = new BlockingCollection<byte[]>();

        public FakeStreamingServer(string pipeName)
        {
            this.pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            this.pipe.Connect(10000);
            new Thread(() =>
            {
                while (true)
                {
                    var header = new byte[XriStreamingServerMessage.SIZE_OF_BASE_CLASS];
                    this.pipe.ReadExactly(header);
                    var frame = new byte[header.Length + BitConverter.ToInt32(header, 2)];
                    header.CopyTo(frame, 0);
                    this.pipe.ReadExactly(frame, header.Length, frame.Length - header.Length);
                    if (this.AutoAnswer)
                        this.Answer(frame);
                    this.frames.Add(frame);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// While set, requests are answered as the streaming server answers them: a setup with a new
        /// server id (LastServerId), a prompt play with an ACK and the send-buffer-dry event, others with
        /// an ACK.
        /// </summary>
        public bool AutoAnswer { get; set; }

        public byte[] LastServerId { get; private set; }

        private void Answer(byte[] frame)
        {
            var opcode = BitConverter.ToUInt16(frame, 6);
            var messageId = MessageId(frame);
            if (opcode == XriStreamingServerMessage.XSS_SETUP_REQ)
            {
                this.LastServerId = Guid.NewGuid().ToByteArray();
                this.Write(Frame(new XssSetupPcmToIpscResp { MessageId = messageId, ServerType = frame[16], Result = XssMessageConstants.XSS_RESULT_PASS, ServerId = this.LastServerId }));
                return;
            }
            this.Write(Frame(new XssAck { MessageId = messageId }));
            if (opcode == XriStreamingServerMessage.XSS_PLAY_WAV || opcode == XriStreamingServerMessage.XSS_PLAY_WAV_FILE)
                this.Write(Frame(new XssEventSendBufferDry { ServerId = frame.Skip(20).Take(16).ToArray() }));
        }

        public static byte[] Frame(XriStreamingServerMessage msg)
        {
            var str = new MemoryStream();
            msg.Encode(new BinaryWriter(str));
            return str.ToArray();
        }

        public void Write(byte[] bytes)
        {
            this.pipe.Write(bytes, 0, bytes.Length);
            this.pipe.Flush();
        }

        /// <summary>
        /// The next frame the service sent with this opcode and, when given, this server id first in its
        /// body (others are skipped); it throws after 10 s.
        /// </summary>
        public byte[] Read(int opcode, byte[] serverId = null)
        {
            byte[] frame;
            while (this.frames.TryTake(out frame, 10000))
            {
                if (BitConverter.ToUInt16(frame, 6) == opcode && (serverId == null || frame.Skip(16).Take(16).SequenceEqual(serverId)))
                    return frame;
            }
            throw new TimeoutException("no message with opcode " + opcode);
        }

        public static int MessageId(byte[] frame)
        {
            return BitConverter.ToInt32(frame, 8);
        }
    }
}
