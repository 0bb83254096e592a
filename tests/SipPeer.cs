/*
 * A fake SIP endpoint over raw TCP. The constructor listens on an ephemeral loopback port and
 * accepts connections on a background thread. Each connection, whether accepted or opened to the
 * service by SendToService, gets a reader thread that cuts the byte stream into messages using the
 * blank line and Content-Length. Messages go into a blocking queue together with their stream.
 * ExpectOn moves queued messages into a held list and returns the first match, keeping the rest
 * for later calls. Dispose stops the listener, and the accept thread then ends on the
 * SocketException that AcceptTcpClient throws.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Xri.Tests
{
    /// <summary>
    /// A SIP peer played by a test over raw TCP: it listens (as a configured line or gateway) and can
    /// connect to the service; every message it gets is queued with the connection it came on. OPTIONS
    /// are answered 200 when AnswerOptions is set.
    /// </summary>
    public sealed class SipPeer : IDisposable
    {
        public const int ServicePort = 5070;

        /// <summary>
        /// Port 0 lets the operating system choose a free port, which Port reports.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Filled by the reader threads; only ExpectOn takes from it.
        /// </summary>
        private readonly BlockingCollection<Tuple<string, NetworkStream>> received = new BlockingCollection<Tuple<string, NetworkStream>>();
        /// <summary>
        /// Messages already taken from the queue but not yet matched, in arrival order; a later
        /// Expect with a different start can still find them. It is guarded by its own lock.
        /// </summary>
        private readonly List<Tuple<string, NetworkStream>> held = new List<Tuple<string, NetworkStream>>();
        /// <summary>
        /// Opened by the first SendToService and reused; replies on it pass through the same reader
        /// and queue.
        /// </summary>
        private NetworkStream toService;

        public SipPeer()
        {
            this.listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        this.Read(this.listener.AcceptTcpClient().GetStream());
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
        }

        public bool AnswerOptions { get; set; }

        /// <summary>
        /// Sends a request to the service (on one connection kept for it).
        /// </summary>
        public void SendToService(string message)
        {
            if (this.toService == null)
                this.Read(this.toService = new TcpClient("127.0.0.1", ServicePort).GetStream());
            Write(this.toService, message);
        }

        /// <summary>
        /// The first message received (now or within the timeout) that starts with start and, when callId
        /// is given, belongs to that call; null when none came.
        /// </summary>
        public string Expect(string start, string callId = null, int timeoutMs = 10000)
        {
            return this.ExpectOn(start, callId, timeoutMs).Item1;
        }

        /// <summary>
        /// Returns the stream too, so a caller can answer on the connection the message came in on;
        /// gives (null, null) on timeout.
        /// </summary>
        public Tuple<string, NetworkStream> ExpectOn(string start, string callId = null, int timeoutMs = 10000)
        {
            // The deadline is fixed once. Each pass scans held first and then waits only for the
            // time left; for example, after 9990 ms of a 10000 ms timeout it waits just 10 ms.
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (true)
            {
                lock (this.held)
                {
                    // start is an ordinal prefix match; callId, when given, must equal the Call-ID
                    // header value exactly.
                    var found = this.held.FirstOrDefault(message => message.Item1.StartsWith(start, StringComparison.Ordinal)
                        && (callId == null || Header(message.Item1, "Call-ID") == callId));
                    if (found != null)
                    {
                        this.held.Remove(found);
                        return found;
                    }
                }
                Tuple<string, NetworkStream> next;
                var left = (int)(until - DateTime.Now).TotalMilliseconds;
                if (left <= 0 || !this.received.TryTake(out next, left))
                    return Tuple.Create<string, NetworkStream>(null, null);
                // A message that did not match joins held, and the next pass scans it along with
                // the rest.
                lock (this.held)
                    this.held.Add(next);
            }
        }

        public static string Header(string message, string name)
        {
            // Multiline anchors each header line and the lazy capture stops at the CR of CRLF. The
            // name is case-insensitive and goes into the pattern unescaped. The first matching
            // line wins, and an absent header gives null.
            var match = Regex.Match(message, "^" + name + @":\s*(.*?)\r$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// A response to request: its Via, From, To (tagged), Call-ID and CSeq, with an optional body.
        /// </summary>
        public static string Response(string request, string status, string extra = "", string body = "")
        {
            // A To header that has no tag gets ";tag=peer". extra must end with its own CRLF, and
            // Content-Length counts the UTF-8 bytes of the body.
            var to = Header(request, "To");
            return "SIP/2.0 " + status + "\r\nVia: " + Header(request, "Via") + "\r\nFrom: " + Header(request, "From") + "\r\nTo: " + to
                + (to.Contains(";tag=") ? string.Empty : ";tag=peer") + "\r\nCall-ID: " + Header(request, "Call-ID") + "\r\nCSeq: "
                + Header(request, "CSeq") + "\r\n" + extra + "Content-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body;
        }

        public static void Write(NetworkStream stream, string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            // Only the listener stops; open connections and their background reader threads are
            // left as they are.
            this.listener.Stop();
        }

        private void Read(NetworkStream stream)
        {
            new Thread(() =>
            {
                // text holds the received text that has not yet formed a complete message, across
                // reads.
                var text = string.Empty;
                var buffer = new byte[8192];
                try
                {
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        text += Encoding.UTF8.GetString(buffer, 0, read);
                        int end;
                        // The inner loop pulls out every complete message in the buffer, since one
                        // read can carry several.
                        while ((end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal)) >= 0)
                        {
                            // The header part up to end + 2 keeps the last header's CRLF so Header
                            // can match it. For example, a blank line at index 100 and
                            // Content-Length 50 make a 154-character message; a missing
                            // Content-Length counts as 0.
                            var length = end + 4 + int.Parse(Header(text.Substring(0, end + 2), "Content-Length") ?? "0");
                            if (text.Length < length)
                                break;
                            var message = text.Substring(0, length);
                            text = text.Substring(length);
                            // With AnswerOptions on, OPTIONS are answered 200 on the same stream
                            // and never queued.
                            if (this.AnswerOptions && message.StartsWith("OPTIONS", StringComparison.Ordinal))
                                Write(stream, Response(message, "200 OK"));
                            else
                                this.received.Add(Tuple.Create(message, stream));
                        }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }
    }
}
