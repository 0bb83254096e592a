/*
 * Builds and parses the setup request for a group interconnect streaming server, with the server
 * type fixed by the constructor. DoEncode and Decode handle the base fields first and then the
 * twelve fields below in the same fixed order. A change to one method must therefore be mirrored
 * in the other.
 */
namespace TalleNia.XriPipes.Messages
{
    using System.IO;

    public class XssSetupGroupInterconnect : XssSetupRequest
    {
        public uint EncodeSrcId { get; set; }
        public uint EncodeTgtId { get; set; }
        public ushort PcmReceivePort { get; set; }
        public ushort IpscReceivePort { get; set; }
        public uint MaxKeyTimeMs { get; set; }
        public uint MaxCallTimeMs { get; set; }
        public uint KeyMode { get; set; }
        public uint KeyButton { get; set; }
        public uint UnkeyButton { get; set; }
        public uint VoxSensitivity { get; set; }
        public uint VoxKeyDecayMs { get; set; }
        public uint TargetType { get; set; } // 1 for IPSC or 2 for XRCSite - RFSS


        public XssSetupGroupInterconnect()
        {
            ServerType = XSS_SERVER_TYPE_GROUP_INTERCONNECT;
        }

        /// <summary>
        /// BinaryWriter writes little-endian: after the base fields come two 4-byte ids, two 2-byte
        /// ports and eight 4-byte values, 44 bytes in all.
        /// </summary>
        protected override void DoEncode(System.IO.BinaryWriter bw)
        {
            base.DoEncode(bw);
            bw.Write(EncodeSrcId);
            bw.Write(EncodeTgtId);
            bw.Write(PcmReceivePort);
            bw.Write(IpscReceivePort);
            bw.Write(MaxKeyTimeMs);
            bw.Write(MaxCallTimeMs);
            bw.Write(KeyMode);
            bw.Write(KeyButton);
            bw.Write(UnkeyButton);
            bw.Write(VoxSensitivity);
            bw.Write(VoxKeyDecayMs);
            bw.Write(TargetType);
        }

        public override void Decode(System.IO.BinaryReader br)
        {
            // Reads must consume exactly the sizes written above, for example ReadUInt16 for each
            // port.
            base.Decode(br);
            EncodeSrcId = br.ReadUInt32();
            EncodeTgtId = br.ReadUInt32();
            PcmReceivePort = br.ReadUInt16();
            IpscReceivePort = br.ReadUInt16();
            MaxKeyTimeMs = br.ReadUInt32();
            MaxCallTimeMs = br.ReadUInt32();
            KeyMode = br.ReadUInt32();
            KeyButton = br.ReadUInt32();
            UnkeyButton = br.ReadUInt32();
            VoxSensitivity = br.ReadUInt32();
            VoxKeyDecayMs = br.ReadUInt32();
            TargetType = br.ReadUInt32();
        }
    }
}
