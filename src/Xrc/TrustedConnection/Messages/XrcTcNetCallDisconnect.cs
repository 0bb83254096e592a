/*
 * Reports which unit left a call. After the header, the body is the unit's type byte and four-byte
 * id, written by XriUnit.
 */
using System.IO;
using XriConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// A unit left a call. Body: the unit.
    /// </summary>
    public class XrcTcNetCallDisconnect : XrcTcMsg
    {
        public XriUnit Target = new XriUnit();

        public override XrcTcMsgOpCode OpCode
        {
            get { return XrcTcMsgOpCode.NetCallDisconnect; }
        }

        public override byte[] EncodeBody()
        {
            MemoryStream str = new MemoryStream();
            Target.Encode(str);
            return str.ToArray();
        }

        /// <summary>
        /// Decode reads the header first, then the unit, matching the order EncodeBody writes.
        /// </summary>
        public override void Decode(Stream str)
        {
            base.Decode(str);
            Target.Decode(str);
        }

        public override string ToString()
        {
            return base.ToString() + " Target:" + Target;
        }
    }
}
