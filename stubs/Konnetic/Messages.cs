// Stand-in for the Konnetic SIP SDK (see Konnetic.csproj): SIP requests and responses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Konnetic.Common.Collections.Generic;
using Konnetic.Signalling.Sip.Advanced;

namespace Konnetic.Signalling.Sip
{
    public enum SipStatusCode
    {
        Trying = 100,
        Ringing = 180,
        Ok = 200,
        Unauthorized = 401,
        CallTransactionDoesNotExist = 481,
        RequestTerminated = 487,
        Decline = 603
    }

    public static class SipStatusCodes
    {
        public const SipStatusCode Trying = SipStatusCode.Trying;
        public const SipStatusCode Ringing = SipStatusCode.Ringing;
        public const SipStatusCode OK = SipStatusCode.Ok;
        public const SipStatusCode Unauthorized = SipStatusCode.Unauthorized;
        public const SipStatusCode RequestTerminated = SipStatusCode.RequestTerminated;
        public const SipStatusCode Decline = SipStatusCode.Decline;
    }

    public static class SipMethods
    {
        public const string Invite = "INVITE";
        public const string Ack = "ACK";
        public const string Bye = "BYE";
        public const string Cancel = "CANCEL";
        public const string SipOptions = "OPTIONS";
    }

    /// <summary>
    /// The headers the stack works with are kept typed; any other header is kept as it came, or as added.
    /// </summary>
    public abstract class SipMessage
    {
        private readonly List<HeaderFieldBase> headers = new List<HeaderFieldBase>();

        protected SipMessage()
        {
            this.ViaHeaders = new HeaderFieldCollection<ViaHeaderField>();
            this.ContactHeaders = new HeaderFieldCollection<ContactHeaderField>();
        }

        public HeaderFieldCollection<ViaHeaderField> ViaHeaders { get; private set; }

        public AddressHeaderFieldBase From { get; set; }

        public AddressHeaderFieldBase To { get; set; }

        public CallIdHeaderFieldBase CallId { get; set; }

        public int CSeq { get; set; }

        public string CSeqMethod { get; set; }

        public HeaderFieldCollection<ContactHeaderField> ContactHeaders { get; private set; }

        public ContentTypeHeaderField ContentType { get; set; }

        public byte[] Body { get; set; }

        public void AddHeader(HeaderFieldBase header)
        {
            this.headers.Add(header);
        }

        protected abstract string StartLine { get; }

        protected virtual IEnumerable<HeaderFieldBase> OtherHeaders
        {
            get { return this.headers; }
        }

        /// <summary>
        /// The message as sent: headers with one name are joined on one line, Content-Length counts the body.
        /// </summary>
        public byte[] GetBytes()
        {
            var text = new StringBuilder(this.StartLine).Append("\r\n");
            this.ViaHeaders.ForEach(via => text.Append("Via: ").Append(via).Append("\r\n"));
            text.Append("From: ").Append(this.From).Append("\r\nTo: ").Append(this.To).Append("\r\nCall-ID: ").Append(this.CallId)
                .Append("\r\nCSeq: ").Append(this.CSeq).Append(' ').Append(this.CSeqMethod).Append("\r\n");
            this.ContactHeaders.ForEach(contact => text.Append("Contact: ").Append(contact).Append("\r\n"));
            foreach (var group in this.OtherHeaders.GroupBy(header => header.Name))
                text.Append(group.Key).Append(": ").Append(string.Join(", ", group.Select(header => header.Value))).Append("\r\n");
            if (this.ContentType != null)
                text.Append("Content-Type: ").Append(this.ContentType).Append("\r\n");
            var body = this.Body ?? new byte[0];
            text.Append("Content-Length: ").Append(body.Length).Append("\r\n\r\n");
            return Encoding.UTF8.GetBytes(text.ToString()).Concat(body).ToArray();
        }

        public override string ToString()
        {
            return Encoding.UTF8.GetString(this.GetBytes());
        }
    }

    public class SipRequest : SipMessage
    {
        public SipRequest()
        {
            this.AuthorizationHeaders = new HeaderFieldCollection<AuthorizationHeaderField>();
        }

        public string Method { get; internal set; }

        public SipUri RequestUri { get; set; }

        public HeaderFieldCollection<AuthorizationHeaderField> AuthorizationHeaders { get; private set; }

        /// <summary>
        /// Null until the request is sent or received.
        /// </summary>
        public Transaction Transaction { get; internal set; }

        /// <summary>
        /// Raised for each provisional and final response to this request.
        /// </summary>
        public event EventHandler<SipResponseEventArgs> ResponseReceived;

        /// <summary>
        /// Raised when no (final) response came in time, or the request could not be sent.
        /// </summary>
        public event EventHandler<SipMessageEventArgs> MessageExpired;

        protected override string StartLine
        {
            get { return this.Method + " " + this.RequestUri + " SIP/2.0"; }
        }

        protected override IEnumerable<HeaderFieldBase> OtherHeaders
        {
            get { return new[] { new HeaderFieldBase("Max-Forwards", "70") }.Concat(this.AuthorizationHeaders).Concat(base.OtherHeaders); }
        }

        /// <summary>
        /// Answers this received request on the connection it came in on.
        /// </summary>
        public void SendResponse(SipStatusCode code)
        {
            ((ServerTransaction)this.Transaction).Core.SendResponse(new SipResponse(this, code));
        }

        internal void OnResponse(SipResponse response)
        {
            var handler = this.ResponseReceived;
            if (handler != null)
                handler(this, new SipResponseEventArgs { Response = response });
        }

        internal void OnExpired()
        {
            var handler = this.MessageExpired;
            if (handler != null)
                handler(this, new SipMessageEventArgs { Message = this });
        }

        /// <summary>
        /// A new request out of any dialog: the Request-URI and To are the target.
        /// </summary>
        protected static T Create<T>(SipUri to, SipUri from) where T : SipRequest, new()
        {
            var request = new T();
            request.RequestUri = to;
            request.To = new AddressHeaderFieldBase(to, null);
            request.From = new AddressHeaderFieldBase(from, null) { Tag = SipCore.NewTag() };
            request.CallId = CallIdHeaderFieldBase.NewCallId();
            request.CSeq = 1;
            return request;
        }
    }

    public class InviteRequest : SipRequest
    {
        public InviteRequest()
        {
            this.Method = this.CSeqMethod = SipMethods.Invite;
        }

        public static InviteRequest CreateInviteRequest(SipUri to, SipUri from)
        {
            return Create<InviteRequest>(to, from);
        }
    }

    public class AckRequest : SipRequest
    {
        public AckRequest()
        {
            this.Method = this.CSeqMethod = SipMethods.Ack;
        }

        /// <summary>
        /// The ACK of a 2xx: sent to the answer's Contact, in its dialog.
        /// </summary>
        public static AckRequest CreateAck(SipResponse ok)
        {
            var ack = new AckRequest();
            ack.RequestUri = ok.ContactHeaders.Count > 0 ? ok.ContactHeaders[0].Uri : ok.Request.RequestUri;
            ack.From = ok.From;
            ack.To = ok.To;
            ack.CallId = ok.CallId;
            ack.CSeq = ok.CSeq;
            return ack;
        }
    }

    public class ByeRequest : SipRequest
    {
        public ByeRequest()
        {
            this.Method = this.CSeqMethod = SipMethods.Bye;
        }

        public static ByeRequest CreateByeRequest(SipUri to, SipUri from)
        {
            return Create<ByeRequest>(to, from);
        }
    }

    public class CancelRequest : SipRequest
    {
        public CancelRequest()
        {
            this.Method = this.CSeqMethod = SipMethods.Cancel;
        }

        /// <summary>
        /// Cancels a sent INVITE: same Request-URI, Call-ID, From, To, CSeq number and top Via.
        /// </summary>
        public static CancelRequest CreateCancelRequest(SipRequest invite)
        {
            var cancel = new CancelRequest();
            cancel.RequestUri = invite.RequestUri;
            cancel.From = invite.From;
            cancel.To = invite.To;
            cancel.CallId = invite.CallId;
            cancel.CSeq = invite.CSeq;
            cancel.ViaHeaders.AddRange(invite.ViaHeaders.Take(1));
            return cancel;
        }
    }

    public class OptionsRequest : SipRequest
    {
        public OptionsRequest()
        {
            this.Method = this.CSeqMethod = SipMethods.SipOptions;
        }

        public static OptionsRequest CreateOptionsRequest(SipUri to, SipUri from)
        {
            return Create<OptionsRequest>(to, from);
        }
    }

    public class SipResponse : SipMessage
    {
        /// <summary>
        /// A response to request: its Vias, From, To (with the transaction's tag past 100), Call-ID and CSeq.
        /// </summary>
        public SipResponse(SipRequest request, SipStatusCode code)
        {
            this.Request = request;
            this.StatusCode = code;
            this.ReasonPhrase = Reason(code);
            this.ViaHeaders.AddRange(request.ViaHeaders);
            this.From = request.From;
            this.To = request.To.Copy();
            var transaction = request.Transaction as ServerTransaction;
            if (this.To.Tag == null && code > SipStatusCode.Trying && transaction != null)
                this.To.Tag = transaction.ToTag;
            this.CallId = request.CallId;
            this.CSeq = request.CSeq;
            this.CSeqMethod = request.CSeqMethod;
            this.WwwAuthenticateHeaders = new HeaderFieldCollection<WwwAuthenticateHeaderField>();
        }

        internal SipResponse(SipStatusCode code, string reasonPhrase)
        {
            this.StatusCode = code;
            this.ReasonPhrase = reasonPhrase;
            this.WwwAuthenticateHeaders = new HeaderFieldCollection<WwwAuthenticateHeaderField>();
        }

        public SipStatusCode StatusCode { get; private set; }

        public string ReasonPhrase { get; private set; }

        public HeaderFieldCollection<WwwAuthenticateHeaderField> WwwAuthenticateHeaders { get; private set; }

        /// <summary>
        /// The request this answers.
        /// </summary>
        public SipRequest Request { get; internal set; }

        protected override string StartLine
        {
            get { return "SIP/2.0 " + (int)this.StatusCode + " " + this.ReasonPhrase; }
        }

        protected override IEnumerable<HeaderFieldBase> OtherHeaders
        {
            get { return this.WwwAuthenticateHeaders.Concat(base.OtherHeaders); }
        }

        private static string Reason(SipStatusCode code)
        {
            switch (code)
            {
                case SipStatusCode.Ok: return "OK";
                case SipStatusCode.CallTransactionDoesNotExist: return "Call/Transaction Does Not Exist";
                case SipStatusCode.RequestTerminated: return "Request Terminated";
                default: return code.ToString();
            }
        }
    }

    public class SipRequestEventArgs : EventArgs
    {
        public SipRequest Request { get; set; }
    }

    public class SipResponseEventArgs : EventArgs
    {
        public SipResponse Response { get; set; }
    }

    public class SipMessageEventArgs : EventArgs
    {
        public SipMessage Message { get; set; }
    }
}
