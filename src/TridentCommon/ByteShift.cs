using System;
using System.IO;

namespace TridentCommon
{
    /// <summary>
    /// Byte helpers for the wire formats: big-endian (network order) puts and gets, the CRC-16-CCITT
    /// that frames trusted-connection messages, the Fletcher-16 that checks streaming-server messages,
    /// and a hex print of a byte array.
    /// </summary>
    public class ByteShift
    {
        protected ByteShift()
        {
        }

        public static void PutUshort(ushort value, Stream str)
        {
            Put(value, 2, str);
        }

        public static void PutUint(uint value, Stream str)
        {
            Put(value, 4, str);
        }

        public static void PutUlong(ulong value, Stream str)
        {
            Put(value, 8, str);
        }

        public static ushort GetUshort(Stream str)
        {
            return (ushort)Get(str, 2);
        }

        public static uint GetUint(Stream str)
        {
            return (uint)Get(str, 4);
        }

        public static ulong GetUlong(Stream str)
        {
            return Get(str, 8);
        }

        public static ushort GetUshort(byte[] buf, int offset)
        {
            return (ushort)Get(new MemoryStream(buf, offset, 2), 2);
        }

        public static uint GetUint(byte[] buf, int offset)
        {
            return (uint)Get(new MemoryStream(buf, offset, 4), 4);
        }

        /// <summary>
        /// CRC-16-CCITT: polynomial 0x1021, initial value 0xFFFF, most significant bit first.
        /// </summary>
        public static ushort GetCrc16CCITT(byte[] buf, int offset, long len)
        {
            ushort crc = 0xFFFF;
            for (long i = offset; i < offset + len; i++)
            {
                crc ^= (ushort)(buf[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        public static ushort Fletcher16(byte[] data)
        {
            return Fletcher16(data, 0, data.Length);
        }

        /// <summary>
        /// Fletcher-16: both sums modulo 255, the second sum in the high byte.
        /// </summary>
        public static ushort Fletcher16(byte[] buf, int offset, int count)
        {
            int sum1 = 0;
            int sum2 = 0;
            for (int i = offset; i < offset + count; i++)
            {
                sum1 = (sum1 + buf[i]) % 255;
                sum2 = (sum2 + sum1) % 255;
            }
            return (ushort)((sum2 << 8) | sum1);
        }

        /// <summary>
        /// Two hex digits a byte, separated by '-', for example "0A-FF".
        /// </summary>
        public static string PrintByteArray(byte[] bytes)
        {
            return BitConverter.ToString(bytes);
        }

        private static void Put(ulong value, int size, Stream str)
        {
            for (int shift = (size - 1) * 8; shift >= 0; shift -= 8)
            {
                str.WriteByte((byte)(value >> shift));
            }
        }

        private static ulong Get(Stream str, int size)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                int b = str.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                value = (value << 8) | (byte)b;
            }
            return value;
        }
    }
}
