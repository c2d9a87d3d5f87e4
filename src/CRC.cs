/*
 * Computes a 16-bit CRC over the first len bytes of data, four bits at a time, using a 16-entry
 * table whose entry 1 is the polynomial 0x1021; the CRC starts from 0.
 */
using System;

namespace SwUpdateApp
{
    class CRC
    {
        static ushort[] crc_table = {
  0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50a5, 0x60c6, 0x70e7,
  0x8108, 0x9129, 0xa14a, 0xb16b, 0xc18c, 0xd1ad, 0xe1ce, 0xf1ef
};

        public static UInt16 CalculateCrc(Byte[] data, int len)
        {
            uint tmp;
            uint crc = 0;
            uint i = 0;

            while (len-- > 0)
            {
                // Each byte is folded in high nibble first and then low nibble, and only the low
                // 16 bits are returned.
                tmp = (crc >> 12) ^ (uint)(data[i] >> 4);
                crc = crc_table[tmp & 0xf] ^ (crc << 4);
                tmp = (crc >> 12) ^ data[i];
                crc = crc_table[tmp & 0xf] ^ (crc << 4);
                i++;
            }
            return (UInt16)(crc & 0xFFFF);
        }
    }
}
