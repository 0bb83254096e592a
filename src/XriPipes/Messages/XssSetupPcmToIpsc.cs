/*
 * Setup request for a PCM-to-IPSC streaming server: the constructor sets that server type, and
 * encoding appends call type, two encode ids and two receive ports to the base request.
 */
using System;
using System.IO;

namespace TalleNia.XriPipes.Messages
{
    public class XssSetupPcmToIpsc : XssSetupRequest
    {
        public UInt32 CallType { get; set; }

        public UInt32 EncodeSrcId { get; set; }

        public UInt32 EncodeTgtId { get; set; }

        public UInt16 PcmReceivePort { get; set; }

        public UInt16 IpscReceivePort { get; set; }

        public XssSetupPcmToIpsc()
            : base()
        {
            this.ServerType = XSS_SERVER_TYPE_PCM_TO_IPSC;
        }

        /// <summary>
        /// Base fields first, then these five in fixed order as 32-bit and 16-bit unsigned values,
        /// little-endian through BinaryWriter.
        /// </summary>
        protected override void DoEncode(BinaryWriter bw)
        {
            base.DoEncode(bw);
            bw.Write(CallType);
            bw.Write(EncodeSrcId);
            bw.Write(EncodeTgtId);
            bw.Write(PcmReceivePort);
            bw.Write(IpscReceivePort);
        }
    }
}
