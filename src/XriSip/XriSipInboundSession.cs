using System.Linq;
using System.Net;
using Konnetic.Net.Transport;
using Konnetic.Signalling.Sdp;
using Konnetic.Signalling.Sip;
using XriConfigurationLib;

namespace TalleNia.XriSip
{
    /// <summary>
    /// A call a SIP peer offers with an INVITE. The target unit is the To user; the peer's audio address
    /// and codec (the first of PCMU and PCMA it offers) come from its SDP, without which the session cannot
    /// be made.
    /// </summary>
    public class XriSipInboundSession : SipSession
    {
        private readonly InviteRequest invite;

        public XriSipInboundSession(InviteRequest invite)
        {
            this.invite = invite;
            this.CallId = invite.CallId.CallId;
            this.localUri = invite.To.Uri;
            this.peerUri = invite.From.Uri;
            this.TargetId = int.Parse(invite.To.Uri.UserName);

            var offer = new SdpMessage(invite.Body);
            var audio = offer.MediaDescriptions.First(media => media.MediaHeaderField.Media == SdpMedia.Audio).MediaHeaderField;
            this.OutMediaEndPoint = new IPEndPoint(offer.Connection.Address.Address, audio.Port);
            var codec = audio.Formats.FirstOrDefault(format => format == "0" || format == "8");
            this.Codec = codec == "0" ? CodecType.G711_PCMU : codec == "8" ? CodecType.G711_PCMA : CodecType.UNKNOWN;

            // A call that ends before it was answered refuses the INVITE; after any other final response
            // the stack sends nothing more.
            this.OnSessionStateChange += (state, sender) =>
            {
                if (state == SipSessionState.Shutdown)
                    this.RejectRequest();
            };
        }

        public int TargetId { get; private set; }

        public void Trying()
        {
            this.invite.SendResponse(SipStatusCodes.Trying);
        }

        public void Ringing()
        {
            this.invite.SendResponse(SipStatusCodes.Ringing);
        }

        /// <summary>
        /// Answers 200 OK with the service's address, its InMediaPort and the call's codec, and the call is
        /// in progress.
        /// </summary>
        public void Answer()
        {
            var address = XriConfiguration.GetInstance().Lan1.IpAddress;
            var payload = this.Codec == CodecType.G711_PCMA ? AudioEncodingPayload.Pcma : AudioEncodingPayload.Pcmu;
            var answer = new SdpMessage();
            answer.Origin.UserName = this.localUri.UserName;
            answer.SessionName = this.CallId;
            answer.Connection.Address = new IPDomain(address);
            answer.TimeDescriptions.Add(new TimeDescriptionHeaderField { Timings = "0 0" });
            var media = new MediaDescriptionHeaderField();
            media.MediaHeaderField = new MediaHeaderField(SdpMedia.Audio, this.InMediaPort, SdpMediaProtocol.RtpAvp, new string[] { });
            media.MediaHeaderField.AddFormat(payload);
            media.Attributes.Add(new AttributeHeaderField("rtpmap", (int)payload + " " + payload.ToString().ToUpperInvariant() + "/8000"));
            answer.MediaDescriptions.Add(media);

            var ok = new SipResponse(this.invite, SipStatusCodes.OK);
            ok.ContentType = new ContentTypeHeaderField(MediaType.Application, "sdp");
            ok.ContactHeaders.Add(new ContactHeaderField(new SipUri(string.Format("sip:{0}@{1}:{2}", this.localUri.UserName, address,
                XriConfiguration.GetInstance().SipListenPorts[0].Port)), "XRI"));
            ok.Body = answer.GetBytes();
            XriSipServer.GetInstance().Send(ok);
            this.State = SipSessionState.Incall;
        }

        /// <summary>
        /// Ends the session, which refuses the call (603) unless a final response went out already.
        /// </summary>
        public void DeclineCall()
        {
            this.State = SipSessionState.Shutdown;
        }

        /// <summary>
        /// Refuses the call (603), unless a final response went out already.
        /// </summary>
        public void RejectRequest()
        {
            this.invite.SendResponse(SipStatusCodes.Decline);
        }

        /// <summary>
        /// The peer gave up: its INVITE gets 487.
        /// </summary>
        public override void CancelReceived()
        {
            this.invite.SendResponse(SipStatusCodes.RequestTerminated);
            base.CancelReceived();
        }

        public override void Bye()
        {
            XriSipServer.GetInstance().Send(ByeRequest.CreateByeRequest(this.peerUri, this.localUri), this.invite.Transaction.Dialog);
        }
    }
}
