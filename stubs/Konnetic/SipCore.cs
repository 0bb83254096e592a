// Stand-in for the Konnetic SIP SDK (see Konnetic.csproj): the SIP stack over TCP.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Konnetic.Net.Transport;
using Konnetic.Signalling.Sip.Advanced;

namespace Konnetic.Signalling.Sip
{
    /// <summary>
    /// Listens for SIP over TCP and sends requests on a new or a kept connection. A received request gets a
    /// server transaction (a CANCEL is answered here); a response is matched to its request by the top Via's
    /// branch and the CSeq method. A non-2xx final to an INVITE is ACKed here. A request with no final
    /// response (an INVITE: no response at all) after TRANSACTION_TIMEOUT_MS, or that cannot be sent,
    /// expires.
    /// </summary>
    public class SipCore
    {
        /// <summary>
        /// Every request except an ACK gets this single 32 s limit, which is SIP's 64×T1 with T1 at
        /// 500 ms, and nothing is retransmitted, as SIP allows over TCP; the expiry timer checks
        /// every 250 ms, so an expiry can come up to a quarter second late.
        /// </summary>
        private const int TRANSACTION_TIMEOUT_MS = 32000;
        private const int CONNECT_TIMEOUT_MS = 3000;

        private readonly Dictionary<IPEndPoint, SipConnection> connections = new Dictionary<IPEndPoint, SipConnection>();
        private readonly Dictionary<string, ServerTransaction> serverTransactions = new Dictionary<string, ServerTransaction>();
        private readonly Dictionary<string, ClientTransaction> clientTransactions = new Dictionary<string, ClientTransaction>();
        private TcpListener listener;
        private Timer expiryTimer;

        public IPDomainPort LocalAddressPort { get; set; }

        public event EventHandler<DataReceivedEventArgs> DataReceived;

        public event EventHandler<DataSentEventArgs> DataSent;

        public event EventHandler<SipRequestEventArgs> RequestReceived;

        public event EventHandler<TransactionEventArgs> ServerTransactionCreated;

        internal static string NewTag()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        /// <summary>
        /// The protocol argument is ignored: this stub listens and connects only over TCP, where a
        /// SIP stack asked for UDP would use UDP.
        /// </summary>
        public void StartListening(IPEndPoint endPoint, TransportProtocol protocol)
        {
            this.listener = new TcpListener(endPoint);
            this.listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        this.Add(new SipConnection(this, this.listener.AcceptTcpClient()));
                }
                catch (SocketException)
                {
                    // Stop ended the listener.
                }
            }) { IsBackground = true }.Start();
            this.expiryTimer = new Timer(state => this.Expire(), null, 250, 250);
        }

        /// <summary>
        /// Stops listening and closes every kept connection.
        /// </summary>
        public void Stop()
        {
            this.listener.Stop();
            this.expiryTimer.Dispose();
            lock (this.connections)
                this.connections.Values.ToList().ForEach(connection => connection.Close());
        }

        public void SendRequest(SipRequest request)
        {
            this.Send(request, null, () => request.RequestUri.EndPoint);
        }

        /// <summary>
        /// Sends request inside dialog: its Call-ID, URIs, tags, next CSeq and target.
        /// </summary>
        public void SendRequest(SipRequest request, Dialog dialog)
        {
            request.CallId = dialog.CallId;
            request.From = new AddressHeaderFieldBase(dialog.LocalUri, null) { Tag = dialog.LocalTag };
            request.To = new AddressHeaderFieldBase(dialog.RemoteUri, null) { Tag = dialog.RemoteTag };
            request.CSeq = ++dialog.LocalSeq;
            request.RequestUri = dialog.RemoteTarget;
            this.Send(request, dialog.Connection, () => dialog.RemoteTarget.EndPoint);
        }

        public void SendRequestDirect(SipRequest request, DestinationTuple destination)
        {
            this.Send(request, null, () => destination.EndPoint);
        }

        /// <summary>
        /// Sends a response on its request's connection. Only the first final response of a transaction
        /// goes out; a 2xx to an INVITE makes the transaction's dialog.
        /// </summary>
        public void SendResponse(SipResponse response)
        {
            var transaction = (ServerTransaction)response.Request.Transaction;
            lock (transaction)
            {
                if (transaction.FinalSent)
                    return;
                transaction.FinalSent = response.StatusCode >= SipStatusCode.Ok;
            }
            if (transaction.FinalSent)
            {
                lock (this.serverTransactions)
                    this.serverTransactions.Remove(Key(response.Request));
                if (response.StatusCode < (SipStatusCode)300 && response.Request is InviteRequest)
                    transaction.Dialog = new Dialog(response, false, transaction.Connection) { RemoteTarget = Target(response.Request) };
            }
            try
            {
                transaction.Connection.Send(response.GetBytes());
            }
            catch (Exception)
            {
                // The peer is gone; a response is not resent.
            }
        }

        internal void Add(SipConnection connection)
        {
            lock (this.connections)
                this.connections[connection.Remote] = connection;
        }

        internal void Remove(SipConnection connection)
        {
            lock (this.connections)
            {
                SipConnection kept;
                if (this.connections.TryGetValue(connection.Remote, out kept) && kept == connection)
                    this.connections.Remove(connection.Remote);
            }
        }

        internal void OnSent(SipConnection connection, byte[] data)
        {
            var handler = this.DataSent;
            if (handler != null)
                handler(this, new DataSentEventArgs { Destination = connection.Remote, Data = data });
        }

        internal void OnMessage(SipConnection connection, SipMessage message, byte[] data)
        {
            var handler = this.DataReceived;
            if (handler != null)
                handler(this, new DataReceivedEventArgs { Sender = connection.Remote, LocalInterface = connection.Local, Data = new TransportData { Content = data } });
            var request = message as SipRequest;
            if (request != null)
                this.OnRequest(connection, request);
            else
                this.OnResponse(connection, (SipResponse)message);
        }

        private void OnRequest(SipConnection connection, SipRequest request)
        {
            if (!(request is AckRequest))
            {
                var transaction = new ServerTransaction { OriginalRequest = request, Core = this, Connection = connection, ToTag = NewTag() };
                request.Transaction = transaction;
                if (request is CancelRequest)
                {
                    bool found;
                    lock (this.serverTransactions)
                        found = this.serverTransactions.ContainsKey(Key(request, SipMethods.Invite));
                    request.SendResponse(found ? SipStatusCode.Ok : SipStatusCode.CallTransactionDoesNotExist);
                    if (!found)
                        return;
                }
                else
                {
                    lock (this.serverTransactions)
                        this.serverTransactions[Key(request)] = transaction;
                }
                var created = this.ServerTransactionCreated;
                if (created != null)
                    created(this, new TransactionEventArgs { Transaction = transaction });
            }
            var handler = this.RequestReceived;
            if (handler != null)
                handler(this, new SipRequestEventArgs { Request = request });
        }

        private void OnResponse(SipConnection connection, SipResponse response)
        {
            var key = (response.ViaHeaders.Count > 0 ? response.ViaHeaders[0].Branch : null) + " " + response.CSeqMethod;
            ClientTransaction transaction;
            var final = response.StatusCode >= SipStatusCode.Ok;
            lock (this.clientTransactions)
            {
                if (!this.clientTransactions.TryGetValue(key, out transaction))
                    return;
                var request = transaction.Request;
                if (final)
                    this.clientTransactions.Remove(key);
                else if (request is InviteRequest)
                    transaction.Deadline = DateTime.MaxValue;
            }
            response.Request = transaction.Request;
            if (final && response.Request is InviteRequest)
            {
                if (response.StatusCode < (SipStatusCode)300)
                {
                    transaction.Dialog = new Dialog(response, true, connection)
                    {
                        RemoteTarget = response.ContactHeaders.Count > 0 ? response.ContactHeaders[0].Uri : response.Request.RequestUri
                    };
                }
                else
                {
                    var ack = new AckRequest { RequestUri = response.Request.RequestUri, From = response.From, To = response.To, CallId = response.CallId, CSeq = response.CSeq };
                    ack.ViaHeaders.AddRange(response.Request.ViaHeaders.Take(1));
                    this.SendRequest(ack);
                }
            }
            response.Request.OnResponse(response);
        }

        private void Send(SipRequest request, SipConnection connection, Func<IPEndPoint> destination)
        {
            var transaction = request is AckRequest ? null : new ClientTransaction { Request = request, Deadline = DateTime.Now.AddMilliseconds(TRANSACTION_TIMEOUT_MS) };
            try
            {
                if (connection == null || connection.IsClosed)
                    connection = this.Connection(destination());
                if (request.ViaHeaders.Count == 0)
                {
                    var listenPort = ((IPEndPoint)this.listener.LocalEndpoint).Port;
                    request.ViaHeaders.Add(new ViaHeaderField("SIP/2.0/TCP " + connection.Local.Address + ":" + listenPort + ";branch=z9hG4bK" + NewTag()));
                }
                if (transaction != null)
                {
                    request.Transaction = transaction;
                    lock (this.clientTransactions)
                        this.clientTransactions[Key(request)] = transaction;
                }
                connection.Send(request.GetBytes());
            }
            catch (Exception)
            {
                if (transaction != null)
                {
                    lock (this.clientTransactions)
                        this.clientTransactions.Remove(Key(request));
                    ThreadPool.QueueUserWorkItem(state => request.OnExpired());
                }
            }
        }

        /// <summary>
        /// The kept connection to endPoint, or a new one.
        /// </summary>
        private SipConnection Connection(IPEndPoint endPoint)
        {
            lock (this.connections)
            {
                SipConnection connection;
                if (this.connections.TryGetValue(endPoint, out connection) && !connection.IsClosed)
                    return connection;
            }
            var client = new TcpClient(endPoint.AddressFamily);
            try
            {
                if (!client.ConnectAsync(endPoint.Address, endPoint.Port).Wait(CONNECT_TIMEOUT_MS))
                    throw new SocketException((int)SocketError.TimedOut);
            }
            catch (Exception)
            {
                client.Dispose();
                throw;
            }
            var created = new SipConnection(this, client);
            this.Add(created);
            return created;
        }

        private void Expire()
        {
            List<ClientTransaction> expired;
            lock (this.clientTransactions)
            {
                expired = this.clientTransactions.Where(pair => pair.Value.Deadline < DateTime.Now).Select(pair => pair.Value).ToList();
                expired.ForEach(transaction => this.clientTransactions.Remove(Key(transaction.Request)));
            }
            expired.ForEach(transaction => transaction.Request.OnExpired());
        }

        private static string Key(SipRequest request, string method = null)
        {
            return (request.ViaHeaders.Count > 0 ? request.ViaHeaders[0].Branch : null) + " " + (method ?? request.CSeqMethod);
        }

        private static SipUri Target(SipRequest request)
        {
            return request.ContactHeaders.Count > 0 ? request.ContactHeaders[0].Uri : request.From.Uri;
        }
    }

    /// <summary>
    /// One TCP connection: a reader thread frames messages by Content-Length and hands them to the core.
    /// </summary>
    internal class SipConnection
    {
        private readonly SipCore core;
        private readonly TcpClient client;
        private readonly NetworkStream stream;

        internal SipConnection(SipCore core, TcpClient client)
        {
            this.core = core;
            this.client = client;
            this.stream = client.GetStream();
            this.Remote = (IPEndPoint)client.Client.RemoteEndPoint;
            this.Local = (IPEndPoint)client.Client.LocalEndPoint;
            new Thread(this.Read) { IsBackground = true }.Start();
        }

        internal IPEndPoint Remote { get; private set; }

        internal IPEndPoint Local { get; private set; }

        internal bool IsClosed { get; private set; }

        internal void Send(byte[] data)
        {
            lock (this.stream)
                this.stream.Write(data, 0, data.Length);
            this.core.OnSent(this, data);
        }

        internal void Close()
        {
            this.client.Close();
        }

        private void Read()
        {
            var buffer = new List<byte>();
            var chunk = new byte[8192];
            try
            {
                int read;
                while ((read = this.stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.AddRange(chunk.Take(read));
                    while (buffer.Count > 0 && (buffer[0] == '\r' || buffer[0] == '\n'))
                        buffer.RemoveAt(0);
                    var text = Encoding.UTF8.GetString(buffer.ToArray());
                    int headEnd;
                    while ((headEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal)) >= 0)
                    {
                        var head = text.Substring(0, headEnd);
                        var headBytes = Encoding.UTF8.GetByteCount(head) + 4;
                        var length = headBytes + SipParser.ContentLength(head);
                        if (buffer.Count < length)
                            break;
                        var data = buffer.Take(length).ToArray();
                        buffer.RemoveRange(0, length);
                        this.Deliver(head, data.Skip(headBytes).ToArray(), data);
                        while (buffer.Count > 0 && (buffer[0] == '\r' || buffer[0] == '\n'))
                            buffer.RemoveAt(0);
                        text = Encoding.UTF8.GetString(buffer.ToArray());
                    }
                }
            }
            catch (Exception)
            {
                // The connection broke.
            }
            this.IsClosed = true;
            this.core.Remove(this);
            this.client.Close();
        }

        private void Deliver(string head, byte[] body, byte[] data)
        {
            try
            {
                this.core.OnMessage(this, SipParser.Parse(head, body), data);
            }
            catch (Exception e)
            {
                // A message that fails to parse is only traced and dropped, and no response goes
                // back, while SIP has a server answer a malformed request it can read with 400.
                System.Diagnostics.Trace.WriteLine("SIP message dropped: " + e);
            }
        }
    }
}
