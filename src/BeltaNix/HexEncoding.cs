/*
 * Converts byte arrays to uppercase hex text and back, two characters per byte.
 */
using System;
using System.Linq;
using System.Text;

namespace BeltaNix
{
    public static class HexEncoding
    {
        public static string GetString(byte[] data)
        {
            StringBuilder result = new StringBuilder();

            foreach (byte b in data)
            {
                // "X2" pads each byte to two uppercase digits, so 10 becomes "0A".
                result.Append(b.ToString("X2"));
            }

            return result.ToString();
        }

        public static byte[] GetBytes(string data)
        {
            byte[] result = new byte[data.Length / 2];

            for (int i = 0; i < data.Length; i += 2)
            {
                // Each character pair is parsed as base 16, so "1F" at index 2 sets result[1] to
                // 31.
                result[i / 2] = Convert.ToByte(data.Substring(i, 2), 16);
            }

            return result;
        }
    }
}
