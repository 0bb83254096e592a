using System.IO;
using XriConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Asks the site to bring a radio (or the site's members of a group) into a call. Body: the radio,
    /// then the UDP port the site sends the radio audio to, in 2 bytes.
    /// </summary>
    public class XrcTcNetCallRequest : XrcTcMsg
    {
        public XriUnit Radio = new XriUnit();

        public int Port { get; set; }

        public override XrcTcMsgOpCode OpCode
        {
            get { return XrcTcMsgOpCode.NetCallRequest; }
        }

        public override byte[] EncodeBody()
        {
            MemoryStream str = new MemoryStream();
            Radio.Encode(str);
            ByteShift.PutUshort((ushort)Port, str);
            return str.ToArray();
        }

        public override void Decode(Stream str)
        {
            base.Decode(str);
            Radio.Decode(str);
            Port = ByteShift.GetUshort(str);
        }

        public override string ToString()
        {
            return base.ToString() + " Radio:" + Radio + " Port:" + Port;
        }
    }
}
