using System.Collections.Generic;
using TalleNia.Util;
using TalleNia.Xrc.Site;
using TalleNia.XriPipes.Messages;
using TalleNia.XriSip;
using XriConfigurationLib;

namespace TalleNia.XriCall
{
    /// <summary>
    /// A call a phone makes: to a radio or console set (a private call, to the site it is registered on)
    /// or to a talkgroup (a group call, to every site that holds it). Once the streaming server is set up
    /// the sites are asked for the call; at the first site in call a private call rings the phone until
    /// the radio's first audio answers it, while a group call answers at once.
    /// </summary>
    public class XriInboundInterconnectSession : XriPhoneInterconnectSession
    {
        private readonly bool isGroupCall;

        public XriInboundInterconnectSession(XriSipInboundSession xriSipInboundSession, int sourceId, UnitType unitType, List<XrcSite> siteList, int pcmInUdpPort, int ipscInUdpPort)
            : base(xriSipInboundSession, sourceId, unitType, siteList, pcmInUdpPort, ipscInUdpPort)
        {
            this.isGroupCall = unitType == UnitType.Group;
        }

        protected override XssSetupRequest GetStreamingServerSetupRequest()
        {
            if (!this.isGroupCall)
                return base.GetStreamingServerSetupRequest();
            return new XssSetupGroupInterconnect
            {
                EncodeSrcId = (uint)this.AssignedSourceId,
                EncodeTgtId = (uint)this.UnitId,
                PcmReceivePort = (ushort)this.AssignedPcmInUdpPort,
                IpscReceivePort = (ushort)this.AssignedIpscInUdpPort,
                MaxCallTimeMs = (uint)XriConfiguration.GetInstance().MaxCallTimeMs,
                KeyMode = XriStreamingServerMessage.XSS_KEY_MODE_VOX,
                TargetType = this.GetTargetType()
            };
        }

        protected override void OnStreamingServerSetupSuccessful()
        {
            this.SendXrcRequest();
        }

        protected override void OnFirstXrcSiteReplyReceived()
        {
            if (this.isGroupCall)
            {
                this.AnswerPhone();
            }
            else
            {
                this.IctState.Value = InterconnectState.WaitingForUserAnswer;
                this.RingPhone();
            }
        }

        protected override void OnSipSessionSetupSuccessful()
        {
            this.IctState.Value = InterconnectState.Incall;
        }

        protected override void ProcessStreamingServerMessage(XriStreamingServerMessage msg)
        {
            if (msg is XssEventFirstRadioAudio && this.IctState.Value == InterconnectState.WaitingForUserAnswer)
                this.AnswerPhone();
            base.ProcessStreamingServerMessage(msg);
        }

        private void AnswerPhone()
        {
            if (debug[DebugLvl.XRI_CLP])
                debug.LogClpLine(this.XriSipSession.CallId, this.CallId, XriCallType.Individual, "Answering the phone.");
            ((XriSipInboundSession)this.XriSipSession).Answer();
        }
    }
}
