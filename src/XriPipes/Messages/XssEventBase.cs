using System.IO;
using System.Text;
using NnmMessaging;

namespace TalleNia.XriPipes.Messages
{
    /// <summary>
    /// An event the streaming server sends about one of its sessions. Body: the session's 16-byte
    /// server id.
    /// </summary>
    public abstract class XssEventBase : XriStreamingServerMessage
    {
        /// <summary>
        /// The opcodes of the events that tell the call's audio is lost: both are the lost-audio event.
        /// </summary>
        public const int XSS_EVT_ERR_ROUT_TX = XSS_EVENT_LOST_AUDIO;
        public const int XSS_EVT_ERR_SEND_AUDIO = XSS_EVENT_LOST_AUDIO;

        public byte[] ServerId = new byte[16];

        protected override void DoEncode(BinaryWriter bw)
        {
            base.DoEncode(bw);
            bw.Write(ServerId);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            ServerId = br.ReadBytes(ServerId.Length);
        }

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder(base.ToString());
            buf.Append("  Session ID:  ");
            buf.Append(Tuuid.ToUuidString(ServerId));
            return buf.ToString();
        }
    }

    public class XssEventFirstRadioAudio : XssEventBase
    {
        public override int OpCode
        {
            get { return XSS_EVENT_FIRST_RADIO_AUDIO; }
        }
    }

    public class XssEventLostAudio : XssEventBase
    {
        public override int OpCode
        {
            get { return XSS_EVENT_LOST_AUDIO; }
        }
    }

    public class XssEventMaxCallTimeExceeded : XssEventBase
    {
        public override int OpCode
        {
            get { return XSS_EVENT_MAX_CALL_TIME_EXCEEDED; }
        }
    }

    /// <summary>
    /// Sent when a prompt play has no more audio to send.
    /// </summary>
    public class XssEventSendBufferDry : XssEventBase
    {
        public override int OpCode
        {
            get { return XSS_EVENT_SEND_BUF_DRY; }
        }
    }

    /// <summary>
    /// The phone pressed or released a DTMF key. Body: the server id, the digit in ASCII, then the
    /// press event in one byte.
    /// </summary>
    public class XssEventPhoneDtmf : XssEventBase
    {
        public char Digit { get; set; }

        public TalleNia.XriCall.DtmfPressEventType PressEvent { get; set; }

        public override int OpCode
        {
            get { return XSS_EVENT_PHONE_DTMF; }
        }

        protected override void DoEncode(BinaryWriter bw)
        {
            base.DoEncode(bw);
            bw.Write((byte)Digit);
            bw.Write((byte)PressEvent);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            Digit = (char)br.ReadByte();
            PressEvent = (TalleNia.XriCall.DtmfPressEventType)br.ReadByte();
        }

        public override string ToString()
        {
            return base.ToString() + "  Digit:  " + Digit + " " + PressEvent;
        }
    }
}
