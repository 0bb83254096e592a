using TalleNia.Xrc.Site;
using TalleNia.XriSip;
using XriConfigurationLib;

namespace TalleNia.XriCall
{
    /// <summary>
    /// A call a radio makes by dialing a number: once the streaming server is set up the gateway gets the
    /// INVITE; its answer is ACKed and the radio's site is asked for the call, and the site in call puts
    /// the call in progress.
    /// </summary>
    public class XriOutboundInterconnectSession : XriPhoneInterconnectSession
    {
        public XriOutboundInterconnectSession(XriSipOutboundSession xriSipOutboundSession, int sourceId, XriUnit radio, XrcSite xrcSite, int pcmInUdpPort, int ipscUdpPort)
            : base(xriSipOutboundSession, sourceId, radio, xrcSite, pcmInUdpPort, ipscUdpPort)
        {
        }

        protected override void OnStreamingServerSetupSuccessful()
        {
            this.IctState.Value = InterconnectState.WaitingForSipOK;
            ((XriSipOutboundSession)this.XriSipSession).SendInvite();
        }

        protected override void OnSipSessionSetupSuccessful()
        {
            ((XriSipOutboundSession)this.XriSipSession).AckOk();
            this.SendXrcRequest();
        }

        protected override void OnFirstXrcSiteReplyReceived()
        {
            this.IctState.Value = InterconnectState.Incall;
        }
    }
}
