// Stand-in for the Konnetic SIP SDK (see Konnetic.csproj): transactions, dialogs and digest authentication.
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Konnetic.Signalling.Sip.Advanced
{
    public abstract class Transaction
    {
        /// <summary>
        /// The dialog an INVITE's 2xx made; null before.
        /// </summary>
        public Dialog Dialog { get; internal set; }
    }

    /// <summary>
    /// A received request: it is answered on its connection, with one To-tag, and with one final response.
    /// </summary>
    public class ServerTransaction : Transaction
    {
        public SipRequest OriginalRequest { get; internal set; }

        internal SipCore Core { get; set; }

        internal SipConnection Connection { get; set; }

        internal string ToTag { get; set; }

        internal bool FinalSent { get; set; }
    }

    /// <summary>
    /// A sent request waiting for its responses until Deadline.
    /// </summary>
    public class ClientTransaction : Transaction
    {
        internal SipRequest Request { get; set; }

        internal DateTime Deadline { get; set; }
    }

    public class TransactionEventArgs : EventArgs
    {
        public Transaction Transaction { get; set; }
    }

    /// <summary>
    /// What a request inside a call needs: Call-ID, both URIs and tags, the peer's target, our CSeq and the
    /// connection.
    /// </summary>
    public class Dialog
    {
        internal Dialog(SipMessage message, bool local, SipConnection connection)
        {
            var localParty = local ? message.From : message.To;
            var remoteParty = local ? message.To : message.From;
            this.CallId = message.CallId.CallId;
            this.LocalUri = localParty.Uri;
            this.LocalTag = localParty.Tag;
            this.RemoteUri = remoteParty.Uri;
            this.RemoteTag = remoteParty.Tag;
            this.LocalSeq = local ? message.CSeq : 0;
            this.Connection = connection;
        }

        internal string CallId { get; set; }

        internal SipUri LocalUri { get; set; }

        internal string LocalTag { get; set; }

        internal SipUri RemoteUri { get; set; }

        internal string RemoteTag { get; set; }

        internal SipUri RemoteTarget { get; set; }

        internal int LocalSeq { get; set; }

        internal SipConnection Connection { get; set; }
    }

    /// <summary>
    /// Digest (RFC 2617) without qop: response = MD5(MD5(user:realm:password):nonce:MD5(method:uri)), in
    /// lower-case hex.
    /// </summary>
    public static class HttpDigestAuthenticator
    {
        public static string CreateNonce()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        public static string CreateResponse(HttpDigestChallengeData data, NetworkCredential credential)
        {
            var ha1 = Md5(credential.UserName + ":" + data.Realm + ":" + credential.Password);
            var ha2 = Md5(data.Method + ":" + data.Uri);
            return Md5(ha1 + ":" + data.Nonce + ":" + ha2);
        }

        private static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }

    /// <summary>
    /// A challenge's realm and nonce with the request's method and Request-URI as written.
    /// </summary>
    public class HttpDigestChallengeData
    {
        public HttpDigestChallengeData(WwwAuthenticateHeaderField challenge, SipRequest request)
        {
            this.Realm = challenge.Realm ?? string.Empty;
            this.Nonce = challenge.Nonce ?? string.Empty;
            this.Method = request.Method;
            this.Uri = request.RequestUri.ToString();
        }

        public string Realm { get; private set; }

        public string Nonce { get; private set; }

        public string Method { get; private set; }

        public string Uri { get; private set; }
    }
}
