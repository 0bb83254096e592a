using NnmMessaging;
using System.IO;
using System.Text;
using System;
namespace TalleNia.XriPipes.Messages
{
    ///<summary>
    /// This class represents the XRI Call Controller protocol message that a streaming server sends to
    /// the XRCServer when it accepts a send request to send PCM from a phone to the ISPC
    ///</summary>
    public class XssSetupPcmToIpscResp : XriStreamingServerMessage
    {
        /// <summary>
        /// the tlv op-code for the PCM to IPSC stream setup response message. 
        /// </summary>
        public const int OP_CODE = XSS_SETUP_RSP;

        public byte ServerType
        {
            get;
            set;
        }

        public byte Result
        {
            get;
            set;
        }

        /// <summary>
        /// Layout after the base fields is ServerType (1 byte), Result (1 byte) and ServerId (16
        /// bytes), which makes 18 bytes.
        /// </summary>
        protected override void DoEncode(BinaryWriter bw)
        {
            base.DoEncode(bw);
            bw.Write(ServerType);
            bw.Write(Result);
            // The whole array is written, and Decode reads ServerId.Length bytes into the existing
            // array. ServerId must stay 16 bytes on both sides.
            bw.Write(ServerId);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            ServerType = br.ReadByte();
            Result = br.ReadByte();
            br.BaseStream.Read(ServerId, 0, ServerId.Length);
        }

        public override int OpCode
        {
            get { return OP_CODE; }
        }

        public override string ToString()
        {
            StringBuilder sbuf = new StringBuilder();
            // Prints ServerId as hex with the dashes removed, 32 digits for 16 bytes.
            sbuf.AppendFormat("XssSetupPcmToIpscResp - Server Type:{0} Result:{1} ServerId:{2}", ServerType, Result, BitConverter.ToString(ServerId).Replace("-", ""));
            return sbuf.ToString();
        }

        public byte[] ServerId = new byte[16];
    }
}
