/*
 * Carries the digits a radio dialed. XriController starts an outbound call from it, or adds the
 * digits to that radio's call in progress. The body is the radio, then a one-byte digit count,
 * then the digits as ASCII.
 */
using System.IO;
using System.Text;
using XriConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// A radio dialed a number. Body: the radio, the count of digits in one byte, then the digits in
    /// ASCII.
    /// </summary>
    public class XrcTcDialString : XrcTcMsg
    {
        public XriUnit Radio = new XriUnit();

        public string Digits = string.Empty;

        public override XrcTcMsgOpCode OpCode
        {
            get { return XrcTcMsgOpCode.DialString; }
        }

        public override byte[] EncodeBody()
        {
            MemoryStream str = new MemoryStream();
            Radio.Encode(str);
            // The count byte written before the digits tells Decode how many bytes to read. For
            // example, "5551234" becomes the radio, then 7, then seven ASCII bytes.
            byte[] digits = Encoding.ASCII.GetBytes(Digits);
            str.WriteByte((byte)digits.Length);
            str.Write(digits, 0, digits.Length);
            return str.ToArray();
        }

        public override void Decode(Stream str)
        {
            // The header is read first, so the reads below must follow EncodeBody's order.
            base.Decode(str);
            Radio.Decode(str);
            byte[] digits = new byte[str.ReadByte()];
            str.ReadExactly(digits, 0, digits.Length);
            Digits = Encoding.ASCII.GetString(digits);
        }

        public override string ToString()
        {
            return base.ToString() + " Radio:" + Radio + " Digits:" + Digits;
        }
    }
}
