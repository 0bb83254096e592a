using System.IO;
using NnmMessaging;

namespace TalleNia.XriPipes.Messages
{
    /// <summary>
    /// Adds an audio target (a site's address and port) to a streaming-server session. Body: the
    /// server id, the address as a length-prefixed UTF-8 string, the 2-byte port, the 4-byte target
    /// type.
    /// </summary>
    public class XssAddTarget : XriStreamingServerMessage
    {
        /// <summary>
        /// A radio site as target: it takes IPSC audio.
        /// </summary>
        public const uint XSS_TARGET_TYPE_CLIENT = XSS_TARGET_TYPE_IPSC;

        public byte[] ServerId = new byte[16];

        public string IpAddr { get; set; }

        public ushort Port { get; set; }

        public uint TargetType { get; set; }

        public override int OpCode
        {
            get { return XSS_ADD_TARGET; }
        }

        protected override void DoEncode(BinaryWriter bw)
        {
            base.DoEncode(bw);
            bw.Write(ServerId);
            bw.Write(IpAddr);
            bw.Write(Port);
            bw.Write(TargetType);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            ServerId = br.ReadBytes(ServerId.Length);
            IpAddr = br.ReadString();
            Port = br.ReadUInt16();
            TargetType = br.ReadUInt32();
        }

        public override string ToString()
        {
            return base.ToString() + "  Session ID:  " + Tuuid.ToUuidString(ServerId) + "  Target:  " + IpAddr + ":" + Port + " type " + TargetType;
        }
    }
}
