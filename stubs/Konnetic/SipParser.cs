// Stand-in for the Konnetic SIP SDK (see Konnetic.csproj): reading SIP messages from text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Konnetic.Signalling.Sip
{
    internal static class SipParser
    {
        /// <summary>
        /// Only these seven compact names are expanded; other compact forms SIP defines, such as k
        /// for Supported or s for Subject, stay under their one-letter name as an extra header.
        /// </summary>
        private static readonly Dictionary<string, string> CompactNames = new Dictionary<string, string>
        {
            { "v", "via" }, { "f", "from" }, { "t", "to" }, { "i", "call-id" }, { "m", "contact" }, { "l", "content-length" }, { "c", "content-type" }
        };

        /// <summary>
        /// The Content-Length a header block gives (0 without one).
        /// </summary>
        internal static int ContentLength(string head)
        {
            var match = Regex.Match(head, @"^(content-length|l)[ \t]*:[ \t]*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return match.Success ? int.Parse(match.Groups[2].Value) : 0;
        }

        /// <summary>
        /// A parameter's value in a header's text (";tag=x", "realm=\"y\""), unquoted; null without it.
        /// </summary>
        internal static string Parameter(string text, string name)
        {
            var match = Regex.Match(text, @"(?:^|[;,\s])" + name + @"\s*=\s*(?:""([^""]*)""|([^;,\s]+))", RegexOptions.IgnoreCase);
            return match.Success ? (match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value) : null;
        }

        internal static SipMessage Parse(string head, byte[] body)
        {
            var lines = Regex.Replace(head, @"\r\n[ \t]+", " ").Split(new[] { "\r\n" }, StringSplitOptions.None);
            var start = lines[0].Split(new[] { ' ' }, 3);
            SipMessage message;
            SipRequest request = null;
            if (start[0] == "SIP/2.0")
            {
                message = new SipResponse((SipStatusCode)int.Parse(start[1]), start.Length > 2 ? start[2] : string.Empty);
            }
            else
            {
                message = request = NewRequest(start[0]);
                request.Method = start[0];
                request.RequestUri = new SipUri(start[1]);
            }

            foreach (var line in lines.Skip(1).Where(line => line.Contains(':')))
            {
                var name = line.Substring(0, line.IndexOf(':')).Trim();
                var value = line.Substring(line.IndexOf(':') + 1).Trim();
                string longName;
                switch (CompactNames.TryGetValue(name.ToLowerInvariant(), out longName) ? longName : name.ToLowerInvariant())
                {
                    case "via":
                        message.ViaHeaders.AddRange(SplitList(value).Select(via => new ViaHeaderField(via)));
                        break;
                    case "from":
                        message.From = new AddressHeaderFieldBase(value);
                        break;
                    case "to":
                        message.To = new AddressHeaderFieldBase(value);
                        break;
                    case "call-id":
                        message.CallId = value;
                        break;
                    case "cseq":
                        var cseq = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        message.CSeq = int.Parse(cseq[0]);
                        message.CSeqMethod = cseq[1];
                        break;
                    case "contact":
                        message.ContactHeaders.AddRange(SplitList(value).Select(contact => new ContactHeaderField(contact)));
                        break;
                    case "authorization":
                        if (request != null)
                            request.AuthorizationHeaders.Add(new AuthorizationHeaderField(value));
                        break;
                    // Content-Length and Max-Forwards are read past and kept on no field of the
                    // message, while a SIP parser keeps Max-Forwards, whose count a proxy lowers
                    // on each hop.
                    case "content-length":
                    case "max-forwards":
                        break;
                    default:
                        message.AddHeader(new HeaderFieldBase(name, value));
                        break;
                }
            }
            message.Body = body.Length > 0 ? body : null;
            return message;
        }

        private static SipRequest NewRequest(string method)
        {
            switch (method)
            {
                case SipMethods.Invite: return new InviteRequest();
                case SipMethods.Ack: return new AckRequest();
                case SipMethods.Bye: return new ByeRequest();
                case SipMethods.Cancel: return new CancelRequest();
                case SipMethods.SipOptions: return new OptionsRequest();
                default: return new SipRequest();
            }
        }

        /// <summary>
        /// Splits a header's value on the commas that are outside quotes and angle brackets.
        /// </summary>
        private static IEnumerable<string> SplitList(string value)
        {
            return Regex.Split(value, @",(?=(?:[^""]*""[^""]*"")*[^""]*$)(?![^<]*>)").Select(part => part.Trim()).Where(part => part.Length > 0);
        }
    }
}
