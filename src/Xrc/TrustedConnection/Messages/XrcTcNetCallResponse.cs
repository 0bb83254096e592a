using System.IO;
using XriConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// The site's answer to a XrcTcNetCallRequest, with the request's message id. Body: the result in
    /// one byte, the target, then the site's audio port in 2 bytes.
    /// </summary>
    public class XrcTcNetCallResponse : XrcTcMsg
    {
        public XriUnit Target = new XriUnit();

        public TcCallRequestResultCode Result { get; set; }

        public int Port { get; set; }

        public override XrcTcMsgOpCode OpCode
        {
            get { return XrcTcMsgOpCode.NetCallResponse; }
        }

        public override byte[] EncodeBody()
        {
            MemoryStream str = new MemoryStream();
            str.WriteByte((byte)Result);
            Target.Encode(str);
            ByteShift.PutUshort((ushort)Port, str);
            return str.ToArray();
        }

        public override void Decode(Stream str)
        {
            base.Decode(str);
            Result = (TcCallRequestResultCode)str.ReadByte();
            Target.Decode(str);
            Port = ByteShift.GetUshort(str);
        }

        public override string ToString()
        {
            return base.ToString() + " Result:" + Result + " Target:" + Target + " Port:" + Port;
        }
    }
}
