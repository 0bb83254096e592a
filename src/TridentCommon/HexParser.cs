using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TridentCommon
{
    /// <summary>
    /// Turns bytes back into hex text for the raw logs.
    /// </summary>
    public static class HexParser
    {
        /// <summary>
        /// Appends the bytes as hex to sb and returns it.
        /// </summary>
        public static StringBuilder Reverse(IEnumerable<byte> bytes, StringBuilder sb)
        {
            return sb.Append(ByteShift.PrintByteArray(bytes.ToArray()));
        }
    }
}
