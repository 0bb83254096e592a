using System.IO;
using XriConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// A unit's registration change. Body: the unit, then the registration timestamp in 8 bytes.
    /// </summary>
    public abstract class XrcTcUnitRegMsg : XrcTcMsg
    {
        public XriUnit Unit = new XriUnit();

        /// <summary>
        /// When the site registered or deregistered the unit (see TridentConvert.ConnectPlusTimeStamp).
        /// </summary>
        public long Timestamp;

        public override byte[] EncodeBody()
        {
            MemoryStream str = new MemoryStream();
            Unit.Encode(str);
            ByteShift.PutUlong((ulong)Timestamp, str);
            return str.ToArray();
        }

        public override void Decode(Stream str)
        {
            base.Decode(str);
            Unit.Decode(str);
            Timestamp = (long)ByteShift.GetUlong(str);
        }

        public override string ToString()
        {
            return base.ToString() + " Unit:" + Unit + " Timestamp:" + Timestamp;
        }
    }

    /// <summary>
    /// A radio or console set registered on the site that sends it.
    /// </summary>
    public class XrcTcSuReg : XrcTcUnitRegMsg
    {
        public XriUnit Su
        {
            get { return Unit; }
            set { Unit = value; }
        }

        public override XrcTcMsgOpCode OpCode
        {
            get { return XrcTcMsgOpCode.SuReg; }
        }
    }

    /// <summary>
    /// A radio or console set left the site that sends it.
    /// </summary>
    public class XrcTcUnitDereg : XrcTcUnitRegMsg
    {
        public override XrcTcMsgOpCode OpCode
        {
            get { return XrcTcMsgOpCode.UnitDereg; }
        }
    }
}
