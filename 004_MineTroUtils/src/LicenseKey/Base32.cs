using System;
using System.Text;

namespace MineTro.Utils.LicenseKey
{
    /// <summary>
    /// Base32 digits (RFC 4648 alphabet A-Z, 2-7, read case-insensitively) with most significant
    /// bits first and no padding: 15 bytes give 24 digits and back.
    /// </summary>
    public static class Base32
    {
        const string Digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static bool IsDigit(char c)
        {
            return Digits.IndexOf(char.ToUpperInvariant(c)) >= 0;
        }

        public static int ToInt(char c)
        {
            int value = Digits.IndexOf(char.ToUpperInvariant(c));
            if (value < 0)
                throw new ArgumentException(string.Format("'{0}' is not a Base32 digit.", c), "c");
            return value;
        }

        public static char ToChar(int value)
        {
            if (value < 0 || value >= Digits.Length)
                throw new ArgumentOutOfRangeException("value");
            return Digits[value];
        }

        /// <summary>
        /// Decodes the digits; trailing bits that do not fill a whole byte are dropped.
        /// </summary>
        public static byte[] ToByte(string s)
        {
            byte[] result = new byte[s.Length * 5 / 8];
            int buffer = 0, bits = 0, index = 0;
            foreach (char c in s)
            {
                buffer = (buffer << 5) | ToInt(c);
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    if (index < result.Length)
                        result[index++] = (byte)(buffer >> bits);
                    buffer &= (1 << bits) - 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Encodes the bytes; a last partial digit is filled with zero bits.
        /// </summary>
        public static string ToString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder((bytes.Length * 8 + 4) / 5);
            int buffer = 0, bits = 0;
            foreach (byte b in bytes)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    sb.Append(Digits[(buffer >> bits) & 31]);
                }
                buffer &= (1 << bits) - 1;
            }
            if (bits > 0)
                sb.Append(Digits[(buffer << (5 - bits)) & 31]);
            return sb.ToString();
        }
    }
}
