/*
 * Places an outbound SIP call and tracks its state from the peer's responses. The caller sets the
 * URIs with SetSipUri, then SendInvite builds an SDP offer for the local LAN address and
 * InMediaPort. It sends the INVITE with its response and expiry handlers attached. A 200 OK yields
 * the peer's media endpoint and codec and moves the session to Incall, while an expiry, a decline
 * or any other final failure moves it to Shutdown. Bye, Cancel and AckOk all build on the stored
 * INVITE or OK, so they follow SendInvite.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Konnetic.Common.Collections.Generic;
using Konnetic.Signalling.Sdp;
using Konnetic.Signalling.Sip;
using SipAddress = Konnetic.Signalling.Sip.AddressHeaderFieldBase;
using TalleNia.Util;
using Konnetic.Net.Transport;

namespace TalleNia.XriSip
{
    /// <summary>
    /// Allows to create one of two different types of outgoing sessions (Non-Disruptive Access Call or Telephone Interconnect).
    /// Both are supposed to be created from remotes that are located on the WAN, and target resources that deal directly with the 
    /// CLP.  NDA calls target a radio and Telephone Interconnect calls target an interconnected switch.
    /// </summary>
    public class XriSipOutboundSession : SipSession
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="SipSession" />.
        /// </summary>
        public XriSipOutboundSession()
            : base()
        {
            // Each session gets a fresh Call-ID, which is reused as the SDP session name and on
            // the INVITE.
            CallId = CallIdHeaderFieldBase.NewCallId();
        }

        private InviteRequest invRequest;
        public void SendInvite()
        {
            invRequest = new InviteRequest();

            SdpMessage body = new SdpMessage();
            // Reads From, so SetSipUri must have run before SendInvite.
            body.Origin.Address = new IPDomain(From.Host);
            body.Origin.UserName = From.UserName;
            body.SessionName = CallId;
            body.Connection.Address = new IPDomain(XriConfigurationLib.XriConfiguration.GetInstance().Lan1.IpAddress);
            // SDP timing "0 0" marks the session as unbounded, with no start or stop time.
            TimeDescriptionHeaderField timeDescription = new TimeDescriptionHeaderField() { Timings = "0 0" };
            body.TimeDescriptions.Add(timeDescription);

            MediaDescriptionHeaderField mediaHeader = new MediaDescriptionHeaderField();
            // Offers PCMU (payload 0), PCMA (payload 8) and telephone events (payload 101) on
            // InMediaPort. The fmtp line limits the events to 0-15, the DTMF digits and letters.
            mediaHeader.MediaHeaderField = new MediaHeaderField(SdpMedia.Audio, InMediaPort, SdpMediaProtocol.RtpAvp, new string[] { });
            mediaHeader.MediaHeaderField.AddFormat(AudioEncodingPayload.Pcmu);
            mediaHeader.MediaHeaderField.AddFormat(AudioEncodingPayload.Pcma);
            mediaHeader.MediaHeaderField.AddFormat("101");
            mediaHeader.Attributes.Add(new AttributeHeaderField("rtpmap","0 PCMU/8000"));
            mediaHeader.Attributes.Add(new AttributeHeaderField("rtpmap","8 PCMA/8000"));
            mediaHeader.Attributes.Add(new AttributeHeaderField("rtpmap","101 telephone-event/8000"));
            mediaHeader.Attributes.Add(new AttributeHeaderField("fmtp","101 0-15"));
            body.MediaDescriptions.Add(mediaHeader);

            invRequest = InviteRequest.CreateInviteRequest(To, From);
            invRequest.ContentType = new ContentTypeHeaderField(MediaType.Application, "sdp");
            invRequest.ContactHeaders.Clear();
            invRequest.ContactHeaders.Add(new ContactHeaderField(From, "XRI"));
            invRequest.Body = body.GetBytes();
            // Handlers are attached before the request is sent so no early response is missed.
            invRequest.ResponseReceived += ((sender, args) => HandleResponse(args.Response));
            invRequest.MessageExpired += ((sender, args) => HandleExpired(args.Message));
            invRequest.CallId = CallId;
            
            XriSipServer.GetInstance().Send(invRequest);
        }


        /// <summary>
        /// Handler for a SipRequest that doesn't receive a response, and considered it expired.
        /// </summary>        
        private void HandleExpired(SipMessage sipMessage)
        {
            if (XriDebug.GetInstance()[DebugLvl.SIP_SES])
                XriDebug.GetInstance().LogLine(DebugLvl.SIP_SES, "Session Timeout on Outboound Call:" + this.CallId);

            // An INVITE that never gets a response ends the session.
            State = SipSessionState.Shutdown;
        }
        SipResponse okResponse = null;

        private void HandleResponse(SipResponse response)
        {
            switch (response.StatusCode)
            {
                case SipStatusCode.Ok:
                    HandleOk(response);
                    break;
                case SipStatusCode.Trying:
                    if (XriDebug.GetInstance()[DebugLvl.SIP_SES])
                        XriDebug.GetInstance().LogLine(DebugLvl.SIP_SES, "Trying:{0}", CallId);
                    break;
                case SipStatusCode.Ringing:
                    if (XriDebug.GetInstance()[DebugLvl.SIP_SES])
                        XriDebug.GetInstance().LogLine(DebugLvl.SIP_SES, "Ringing:{0}", CallId);
                    break;
                case SipStatusCode.Decline:
                    if (XriDebug.GetInstance()[DebugLvl.SIP_SES])
                        XriDebug.GetInstance().LogLine(DebugLvl.SIP_SES, "SIP Shutdown SIP Peer Declined.{0}", CallId);
                    State = SipSessionState.Shutdown;
                    break;
                // Other provisional codes such as 183, and 2xx codes other than 200, fall below
                // 300 and leave the state unchanged.
                default:
                    // Any other final error ends the call as a decline does.
                    if (response.StatusCode >= (SipStatusCode)300)
                    {
                        if (XriDebug.GetInstance()[DebugLvl.SIP_SES])
                            XriDebug.GetInstance().LogLine(DebugLvl.SIP_SES, "SIP Shutdown SIP Peer refused with {0}.{1}", (int)response.StatusCode, CallId);
                        State = SipSessionState.Shutdown;
                    }
                    break;
            }

        }

        private void HandleOk(SipResponse ok)
        {
            // Only the first OK is acted on, so retransmitted OKs return here; the stored one is
            // what AckOk acknowledges.
            if (this.okResponse != null)
                return;

            this.okResponse = ok;

            IPAddress outRtpAddress = null;
            int outRtpMediaPort = 0;
            // An OK without a body leaves the state unchanged.
            if (ok.Body != null)
            {
                var sdpMessage = new SdpMessage(ok.Body);
                outRtpAddress = sdpMessage.Connection.Address.Address;
                foreach (var media in sdpMessage.MediaDescriptions)
                {
                    // Only the first audio media line is used, as the loop breaks after it. For
                    // example, an answer with "m=audio 40000 RTP/AVP 8" gives port 40000 and PCMA.
                    if (media.MediaHeaderField.Media == SdpMedia.Audio)
                    {
                        outRtpMediaPort = media.MediaHeaderField.Port;

                        // PCMU is checked first, so it wins when the answer lists both. If neither
                        // is listed, the codec is left as it was.
                        if (media.MediaHeaderField.Formats.Contains("0"))
                            Codec = CodecType.G711_PCMU;
                        else if (media.MediaHeaderField.Formats.Contains("8"))
                            Codec = CodecType.G711_PCMA;

                        // A missing connection address or a zero port shuts the session down
                        // instead of entering Incall.
                        if (outRtpAddress != null && outRtpMediaPort != 0)
                        {
                            this.OutMediaEndPoint = new IPEndPoint(outRtpAddress, outRtpMediaPort);
                            this.State = SipSessionState.Incall;
                        }
                        else
                        {
                            XriDebug.GetInstance().LogClpLine(CallId, CallId, XriConfigurationLib.XriCallType.CALLED, "Error with returned SDP OK message.  Out IP and port could not be found.");
                            State = SipSessionState.Shutdown;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the local URI of this session.
        /// </summary>
        /// 
        /// <value>
        /// The local URI of this session.
        /// </value>
        public override SipUri From
        {
            get { return localUri; }
        }

        /// <summary>
        /// Gets the peer URI for this session.
        /// </summary>
        /// 
        /// <value>
        /// The peer URI for this session.
        /// </value>
        public override SipUri To
        {
            get { return peerUri; }
        }

        /// <summary>
        /// Takes the local host from the Lan1 address and the peer host and port from SipResource,
        /// so SipResource must be set first. Under an attached debugger, the local host is replaced
        /// by the literal XRI.
        /// </summary>
        public void SetSipUri(String fromUserName, String toUserName)
        {
            string localIP = XriConfigurationLib.XriConfiguration.GetInstance().Lan1.IpAddress;
            string remoteIp = this.SipResource.SipEndPoint.Address.ToString();
            
            if (System.Diagnostics.Debugger.IsAttached)
            {
                if (XriDebug.GetInstance()[DebugLvl.XRI_GEN])
                    XriDebug.GetInstance().LogLine(DebugLvl.XRI_GEN, "XriSipOutboundSession: Chaning fromHost to XRI");
                localIP = "XRI";
            }
            SetSipUri(fromUserName, localIP, toUserName, remoteIp, SipResource.SipEndPoint.Port);
        }

        public override void Bye()
        {
            if (XriDebug.GetInstance()[DebugLvl.SIP_SES])
                XriDebug.GetInstance().LogLine(DebugLvl.SIP_SES, "XriSipOutboundSession.Bye");

            // Does nothing while either URI is unset.
            if (peerUri == null || localUri == null)
                return;

            // When no dialog has formed from the INVITE transaction yet, the pending INVITE is
            // cancelled instead of sent a BYE.
            if (invRequest.Transaction == null || invRequest.Transaction.Dialog == null)
            {
                Cancel();
                return;
            }
               
            SipRequest bye = ByeRequest.CreateByeRequest(peerUri, localUri);
            XriSipServer.GetInstance().Send(bye, invRequest.Transaction.Dialog);
        }

        public void Cancel()
        {
            SendByeOnShutdown = false;

            // The CANCEL is built from the stored INVITE, so SendInvite must have run.
            SipRequest cancel = CancelRequest.CreateCancelRequest(invRequest);
            XriSipServer.GetInstance().Send(cancel);
        }

        public void AckOk()
        {
            // Acknowledges the OK stored by HandleOk, which is null until an OK has arrived.
            AckRequest ack = AckRequest.CreateAck(okResponse);
            XriSipServer.GetInstance().Send(ack);
        }
    }

}
