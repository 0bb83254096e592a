/*
 * Shared base for phone calls in either direction. The radio-side constructor takes one unit and
 * its site. The phone-side constructor takes a unit type and a site list. Each constructor points
 * the SIP session's media port at the call's PCM port. Start hooks SIP state changes and sends the
 * streaming setup, then the subclasses move the call along from their overrides.
 */
using System.Collections.Generic;
using System.Text;
using TalleNia.Xrc.Site;
using TalleNia.XriPipes.Messages;
using TalleNia.XriSip;
using XriConfigurationLib;

namespace TalleNia.XriCall
{
    /// <summary>
    /// What the service's calls share, whichever side calls: Start runs the session and asks the
    /// streaming server for a private PCM-to-IPSC call; the call's time is limited; the phone's DTMF
    /// shutdown sequence (from the settings) ends it.
    /// </summary>
    public abstract class XriPhoneInterconnectSession : XriInterconnectSession
    {
        /// <summary>
        /// This holds every DTMF digit the phone started this call, in order. It is never cleared,
        /// so the shutdown sequence is matched against its tail.
        /// </summary>
        private readonly StringBuilder dtmfDigits = new StringBuilder();

        protected XriPhoneInterconnectSession(XriSipOutboundSession xriSipOutboundSession, int sourceId, XriUnit unit, XrcSite xrcSite, int pcmInUdpPort, int ipscUdpPort)
            : base(xriSipOutboundSession, sourceId, unit.Id, unit.Type, xrcSite, ipscUdpPort)
        {
            this.xrcSite = xrcSite;
            this.AssignedPcmInUdpPort = pcmInUdpPort;
            this.AssignedIpscInUdpPort = ipscUdpPort;
            // The phone's audio is then directed at the same PCM port that the setup request names
            // as PcmReceivePort.
            xriSipOutboundSession.InMediaPort = pcmInUdpPort;
        }

        protected XriPhoneInterconnectSession(XriSipInboundSession xriSipInboundSession, int sourceId, UnitType unitType, List<XrcSite> siteList, int pcmInUdpPort, int ipscInUdpPort)
            : base(xriSipInboundSession, sourceId, unitType, siteList, pcmInUdpPort, ipscInUdpPort)
        {
            // Only the first site is kept in xrcSite, so the list must not be empty; XriController
            // refuses the call before this point when no site holds the unit.
            this.xrcSite = siteList[0];
            xriSipInboundSession.InMediaPort = pcmInUdpPort;
        }

        public void Start()
        {
            this.State = XriSessionState.Incall;
            this.XriSipSession.OnSessionStateChange += this.OnXriSipSessionStateChange;
            this.SendStreamingServerRequest();
        }

        /// <summary>
        /// This is the private-call setup. XriInboundInterconnectSession replaces it with a group
        /// setup when a talkgroup is called.
        /// </summary>
        protected override XssSetupRequest GetStreamingServerSetupRequest()
        {
            return new XssSetupPcmToIpsc
            {
                CallType = XriStreamingServerMessage.IPSC_PVT_VOICE_CALL,
                EncodeSrcId = (uint)this.AssignedSourceId,
                EncodeTgtId = (uint)this.UnitId,
                PcmReceivePort = (ushort)this.AssignedPcmInUdpPort,
                IpscReceivePort = (ushort)this.AssignedIpscInUdpPort
            };
        }

        protected override void ProcessStreamingServerMessage(XriStreamingServerMessage msg)
        {
            var dtmf = msg as XssEventPhoneDtmf;
            // Only Start events add a digit, so each key press counts once.
            if (dtmf != null && dtmf.PressEvent == DtmfPressEventType.Start)
            {
                var sequence = XriConfiguration.GetInstance().DtmfShutdownSequence;
                this.dtmfDigits.Append(dtmf.Digit);
                // With the sequence "##9", the digits "12##9" end with it and shut the call down.
                // A null or empty sequence turns this off.
                if (!string.IsNullOrEmpty(sequence) && this.dtmfDigits.ToString().EndsWith(sequence))
                    this.IctState.Value = InterconnectState.DtmfShutdownSequenceDetected;
            }
        }

        /// <summary>
        /// Every phone call here is subject to the call time limit.
        /// </summary>
        protected override bool IsCallTimeLimited()
        {
            return true;
        }
    }
}
