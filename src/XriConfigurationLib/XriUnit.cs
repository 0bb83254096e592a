using System.IO;

namespace XriConfigurationLib
{
    /// <summary>
    /// A radio, console set or group. On the wire: the type in one byte, then the id in four.
    /// </summary>
    public class XriUnit
    {
        public UnitType Type { get; set; }

        public int Id { get; set; }

        public void Encode(Stream str)
        {
            str.WriteByte((byte)this.Type);
            ByteShift.PutUint((uint)this.Id, str);
        }

        public void Decode(Stream str)
        {
            this.Type = (UnitType)str.ReadByte();
            this.Id = (int)ByteShift.GetUint(str);
        }

        public override string ToString()
        {
            return this.Type + ":" + this.Id;
        }
    }
}
