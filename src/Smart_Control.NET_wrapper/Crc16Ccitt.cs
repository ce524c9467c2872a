/*
 * Computes a 16-bit CRC with the CCITT polynomial 0x1021 (written here as 4129) and a 0xFFFF start
 * value, feeding each byte in most significant bit first. The constructor fills a 256-entry lookup
 * table once. The checksum methods then reuse that table, and the byte form returns the low byte
 * first, so 0x29B1 becomes {0xB1, 0x29}.
 */
using System.Collections.Generic;
using System.Linq;

namespace Smart_Control.NET_wrapper
{
    public class Crc16Ccitt
    {
        const ushort poly = 4129;
        readonly ushort[] table = new ushort[256];
        readonly ushort initialValue = 0xffff;

        public Crc16Ccitt()
        {
            this.initialValue = 0xffff;

            ushort temp, a;
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);

                    }

                    else
                    {
                        temp <<= 1;

                    }

                    a <<= 1;

                }

                table[i] = temp;

            }

        }

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; ++i)
            {

                // The register's top byte XOR the input byte selects a table entry. The cast back
                // to ushort discards the bits shifted out. An empty array returns 0xFFFF
                // unchanged.
                crc = (ushort)(crc << 8 ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);

            }

            return crc;

        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            return new List<byte>() { (byte)(crc & 0xff), (byte)((crc & 0xff00) >> 8) }.ToArray();

        }

    }
}
