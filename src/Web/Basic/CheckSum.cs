/*
 * Computes the standard CRC-32 over a string's UTF-8 bytes, with the reflected polynomial
 * 0xEDB88320 and an initial and final XOR with all ones. It uses a 256-entry table that is built
 * once when the class loads.
 */
using System.Text;

namespace DocSharer.Web.Basic
{
    /// <summary>
    /// 校验值：文本 UTF-8 字节的 CRC-32
    /// </summary>
    public static class CheckSum
    {
        private static readonly uint[] table = MakeTable();

        private static uint[] MakeTable()
        {
            uint[] t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                t[n] = c;
            }
            return t;
        }

        public static uint Value(string text)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(text ?? ""))
            {
                // Each byte picks a table entry by the low 8 bits of crc XOR byte, which does
                // eight bit-by-bit shifts in one lookup.
                crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }
    }
}
