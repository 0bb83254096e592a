// Stand-in for the Konnetic SIP SDK (see Konnetic.csproj): SIP URIs and header fields.
using System;
using System.Net;
using Konnetic.Net.Transport;
using Konnetic.Signalling.Sip.Advanced;

namespace Konnetic.Signalling.Sip
{
    /// <summary>
    /// sip:user@host[:port][;params]. The text is kept as written.
    /// </summary>
    public class SipUri
    {
        private readonly string text;

        public SipUri(string text)
        {
            this.text = text.Trim();
            var rest = this.text.Substring(this.text.IndexOf(':') + 1);
            var end = rest.IndexOfAny(new[] { ';', '?', '>' });
            if (end >= 0)
                rest = rest.Substring(0, end);
            var at = rest.IndexOf('@');
            this.UserName = at >= 0 ? rest.Substring(0, at) : string.Empty;
            rest = rest.Substring(at + 1);
            var colon = rest.LastIndexOf(':');
            this.Host = colon >= 0 ? rest.Substring(0, colon) : rest;
            this.Port = colon >= 0 ? int.Parse(rest.Substring(colon + 1)) : (int?)null;
        }

        public string UserName { get; private set; }

        public string Host { get; private set; }

        public int? Port { get; private set; }

        /// <summary>
        /// Where a request to this URI goes: its host and port (5060 when none is written).
        /// </summary>
        internal IPEndPoint EndPoint
        {
            get
            {
                IPAddress address;
                if (!IPAddress.TryParse(this.Host, out address))
                    address = Dns.GetHostAddresses(this.Host)[0];
                return new IPEndPoint(address, this.Port ?? 5060);
            }
        }

        public override string ToString()
        {
            return this.text;
        }
    }

    /// <summary>
    /// A header as a name and its value text.
    /// </summary>
    public class HeaderFieldBase
    {
        private readonly string value;

        public HeaderFieldBase(string name, string value)
        {
            this.Name = name;
            this.value = value;
        }

        public string Name { get; private set; }

        public virtual string Value
        {
            get { return this.value; }
        }

        public override string ToString()
        {
            return this.Value;
        }
    }

    /// <summary>
    /// From, To and Contact: ["display name"] &lt;uri&gt;[;tag=...].
    /// </summary>
    public class AddressHeaderFieldBase : HeaderFieldBase
    {
        public AddressHeaderFieldBase(SipUri uri, string displayName)
            : base(null, null)
        {
            this.Uri = uri;
            this.DisplayName = displayName;
        }

        internal AddressHeaderFieldBase(string text)
            : base(null, null)
        {
            var open = text.IndexOf('<');
            string parameters;
            if (open >= 0)
            {
                var close = text.IndexOf('>', open);
                this.DisplayName = text.Substring(0, open).Trim().Trim('"');
                this.Uri = new SipUri(text.Substring(open + 1, close - open - 1));
                parameters = text.Substring(close + 1);
            }
            else
            {
                var semicolon = text.IndexOf(';');
                this.Uri = new SipUri(semicolon >= 0 ? text.Substring(0, semicolon) : text);
                parameters = semicolon >= 0 ? text.Substring(semicolon) : string.Empty;
            }
            this.Tag = SipParser.Parameter(parameters, "tag");
        }

        public SipUri Uri { get; set; }

        public string DisplayName { get; set; }

        public string Tag { get; set; }

        public override string Value
        {
            get
            {
                return (string.IsNullOrEmpty(this.DisplayName) ? string.Empty : "\"" + this.DisplayName + "\" ")
                    + "<" + this.Uri + ">" + (this.Tag == null ? string.Empty : ";tag=" + this.Tag);
            }
        }

        internal AddressHeaderFieldBase Copy()
        {
            return new AddressHeaderFieldBase(this.Uri, this.DisplayName) { Tag = this.Tag };
        }
    }

    public class ContactHeaderField : AddressHeaderFieldBase
    {
        public ContactHeaderField(SipUri uri, string displayName)
            : base(uri, displayName)
        {
        }

        internal ContactHeaderField(string text)
            : base(text)
        {
        }
    }

    /// <summary>
    /// SIP/2.0/TCP sent-by;branch=... The text is kept as written; Port stays null when sent-by has none.
    /// </summary>
    public class ViaHeaderField : HeaderFieldBase
    {
        internal ViaHeaderField(string text)
            : base("Via", text)
        {
            var sentBy = text.Substring(text.IndexOfAny(new[] { ' ', '\t' }) + 1).Trim();
            var semicolon = sentBy.IndexOf(';');
            this.Branch = SipParser.Parameter(semicolon >= 0 ? sentBy.Substring(semicolon) : string.Empty, "branch");
            sentBy = semicolon >= 0 ? sentBy.Substring(0, semicolon).Trim() : sentBy;
            var colon = sentBy.LastIndexOf(':');
            this.SentBy = colon >= 0
                ? new IPDomainPort(sentBy.Substring(0, colon), int.Parse(sentBy.Substring(colon + 1)))
                : new IPDomainPort(sentBy, null);
        }

        public IPDomainPort SentBy { get; private set; }

        public string Branch { get; private set; }
    }

    public class CallIdHeaderFieldBase
    {
        public string CallId { get; set; }

        public static string NewCallId()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static implicit operator CallIdHeaderFieldBase(string callId)
        {
            return new CallIdHeaderFieldBase { CallId = callId };
        }

        public override string ToString()
        {
            return this.CallId;
        }
    }

    public enum MediaType
    {
        Application
    }

    public class ContentTypeHeaderField : HeaderFieldBase
    {
        public ContentTypeHeaderField(MediaType type, string subtype)
            : base("Content-Type", type.ToString().ToLowerInvariant() + "/" + subtype)
        {
        }
    }

    public class AllowHeaderField : HeaderFieldBase
    {
        public AllowHeaderField(string method)
            : base("Allow", method)
        {
        }
    }

    /// <summary>
    /// A digest challenge (RFC 2617, no qop).
    /// </summary>
    public class WwwAuthenticateHeaderField : HeaderFieldBase
    {
        public WwwAuthenticateHeaderField()
            : base("WWW-Authenticate", null)
        {
        }

        public string Realm { get; set; }

        public string Nonce { get; set; }

        public string Algorithm { get; set; }

        public override string Value
        {
            get { return "Digest realm=\"" + this.Realm + "\",nonce=\"" + this.Nonce + "\",algorithm=" + this.Algorithm; }
        }
    }

    /// <summary>
    /// Digest credentials. Made from a challenge, it computes its response at once; read from a request,
    /// it holds what the request carried (Algorithm MD5 when none is named).
    /// </summary>
    public class AuthorizationHeaderField : HeaderFieldBase
    {
        public AuthorizationHeaderField(WwwAuthenticateHeaderField challenge, SipRequest request, NetworkCredential credential)
            : base("Authorization", null)
        {
            this.UserName = credential.UserName;
            this.Realm = challenge.Realm ?? string.Empty;
            this.Nonce = challenge.Nonce ?? string.Empty;
            this.Uri = request.RequestUri.ToString();
            this.Algorithm = "MD5";
            this.Response = HttpDigestAuthenticator.CreateResponse(new HttpDigestChallengeData(challenge, request), credential);
        }

        internal AuthorizationHeaderField(string text)
            : base("Authorization", null)
        {
            this.UserName = SipParser.Parameter(text, "username");
            this.Realm = SipParser.Parameter(text, "realm");
            this.Nonce = SipParser.Parameter(text, "nonce");
            this.Uri = SipParser.Parameter(text, "uri");
            this.Response = SipParser.Parameter(text, "response");
            this.Algorithm = SipParser.Parameter(text, "algorithm") ?? "MD5";
        }

        public string UserName { get; private set; }

        public string Realm { get; private set; }

        public string Nonce { get; private set; }

        public string Uri { get; private set; }

        public string Response { get; private set; }

        public string Algorithm { get; private set; }

        public override string Value
        {
            get
            {
                return "Digest username=\"" + this.UserName + "\",realm=\"" + this.Realm + "\",nonce=\"" + this.Nonce + "\",uri=\""
                    + this.Uri + "\",response=\"" + this.Response + "\",algorithm=" + this.Algorithm;
            }
        }
    }
}
