using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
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
                    this.frames.Add(frame);
                }
            }) { IsBackground = true }.Start();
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
        /// The next frame the service sent with this opcode (others are skipped); it throws after 10 s.
        /// </summary>
        public byte[] Read(int opcode)
        {
            byte[] frame;
            while (this.frames.TryTake(out frame, 10000))
            {
                if (BitConverter.ToUInt16(frame, 6) == opcode)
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
