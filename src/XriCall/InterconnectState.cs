/*
 * Names the states of an interconnect call: idle, waits on the streaming server, site, user, phone
 * number or SIP OK, in call, and end or inform conditions.
 */
namespace TalleNia.XriCall
{
    public enum InterconnectState
    {
        Idle,
        WaitingForStreamingServerReply,
        WaitingForXrcSiteReply,
        WaitingForUserAnswer,
        Incall,
        InformSipNoSu,
        InformSipNoGroup,
        InformSipNoStreamingResources,
        WaitingForPhoneNumber,
        LastSiteLeftCall,
        DtmfShutdownSequenceDetected,
        StreamingServerTimeout,
        RadioDidNotAnswer,
        RadioRoamed,
        InformXrcNoResources,
        NoPermission,
        WaitingForSipOK
    }
}
