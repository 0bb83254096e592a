/*
 * Gives the wire opcodes names as enum members. Each member equals the matching
 * XriStreamingServerMessage constant, so a parsed opcode can be cast to this enum and switched on
 * or logged by name.
 */
namespace TalleNia.XriPipes.Messages
{
    /// <summary>
    /// The wire opcodes XssMessageFactory knows.
    /// </summary>
    public enum XssMsgOpCode
    {
        SetupRequest = XriStreamingServerMessage.XSS_SETUP_REQ,
        SetupPcmToIpscResp = XriStreamingServerMessage.XSS_SETUP_RSP,
        Teardown = XriStreamingServerMessage.XSS_TEARDOWN,
        /// <summary>
        /// XssEventBase maps XSS_EVT_ERR_ROUT_TX and XSS_EVT_ERR_SEND_AUDIO to this same opcode, so
        /// either error arrives as EventLostAudio.
        /// </summary>
        EventLostAudio = XriStreamingServerMessage.XSS_EVENT_LOST_AUDIO,
        EventMaxCallTimeExceeded = XriStreamingServerMessage.XSS_EVENT_MAX_CALL_TIME_EXCEEDED,
        EventFirstRadioAudio = XriStreamingServerMessage.XSS_EVENT_FIRST_RADIO_AUDIO,
        EventPhoneDtmf = XriStreamingServerMessage.XSS_EVENT_PHONE_DTMF,
        EventSendBufferDry = XriStreamingServerMessage.XSS_EVENT_SEND_BUF_DRY,
        VersionInfo = XriStreamingServerMessage.XSS_VERSION_INFO,
        Ping = XriStreamingServerMessage.XSS_PING,
        Pong = XriStreamingServerMessage.XSS_PONG,
        Nak = XriStreamingServerMessage.XSS_NAK,
        Ack = XriStreamingServerMessage.XSS_ACK
    }
}
