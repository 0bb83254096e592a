/*
 * These message types differ only in the op code each reports. None overrides EncodeBody or
 * Decode, so XrcTcMsg's own encoding and decoding apply to all of them unchanged.
 */
namespace TalleNia.Xrc.TrustedConnection.Messages
{
    // The messages below carry no body that the service reads or writes: a header only.

    public class XrcTcRegReq : XrcTcMsg
    {
        /// <summary>
        /// The registration request and its response are told apart by op code alone, since neither
        /// has a field of its own.
        /// </summary>
        public override XrcTcMsgOpCode OpCode { get { return XrcTcMsgOpCode.RegistrationRequest; } }
    }

    public class XrcTcRegResp : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode { get { return XrcTcMsgOpCode.RegistrationResponse; } }
    }

    /// <summary>
    /// Sent every PING_INTERVAL_MS each way; the link stops when none came for PING_TIMEOUT_MS.
    /// </summary>
    public class XrcTcKeepAlive : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode { get { return XrcTcMsgOpCode.KeepAlive; } }
    }

    /// <summary>
    /// The watch, call-info, mass-registration, first-voice and group-registration types below have
    /// no fields. Only the op code marks which one was received.
    /// </summary>
    public class XrcTcWatchReg : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode { get { return XrcTcMsgOpCode.WatchSuReg; } }
    }

    public class XrcTcWatchCall : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode { get { return XrcTcMsgOpCode.WatchCall; } }
    }

    public class XrcTcCallInfo : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode { get { return XrcTcMsgOpCode.CallInfo; } }
    }

    public class XrcTcMassReg : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode { get { return XrcTcMsgOpCode.MassReg; } }
    }

    public class XrcTcFirstVoiceSeen : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode { get { return XrcTcMsgOpCode.FirstVoiceSeen; } }
    }

    public class XrcTcGroupReg : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode { get { return XrcTcMsgOpCode.GroupReg; } }
    }

    /// <summary>
    /// The acknowledgment and the negative acknowledgment have no fields, so they differ only in op
    /// code.
    /// </summary>
    public class XrcTcAck : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode { get { return XrcTcMsgOpCode.ACK; } }
    }

    public class XrcTcNak : XrcTcMsg
    {
        public override XrcTcMsgOpCode OpCode { get { return XrcTcMsgOpCode.NAK; } }
    }
}
