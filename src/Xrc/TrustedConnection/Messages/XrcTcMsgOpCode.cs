/*
 * Opcodes for trusted-connection messages, numbered 0x01 through 0x11 in sequence; no member has
 * the value 0.
 */
namespace TalleNia.Xrc.TrustedConnection.Messages
{
    public enum XrcTcMsgOpCode
    {
        // XRC Client->XRC Controller
        RegistrationRequest = 0x01,
        // XRC Controller->XRC Client
        RegistrationResponse = 0x02,
        KeepAlive = 0x03,
        WatchSuReg = 0x04,
        SuReg = 0x05,
        WatchCall = 0x06,
        CallInfo = 0x07,
        KeyInfo = 0x08,
        NetCallRequest = 0x09,
        NetCallResponse = 0x0a,
        NetCallDisconnect = 0x0b,
        UnitDereg = 0x0c,
        MassReg = 0x0d,
        FirstVoiceSeen = 0x0e,
        DialString = 0x0f,
        GroupListReg = 0x10,
        GroupReg = 0x11,
        /// <summary>
        /// ACK and NAK take the two largest values that fit in 16 bits, well apart from the
        /// sequential opcodes.
        /// </summary>
        ACK = 0xFFFE,
        NAK = 0xFFFF
    }
}
