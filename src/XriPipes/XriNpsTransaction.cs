/*
 * Runs one request-and-answer exchange with the streaming server. Send subscribes to the pipe
 * server's OnMessage, starts a one-shot timer and then writes the request. A matching reply or the
 * timer then reaches End, which unsubscribes, disposes the timer, releases SendWait and raises
 * OnStateChange.
 */
using System.Threading;
using TalleNia.XriPipes.Messages;
using XriConfigurationLib;

namespace TalleNia.XriPipes
{
    public enum TransactionState
    {
        Idle,
        Waiting,
        Done,
        Timeout
    }

    /// <summary>
    /// Raised on the thread that ended the transaction: the pipe reader thread for Done, or a timer
    /// thread for Timeout.
    /// </summary>
    public delegate void XriNpsTransactionHandler(TransactionState state, XriNpsTransaction sender);

    /// <summary>
    /// A request to the streaming server and the wait for its answer: Done on the first message with the
    /// request's MessageId or, when CustomMsgValidation has handlers, on the first message one of them
    /// accepts; Timeout after TimeoutMs (by default the settings' DefaultMessageTimeoutMs).
    /// </summary>
    public class XriNpsTransaction
    {
        private readonly XriNamedPipeServer server;
        private readonly ManualResetEventSlim ended = new ManualResetEventSlim();
        private XriStreamingServerMessage sent;
        private System.Timers.Timer timeoutTimer;

        public XriNpsTransaction(XriNamedPipeServer server)
        {
            this.server = server;
            // The timer is built from TimeoutMs inside Send, so a different timeout must be set
            // before Send.
            this.TimeoutMs = XriConfiguration.GetInstance().DefaultMessageTimeoutMs;
        }

        /// <summary>
        /// Raised once, when the transaction ends.
        /// </summary>
        public event XriNpsTransactionHandler OnStateChange;

        public event XriNamedPipeServer.XriNpsMsgValidationHandler CustomMsgValidation;

        public int TimeoutMs { get; set; }

        public TransactionState State { get; private set; }

        public XriStreamingServerMessage Received { get; private set; }

        public void Send(XriStreamingServerMessage msg)
        {
            this.sent = msg;
            this.State = TransactionState.Waiting;
            // Subscribes before writing, so a reply that arrives right after the write is not
            // missed.
            this.server.OnMessage += this.OnMessage;
            this.timeoutTimer = new System.Timers.Timer(this.TimeoutMs) { AutoReset = false };
            this.timeoutTimer.Elapsed += (sender, args) => this.End(TransactionState.Timeout, null);
            this.timeoutTimer.Start();
            this.server.Send(msg);
        }

        /// <summary>
        /// Sends and blocks until the transaction ends.
        /// </summary>
        public TransactionState SendWait(XriStreamingServerMessage msg)
        {
            this.Send(msg);
            this.ended.Wait();
            return this.State;
        }

        private void OnMessage(XriStreamingServerMessage msg)
        {
            var validation = this.CustomMsgValidation;
            var matches = false;
            if (validation == null)
            {
                // The pipe server gives an id of 0 the next id before writing, and sent is that
                // same object. A request sent with id 0 that becomes 7 therefore matches a reply
                // carrying 7.
                matches = msg.MessageId == this.sent.MessageId;
            }
            else
            {
                // Every handler is called, even after one has accepted the message, and any single
                // true is enough to match.
                foreach (XriNamedPipeServer.XriNpsMsgValidationHandler handler in validation.GetInvocationList())
                    matches |= handler(msg);
            }
            if (matches)
                this.End(TransactionState.Done, msg);
        }

        private void End(TransactionState state, XriStreamingServerMessage received)
        {
            // A reply and the timer can both reach End. Under the lock, only the first call finds
            // Waiting and sets the state, and any later call returns here.
            lock (this.ended)
            {
                if (this.State != TransactionState.Waiting)
                    return;
                this.Received = received;
                this.State = state;
            }
            this.server.OnMessage -= this.OnMessage;
            this.timeoutTimer.Dispose();
            this.ended.Set();
            var handler = this.OnStateChange;
            if (handler != null)
                handler(state, this);
        }
    }
}
