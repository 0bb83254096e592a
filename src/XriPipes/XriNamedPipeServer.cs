using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using TalleNia.MethodExtensions;
using TalleNia.Util;
using TalleNia.XriPipes.Messages;
using TalleNia.XriPipes.XriStreamingServer;

namespace TalleNia.XriPipes
{
    /// <summary>
    /// The named-pipe server the streaming server connects to, one connection at a time. Incoming bytes
    /// go through a ByteRingBuffer; a whole message (a header that starts with the start word and has the
    /// right header hash, then its body with the right hash)
    /// is decoded by XssMessageFactory and raised on OnMessage. Bytes that do not start a valid header are
    /// dropped one at a time until one does.
    /// </summary>
    public class XriNamedPipeServer
    {
        /// <summary>
        /// Tells whether a received message is the one a transaction waits for.
        /// </summary>
        public delegate bool XriNpsMsgValidationHandler(XriStreamingServerMessage msg);

        private readonly string pipeName;
        private readonly XriDebug debug = XriDebug.GetInstance();
        private readonly XssMessageFactory factory = new XssMessageFactory();
        private readonly ByteRingBuffer ring = new ByteRingBuffer();
        private readonly byte[] header = new byte[XriStreamingServerMessage.SIZE_OF_BASE_CLASS];
        private readonly object writeLock = new object();
        private int headerFill;
        private byte[] frame;
        private int frameFill;
        private ushort frameOpcode;
        private ushort frameBodyHash;
        private int lastMessageId;
        private NamedPipeServerStream pipe;

        public XriNamedPipeServer(string pipeName)
        {
            this.pipeName = pipeName;
        }

        /// <summary>
        /// Raised with each message received, on the pipe's reader thread.
        /// </summary>
        public event XriNpServerListener OnMessage;

        public void AddListener(IStreamingServerListener listener)
        {
            this.OnMessage += listener.OnData;
        }

        public void Start()
        {
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Writes a message to the streaming server; a message without an id gets the next one. Without a
        /// streaming server the message is dropped.
        /// </summary>
        public void Send(XriStreamingServerMessage msg)
        {
            if (msg.MessageId == 0)
                msg.MessageId = Interlocked.Increment(ref this.lastMessageId);
            var str = new MemoryStream();
            msg.Encode(new BinaryWriter(str));
            try
            {
                lock (this.writeLock)
                    this.pipe.Write(str.ToArray(), 0, (int)str.Length);
                this.debug.LogLine(DebugLvl.NPS_MSG, "Sent to streaming server:{0}", msg);
            }
            catch (Exception e)
            {
                this.debug.LogLine(DebugLvl.XRI_ERR, "Could not send to the streaming server ({0}):{1}", e.Message, msg);
            }
        }

        /// <summary>
        /// Takes the bytes of one read and raises every message they complete.
        /// </summary>
        private void Receive(byte[] buf, int len)
        {
            this.ring.Write(buf, 0, len);
            while (true)
            {
                if (this.frame == null)
                {
                    this.headerFill += this.ring.Read(this.header, this.headerFill, this.header.Length - this.headerFill);
                    if (this.headerFill < this.header.Length)
                        return;
                    int bodyLength;
                    if (this.header[0] != XriStreamingServerMessage.START_WORD_LOW || this.header[1] != XriStreamingServerMessage.START_WORD_HIGH
                        || !XriStreamingServerMessage.ValidateHeader(this.header, this.header.Length, out this.frameOpcode, out bodyLength, out this.frameBodyHash))
                    {
                        Array.Copy(this.header, 1, this.header, 0, this.header.Length - 1);
                        this.headerFill--;
                        continue;
                    }
                    this.frame = new byte[this.header.Length + bodyLength];
                    this.header.CopyTo(this.frame, 0);
                    this.frameFill = this.header.Length;
                    this.headerFill = 0;
                }
                this.frameFill += this.ring.Read(this.frame, this.frameFill, this.frame.Length - this.frameFill);
                if (this.frameFill < this.frame.Length)
                    return;
                var whole = this.frame;
                this.frame = null;
                var bodyLen = whole.Length - this.header.Length;
                if (bodyLen == 0 || TridentCommon.ByteShift.Fletcher16(whole, this.header.Length, bodyLen) == this.frameBodyHash)
                    this.Deliver(this.factory.ParseMessage(new BinaryReader(new MemoryStream(whole)), this.frameOpcode));
                else
                    this.debug.LogLine(DebugLvl.NPS_MSG, "Dropped a streaming server message with a bad body hash, opcode {0}", this.frameOpcode);
            }
        }

        private void Deliver(XriStreamingServerMessage msg)
        {
            if (msg != null)
                this.OnMessage.SafeInvoke(msg);
        }

        private void Serve()
        {
            while (true)
            {
                using (var server = new NamedPipeServerStream(this.pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte))
                {
                    server.WaitForConnection();
                    this.pipe = server;
                    this.debug.LogLine(DebugLvl.XRI_CON, "Streaming server connected on pipe {0}", this.pipeName);
                    var buf = new byte[4096];
                    try
                    {
                        int read;
                        while ((read = server.Read(buf, 0, buf.Length)) > 0)
                            this.Receive(buf, read);
                    }
                    catch (IOException)
                    {
                    }
                    this.debug.LogLine(DebugLvl.XRI_CON, "Streaming server left pipe {0}", this.pipeName);
                }
            }
        }
    }
}
