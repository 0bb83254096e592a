/*
 * Callback signature that receives the inbound SIP session created for an incoming invite.
 */
namespace TalleNia.XriSip
{
    public delegate void SipInviteHandler(XriSipInboundSession sipInboundSession);
}
