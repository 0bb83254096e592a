/*
 * Carries a single 64-bit version number after the base message fields, written and read as 8
 * little-endian bytes.
 */
using System.IO;
using System;
using System.Linq.Expressions;

namespace TalleNia.XriPipes.Messages
{
    class XssVersionInfo : XriStreamingServerMessage
    {
        public const int OP_CODE = XSS_VERSION_INFO;

        public ulong Version
        {
            get;
            set;
        }

        public override int OpCode
        {
            get { return OP_CODE; }
        }

        protected override void DoEncode(BinaryWriter bw)
        {
            base.DoEncode(bw);
            bw.Write(Version);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            // Must read the same 8-byte unsigned value that DoEncode writes.
            Version = br.ReadUInt64();
        }
    }
}
