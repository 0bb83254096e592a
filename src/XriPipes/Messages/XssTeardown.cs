/*
 * Encodes and decodes a message carrying the streaming server id as raw bytes after the base
 * fields, with no length prefix.
 */
using NnmMessaging;
using System.IO;
using System.Text;
namespace TalleNia.XriPipes.Messages
{
    ///<summary>
    ///This class represents the XRI Call Controller protocol message that informs a
    ///streaming server that a send request is complete.
    ///</summary>
    public class XssTeardown : XriStreamingServerMessage
    {
        public const int OP_CODE = XSS_TEARDOWN;

        public byte[] StreamingServerId = new byte[16];

        public XssTeardown() { }

        public XssTeardown(byte[] serverId)
        {
            // Keeps the caller's array rather than a copy, and its length sets how many bytes
            // DoEncode and Decode handle.
            StreamingServerId = serverId;
        }

        public override int OpCode
        {
            get { return OP_CODE; }
        }

        protected override void DoEncode(BinaryWriter bw)
        {
            base.DoEncode(bw);
            bw.BaseStream.Write(StreamingServerId, 0, StreamingServerId.Length);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            // Fills the existing array in place, so the receiver expects the same 16-byte length
            // the sender wrote.
            br.Read(StreamingServerId, 0, StreamingServerId.Length);
        }

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder(base.ToString());
            buf.Append("  Session ID:  ");
            buf.Append(Tuuid.ToUuidString(StreamingServerId));
            return buf.ToString();
        }
    }
}
