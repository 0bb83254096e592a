using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TalleNia.Xrc.TrustedConnection.Messages;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Xri.Tests
{
    /// <summary>
    /// The far end of one trusted connection, played by a test: it accepts the service's connection,
    /// writes frames and reads the service's frames.
    /// </summary>
    public sealed class FakeSite : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private NetworkStream stream;

        public FakeSite()
        {
            this.listener.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
        }

        public void Accept()
        {
            this.stream = this.listener.AcceptTcpClient().GetStream();
        }

        public static byte[] Frame(XrcTcMsg msg)
        {
            var str = new MemoryStream();
            msg.Encode(str);
            return str.ToArray();
        }

        public void Write(params byte[][] frames)
        {
            foreach (var frame in frames)
                this.stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Reads the frames the service sends up to the next one with this opcode; returns its message id.
        /// </summary>
        public byte[] ReadFrame(XrcTcMsgOpCode opcode)
        {
            var header = new byte[XrcTcMsg.HEADER_LEN];
            do
            {
                this.stream.ReadExactly(header);
                var len = XrcTcMsg.GetLen(header);
                if (len > 0)
                    this.stream.ReadExactly(new byte[len + 2]);
            }
            while (XrcTcMsg.GetOpCode(header) != opcode);
            return header.Skip(2).Take(16).ToArray();
        }

        public void Dispose()
        {
            if (this.stream != null)
                this.stream.Socket.Close();
            this.listener.Stop();
        }

        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until)
                    throw new TimeoutException("condition not met");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Reads text from a socket until it holds expected; returns all read.
        /// </summary>
        public static string ReadUntil(Socket socket, string expected)
        {
            var text = new StringBuilder();
            var buf = new byte[4096];
            socket.ReceiveTimeout = 10000;
            while (!text.ToString().Contains(expected))
            {
                var read = socket.Receive(buf);
                if (read == 0)
                    break;
                text.Append(Encoding.ASCII.GetString(buf, 0, read));
            }
            return text.ToString();
        }
    }
}
