/*
 * Keeps one TCP connection to a remote site and exchanges framed XrcTcMsg messages over it, with a
 * writer thread, a reader thread and a ping timer running between StartServer and StopServer.
 * Outgoing messages are queued by Send and written by the writer thread, except keep-alives, which
 * the timer writes directly; both paths share one encode buffer under a monitor. The reader thread
 * assembles incoming bytes into CRC-checked frames, decodes them by opcode and raises OnXrcTcMsg,
 * restarting the ping clock whenever a keep-alive arrives. XrcTcTrans subscribes to OnXrcTcMsg to
 * pair a sent message with the reply carrying the same MessageId, or to report a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TridentCommon.Threading;
using TridentCommon;
using TalleNia.Util;
using TalleNia.Xrc.TrustedConnection.Messages;

namespace TalleNia.Xrc.TrustedConnection
{
    public class XrcTrustedNetServer
    {
        /// <summary>
        /// Interval at which the timer sends a keep-alive and checks for a silent peer.
        /// </summary>
        public const int PING_INTERVAL_MS = 15000;
        /// <summary>
        /// Silence longer than this counts as a lost peer; because it is only checked on timer
        /// ticks, the connection is dropped within about 35000 + 15000 ms of the last keep-alive.
        /// </summary>
        public const int PING_TIMEOUT_MS = 35000;

        public delegate void HandleXrcTcTransResult(XrcTcTrans trans, XrcTcTransResult result);

        /// <summary>
        /// Transaction state: Waiting from a send until a matching reply (Complete) or the timeout
        /// (Timeout).
        /// </summary>
        public enum XrcTcTransResult
        {
            Idle = 0,
            Waiting = 1,
            Timeout = 2,
            Complete = 3,
        }

        #region ACCESSORS

        public int SiteNo { get; set; }

        public int NetworkId { get; set; }

        public string HostAddress { get; set; }

        public int Port { get; set; }

        public bool IsConnected { get; set; }

        /// <summary>
        /// True only while connected and a keep-alive has been decoded within PING_TIMEOUT_MS;
        /// before the first keep-alive, timeLastPingReceived is DateTime.MinValue, so this is
        /// false.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                if (IsConnected)
                    return (DateTime.Now - timeLastPingReceived).TotalMilliseconds < PING_TIMEOUT_MS;
                return false;
            }
        }

        #endregion

        #region EVENTS

        /// <summary>
        /// Lock-free subscription: the combined delegate is swapped in with CompareExchange, and
        /// the loop retries if another thread changed the field between the read and the swap, so
        /// concurrent add/remove calls never lose a handler.
        /// </summary>
        public event XrcTcMsgHandler OnXrcTcMsg
        {
            add
            {
                XrcTcMsgHandler originalValue;
                XrcTcMsgHandler newValue;
                do
                {
                    originalValue = onXrcTcMsg;
                    newValue = (XrcTcMsgHandler)Delegate.Combine(originalValue, value);
                }
                while (originalValue != Interlocked.CompareExchange(ref onXrcTcMsg, newValue, originalValue));
            }
            remove
            {
                XrcTcMsgHandler originalValue;
                XrcTcMsgHandler newValue;
                do
                {
                    originalValue = onXrcTcMsg;
                    newValue = (XrcTcMsgHandler)Delegate.Remove(originalValue, value);
                }
                while (originalValue != Interlocked.CompareExchange(ref onXrcTcMsg, newValue, originalValue));
            }
        }
        private XrcTcMsgHandler onXrcTcMsg;

        #endregion

        private List<XrcTcMsg> inMessages = new List<XrcTcMsg>();     
        /// <summary>
        /// Queue between Send callers and the writer thread; Take blocks until a message is
        /// available.
        /// </summary>
        private BlockingCollection<XrcTcMsg> outMessages = new BlockingCollection<XrcTcMsg>();
        /// <summary>
        /// Drives the timeout check in OnPingTimer; restarted on start and on every keep-alive,
        /// while timeLastPingReceived feeds IsAlive.
        /// </summary>
        private Stopwatch lastPingReceived = new Stopwatch();
        private DateTime timeLastPingReceived = DateTime.MinValue;
        private XriDebug debug = XriDebug.GetInstance();
        private LockWrapper<Object> runningLock = new LockWrapper<object>("XrcTrustedNetServer_runningLock");

        //Read State
        private TcpClient sock;
        private enum ReadState
        {
            ReadingHeader = 0,
            ReadingBody = 1,
        };
        /// <summary>
        /// Reader parser state, touched only by the reader thread: collect a header, then, if it
        /// declares a body, collect body plus a 2-byte CRC.
        /// </summary>
        private ReadState readState = ReadState.ReadingHeader;
        private System.Timers.Timer pingTimer;
        /// <summary>
        /// Number of bytes of the current frame stored in msgBuf so far.
        /// </summary>
        private int msgBufWritePos;
        /// <summary>
        /// Body length taken from the last valid header.
        /// </summary>
        private int msgLen;
        /// <summary>
        /// Frame assembly buffer; grows through CheckResizeReadBuffer only while a body is being
        /// read.
        /// </summary>
        private byte[] msgBuf = new byte[INITIAL_IN_MSG_BUF_SIZE];
        public const int INITIAL_IN_MSG_BUF_SIZE = 5125;
        
        /// <summary>
        /// Reused encode buffer; SendNow locks on it because the writer thread and the ping timer
        /// can both send.
        /// </summary>
        private MemoryStream outStreamBuffer;

        private Thread readerThread; 
        /// <summary>
        /// Volatile so the reader and writer loops see StopServer clear it.
        /// </summary>
        private volatile bool running = false;
        private Thread writerThread;

        public XrcTrustedNetServer(int siteNo, int netId, string hostAddress, int port)
        {
            if (XriDebug.GetInstance()[DebugLvl.XRC_CON])
                XriDebug.GetInstance().LogLine(DebugLvl.XRC_MSG, "Creating a new trusted connection to {0}-{1} {2}:{3}", netId, siteNo, hostAddress, port);
            SiteNo = siteNo;
            NetworkId = netId;
            HostAddress = hostAddress;
            Port = port;

            outStreamBuffer = new MemoryStream();
        }

        /// <summary>
        /// Under runningLock, so a call while already running does nothing. The TcpClient
        /// constructor connects before running is set, so a failed connect throws out of this
        /// method and starts no threads or timer.
        /// </summary>
        public void StartServer()
        {
            using (new Lock(runningLock))
            {
                if (!running)
                {
                    sock = new TcpClient(HostAddress, Port);
                    running = true;
                    lastPingReceived.Restart();
                    writerThread = new Thread(Writer);
                    writerThread.IsBackground = true;
                    writerThread.Start();
                    readerThread = new Thread(Reader);
                    readerThread.IsBackground = true;
                    readerThread.Start();
                    pingTimer = new System.Timers.Timer(PING_INTERVAL_MS);
                    pingTimer.Elapsed += OnPingTimer;
                    pingTimer.Start();
                    IsConnected = true;
                }
            }
        }

        /// <summary>
        /// Runs on a timer pool thread: either tears the connection down for silence or sends a
        /// keep-alive.
        /// </summary>
        private void OnPingTimer(object sender, System.Timers.ElapsedEventArgs args)
        {
            if (IsConnected)
            {
                if (lastPingReceived.ElapsedMilliseconds >= PING_TIMEOUT_MS)
                {
                    StopServer();
                }
                else
                {
                    try
                    {
                        // Keep-alives go straight to the socket instead of through outMessages;
                        // send failures are ignored here and silence detection is left to the
                        // timeout check.
                        SendNow(new XrcTcKeepAlive());
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Under runningLock and guarded by running, so repeated calls from the reader, the timer
        /// and callers only stop once; any exception is logged, not rethrown.
        /// </summary>
        public void StopServer()
        {
            try
            {
                using (new Lock(runningLock))
                {
                    if (running)
                    {
                        IsConnected = false;
                        running = false;
                        if (XriDebug.GetInstance()[DebugLvl.XRC_CON])
                            XriDebug.GetInstance().LogLine(DebugLvl.XRC_CON, "Stopping server to {0}-{1} {2}:{3}", NetworkId, SiteNo, HostAddress, Port);
                        if (readerThread != null && readerThread.IsAlive)
                        {
                            // Interrupt wakes a thread blocked in Take or Sleep; a reader blocked
                            // in Receive is released by closing the socket below.
                            readerThread.Interrupt();
                            readerThread = null;
                        }
                        if (writerThread != null && writerThread.IsAlive)
                        {
                            writerThread.Interrupt();
                            writerThread = null;
                        }
                        if (sock != null)
                        {
                            sock.Close();
                            sock = null;
                        }
                        if (pingTimer != null)
                        {
                            pingTimer.Stop();
                            pingTimer.Elapsed -= OnPingTimer;
                            pingTimer = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (XriDebug.GetInstance()[DebugLvl.XRI_ERR])
                    XriDebug.GetInstance().LogLine(DebugLvl.XRI_ERR, "Exception occurred while trying to stop an XrcTrustedNetServer:  {0}", e);
            }
        }

        /// <summary>
        /// Only enqueues; the message is sent when the writer thread takes it, and while stopped it
        /// simply waits in the queue.
        /// </summary>
        public void Send(XrcTcMsg msg)
        {
            outMessages.Add(msg);
        }

        /// <summary>
        /// Outer loop restarts the inner take-and-send loop after any exception, so one failed send
        /// does not end the thread; it ends when running is false.
        /// </summary>
        private void Writer()
        {
            if (sock != null)
            {
                while (running)
                {
                    try
                    {
                        while (running)
                            SendNow(outMessages.Take());
                    }
                    catch (IOException ioe)
                    {
                        //Normal Behavior
                    }
                    catch (ThreadInterruptedException tie)
                    {
                        //Normal Behavior
                    }
                    catch (Exception e)
                    {
                        if (XriDebug.GetInstance()[DebugLvl.XRI_ERR])
                            XriDebug.GetInstance().LogLine(DebugLvl.XRI_ERR, "Exception on send TcNetServer.SendNow:{0}", e);
                    }
                }
            }
        }

        /// <summary>
        /// Encodes and writes a message synchronously; if the socket is not connected the message
        /// is dropped without error.
        /// </summary>
        private void SendNow(XrcTcMsg msg)
        {
            if (sock.Connected)
            {
                bool lockTaken = false;
                try
                {
                    // The buffer is cleared before each encode, so the lock must cover encode,
                    // copy and send together.
                    Monitor.Enter(outStreamBuffer, ref lockTaken);
                    outStreamBuffer.Position = 0;
                    outStreamBuffer.SetLength(0);
                    msg.Encode(outStreamBuffer);
                    byte[] data = outStreamBuffer.ToArray();
                    sock.Client.Send(data);
                    if (XriDebug.GetInstance()[DebugLvl.XRC_RAW])
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append('[').Append(HostAddress).Append(':').Append(Port).Append("->]");
                        // Raw trace shows at most the first 64 bytes of the frame in hex.
                        HexParser.Reverse(data.Take((int)Math.Min(64, outStreamBuffer.Length)), sb);
                        XriDebug.GetInstance().LogLine(DebugLvl.XRC_RAW, sb.ToString());
                    }
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(outStreamBuffer);
                }
            }
        }

        /// <summary>
        /// Reads raw chunks and feeds them byte by byte through the header/body state machine, so
        /// one chunk may complete several frames or only part of one.
        /// </summary>
        private void Reader()
        {
            if (sock != null)
            {
                Socket sck = sock.Client;
                byte[] readBuf = new byte[1500];
                while (running)
                {
                    if (sck.Connected)
                    {
                        try
                        {
                            int read = sck.Receive(readBuf);
                            if (read > 0)
                            {
                                if (XriDebug.GetInstance()[DebugLvl.XRC_RAW])
                                {
                                    StringBuilder sb = new StringBuilder();
                                    sb.Append('[').Append(HostAddress).Append(':').Append(Port).Append("<-]");
                                    HexParser.Reverse(readBuf.Take(Math.Min(64, read)), sb);
                                    XriDebug.GetInstance().LogLine(DebugLvl.XRC_RAW, sb.ToString());
                                }
                                for (int idx = 0; idx < read; idx++)
                                {
                                    // Buffer full: only a body in progress may grow the buffer; in
                                    // any other case, or if growth fails, the partial frame is
                                    // dropped and this byte starts a new one.
                                    if (msgBufWritePos == msgBuf.Length)
                                    {
                                        // Growth target is the full frame size, capped at double
                                        // the current buffer. Example: with a 5125-byte buffer and
                                        // msgLen 20000, the request is min(20000 + header + 2,
                                        // 10250) = 10250, giving a 10378-byte buffer; the next
                                        // fill asks for up to 20756.
                                        if (readState != ReadState.ReadingBody ||
                                            !CheckResizeReadBuffer((int)Math.Min((long)msgLen + XrcTcMsg.HEADER_LEN + 2, (long)msgBuf.Length * 2)))
                                            ResetRead();
                                    }
                                    msgBuf[msgBufWritePos++] = readBuf[idx];
                                    switch (readState)
                                    {
                                        #region ReadingHeader

                                        case ReadState.ReadingHeader:
                                            // Header is complete once HEADER_LEN bytes are in; its
                                            // CRC-16 CCITT over the first 24 bytes must match the
                                            // CRC stored in the header, otherwise the bytes are
                                            // discarded.
                                            if (msgBufWritePos == XrcTcMsg.HEADER_LEN)
                                            {
                                                var in_crc = XrcTcMsg.GetHeaderCrc(msgBuf);
                                                var calc_crc = ByteShift.GetCrc16CCITT(msgBuf, 0, 24);
                                                if (in_crc == calc_crc)
                                                {
                                                    msgLen = (int)XrcTcMsg.GetLen(msgBuf);
                                                    // Negative lengths, or lengths that would overflow
                                                    // HEADER_LEN + msgLen + 2 as int, are rejected as
                                                    // corrupt.
                                                    if (msgLen < 0 || msgLen > int.MaxValue - XrcTcMsg.HEADER_LEN - 2)
                                                        ResetRead();
                                                    else if (msgLen > 0)
                                                        readState = ReadState.ReadingBody;
                                                    else
                                                    {
                                                        // A header-only frame is complete without a body or
                                                        // body CRC.
                                                        ProcessMessage();
                                                        ResetRead();
                                                    }
                                                }
                                                else
                                                    ResetRead();
                                            }
                                            break;

                                        #endregion

                                        #region ReadingBody

                                        case ReadState.ReadingBody:
                                            // Frame ends after header, body and a 2-byte body CRC;
                                            // the CRC covers only the body bytes.
                                            if (msgBufWritePos == (XrcTcMsg.HEADER_LEN + msgLen + 2))
                                            {
                                                var calc_crc = ByteShift.GetCrc16CCITT(msgBuf, XrcTcMsg.HEADER_LEN, msgLen);
                                                var in_crc = ByteShift.GetUshort(msgBuf, XrcTcMsg.HEADER_LEN + msgLen);
                                                if (in_crc == calc_crc)
                                                {
                                                    ProcessMessage();
                                                    ResetRead();
                                                }
                                                else
                                                {
                                                    ResetRead();
                                                }
                                            }
                                            break;

                                        #endregion
                                    }
                                }
                            }
                            else
                            {
                                // The site closed the connection.
                                Task.Factory.StartNew(StopServer);
                                break;
                            }
                        }
                        catch (SocketException se)
                        {
                            debug.LogLine(DebugLvl.XRI_CON, "Socket Exception in Read:{0}", se);
                            Task.Factory.StartNew(StopServer);
                            break;
                        }
                        catch (IOException ioe)
                        {
                            debug.LogLine(DebugLvl.XRI_CON, "IO Exception in Read:{0}", ioe);
                            Task.Factory.StartNew(StopServer);
                            break;
                        }
                        catch (ThreadInterruptedException tie)
                        {
                            //Normal Behavior.
                        }
                        catch (Exception e)
                        {
                            debug.LogLine(DebugLvl.XRI_ERR, "General Exception in Read:{0}", e);
                            Task.Factory.StartNew(StopServer);
                            break;
                        }
                    }
                    else
                    {
                        // Socket no longer connected: stop asynchronously and leave the thread.
                        Task.Factory.StartNew(StopServer);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Grows msgBuf to at least sizeRequired, keeping the bytes already read; returns false
        /// only if allocation or copy throws, which makes the caller drop the frame.
        /// </summary>
        private bool CheckResizeReadBuffer(int sizeRequired)
        {
            var success = false;
            try
            {
                if (msgBuf.Length < sizeRequired)
                {
                    // 128 spare bytes beyond the request.
                    byte[] newBuf = new byte[sizeRequired + 128];
                    Array.Copy(msgBuf, newBuf, msgBuf.Length);
                    msgBuf = newBuf;
                    if (XriDebug.GetInstance()[DebugLvl.XRI_ERR])
                        XriDebug.GetInstance().LogLine(DebugLvl.XRI_ERR, "Resized Read Buffer to {0}", newBuf.Length);
                }
                success = true;
            }
            catch (Exception e)
            {
                if (XriDebug.GetInstance()[DebugLvl.XRI_ERR])
                    XriDebug.GetInstance().LogLine(DebugLvl.XRI_ERR, "Could not resize the array necessary for the message. {0}", e.ToString()); 
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Discards any partial frame; the buffer keeps its current size.
        /// </summary>
        private void ResetRead()
        {
            msgBufWritePos = 0;
            readState = ReadState.ReadingHeader;
        }

        /// <summary>
        /// Decodes the frame in msgBuf and raises OnXrcTcMsg; unknown opcodes and decode errors are
        /// logged and the frame is skipped, so one bad message does not stop the reader.
        /// </summary>
        private void ProcessMessage()
        {
            ushort opcode = 0;
            try
            {
                msgBufWritePos = 0;
                // The stream starts at the frame's first byte, so the opcode is read from the
                // start of the header and Decode continues from the byte after it.
                MemoryStream readStream = new MemoryStream(msgBuf);
                opcode = ByteShift.GetUshort(readStream);
                XrcTcMsgOpCode xrcTcMsgOpCode = (XrcTcMsgOpCode)opcode;

                if (XrcTcMsg.OpCode2Type.ContainsKey(xrcTcMsgOpCode))
                {
                    // The message type is found in the opcode table and created through its
                    // parameterless constructor.
                    var message = (XrcTcMsg)Activator.CreateInstance(XrcTcMsg.OpCode2Type[xrcTcMsgOpCode]);
                    message.Decode(readStream);
                    // Any decoded keep-alive resets the silence clock used by OnPingTimer and
                    // IsAlive.
                    if (message.OpCode == XrcTcMsgOpCode.KeepAlive)
                    {
                        lastPingReceived.Restart();
                        timeLastPingReceived = DateTime.Now;
                    }
                    // Reading the field once into a local means handlers removed concurrently
                    // cannot make the null check and the call see different values.
                    var handler = onXrcTcMsg;
                    if (handler != null)
                        handler(this, message);
                }
                else
                {
                    if (XriDebug.GetInstance()[DebugLvl.XRC_MSG])
                        XriDebug.GetInstance().LogLine(DebugLvl.XRC_MSG, "Unknown OpCode:{0}", opcode);
                }
            }
            catch (Exception e)
            {
                if (XriDebug.GetInstance()[DebugLvl.XRC_MSG])
                    XriDebug.GetInstance().LogLine(DebugLvl.XRC_MSG, "Error trying to parse message.  OpCode:{0}  Exception:{1}", opcode, e);
            }
        }

        /// <summary>
        /// Each transaction gets its own subscription to this server's messages.
        /// </summary>
        public XrcTcTrans GetTransaction()
        {
            return new XrcTcTrans(this);
        }

        /// <summary>
        /// Single request/reply exchange: Send records the message, queues it and starts a timer;
        /// the first incoming message with the same MessageId completes it, otherwise the timer
        /// marks it Timeout.
        /// </summary>
        public class XrcTcTrans
        {
            public int TimeoutMs { get; set; }

            /// <summary>
            /// Same lock-free compare-and-swap subscription pattern as OnXrcTcMsg.
            /// </summary>
            public event HandleXrcTcTransResult OnTransResult
            {
                add
                {
                    HandleXrcTcTransResult originalValue;
                    HandleXrcTcTransResult newValue;
                    do
                    {
                        originalValue = onTransResult;
                        newValue = (HandleXrcTcTransResult)Delegate.Combine(originalValue, value);
                    }
                    while (originalValue != Interlocked.CompareExchange(ref onTransResult, newValue, originalValue));
                }
                remove
                {
                    HandleXrcTcTransResult originalValue;
                    HandleXrcTcTransResult newValue;
                    do
                    {
                        originalValue = onTransResult;
                        newValue = (HandleXrcTcTransResult)Delegate.Remove(originalValue, value);
                    }
                    while (originalValue != Interlocked.CompareExchange(ref onTransResult, newValue, originalValue));
                }
            }
            private HandleXrcTcTransResult onTransResult;

            /// <summary>
            /// System.Timers.Timer repeats by default, so OnTimeout stops it on the first tick.
            /// </summary>
            private System.Timers.Timer timeoutTimer = new System.Timers.Timer();
            /// <summary>
            /// Serialises OnMessage and OnTimeout so a reply and a timeout cannot both set the
            /// outcome.
            /// </summary>
            private object ResultLocker = new object();

            XrcTrustedNetServer server;

            public int NetworkId { get { return server.NetworkId; } }

            public int SiteId { get { return server.SiteNo; } }

            public XrcTcMsg Sent;

            public XrcTcMsg Received;

            private XrcTcTransResult result;
            /// <summary>
            /// Every assignment raises OnTransResult, including Waiting at the start of each Send.
            /// </summary>
            public XrcTcTransResult Result
            {
                get
                {
                    return result;
                }
                private set
                {
                    result = value;
                    // Complete or Timeout releases the server subscription and stops and disposes
                    // the timer before listeners are told.
                    if (result == XrcTcTransResult.Complete || result == XrcTcTransResult.Timeout)
                    {
                        if (timeoutTimer != null)
                        {
                            server.OnXrcTcMsg -= OnMessage;
                            timeoutTimer.Stop();
                            timeoutTimer.Elapsed -= OnTimeout;
                            timeoutTimer.Dispose();
                        }
                    }
                    if (onTransResult != null)
                        onTransResult(this, result);
                }
            }

            /// <summary>
            /// Subscribes to server messages only if the server is connected at creation; the
            /// default timeout comes from configuration.
            /// </summary>
            internal XrcTcTrans(XrcTrustedNetServer server)
            {
                this.server = server;
                timeoutTimer.Elapsed += OnTimeout;
                if (server.IsConnected)
                    server.OnXrcTcMsg += OnMessage;
                TimeoutMs = XriConfigurationLib.XriConfiguration.GetInstance().DefaultMessageTimeoutMs;
            }

            public void Send(XrcTcMsg msg, int timeoutMs)
            {
                this.TimeoutMs = timeoutMs;
                Send(msg);
            }

            /// <summary>
            /// The timer is stopped before Waiting is set so a tick left over from an earlier send
            /// cannot time out this one.
            /// </summary>
            public void Send(XrcTcMsg msg)
            {
                timeoutTimer.Stop();
                Result = XrcTcTransResult.Waiting;
                timeoutTimer.Interval = TimeoutMs;
                timeoutTimer.Start();
                Sent = msg;
                server.Send(msg);
            }

            /// <summary>
            /// Blocks by polling every 100 ms until the result leaves Waiting, so it returns
            /// Complete or Timeout roughly within timeoutMs plus one poll.
            /// </summary>
            public XrcTcTransResult SendWait(XrcTcMsg header, int timeoutMs)
            {
                TimeoutMs = timeoutMs;
                Send(header);
                while (result == XrcTcTransResult.Waiting)
                    Thread.Sleep(100);
                return result;
            }

            public XrcTcTransResult SendWait(XrcTcMsg header)
            {
                Send(header);
                while (result == XrcTcTransResult.Waiting)
                    Thread.Sleep(100);
                return result;
            }

            /// <summary>
            /// Called for every message the server decodes; only a reply whose MessageId bytes
            /// equal those of Sent completes the transaction.
            /// </summary>
            private void OnMessage(object sender, XrcTcMsg msg)
            {
                if (Sent != null && msg.MessageId.SequenceEqual(Sent.MessageId))
                {
                    lock (ResultLocker)
                    {
                        Received = msg;
                        Result = XrcTcTransResult.Complete;
                    }
                }
            }

            /// <summary>
            /// Sets Timeout only if still Waiting, so a reply that completed first is not
            /// overwritten.
            /// </summary>
            private void OnTimeout(object sender, System.Timers.ElapsedEventArgs args)
            {
                timeoutTimer.Stop();
                lock (ResultLocker)
                {
                    if (Result == XrcTcTransResult.Waiting)
                    {
                        Received = null;
                        Result = XrcTcTransResult.Timeout;
                    }

                }
            }

            /// <summary>
            /// Text of the received reply, or an empty string when there is none.
            /// </summary>
            public override string ToString()
            {
                var str = new StringBuilder();
                if (Received != null)
                {
                    str.Append(Received.ToString());
                }
                return str.ToString();
            }
        }
    }
}
