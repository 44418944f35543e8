/*
 * Writes a Guid as Base32 text by pushing its bytes into an int buffer and reading out five bits
 * at a time.
 */
using System;
using System.Text;

namespace MagHubShared
{
    public static class GuidExtensions
    {
        const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// The guid's 16 bytes in Base32 (RFC 4648 alphabet, no padding): 26 characters.
        /// </summary>
        public static string ToBase32(this Guid guid)
        {
            var bytes = guid.ToByteArray();
            var text = new StringBuilder(26);
            int buffer = 0, bits = 0;
            foreach (var b in bytes)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    text.Append(Alphabet[(buffer >> bits) & 31]);
                }
            }
            // 16 bytes give 128 bits; 25 characters use 125 of them, and the 3 bits left over are
            // shifted up with two zero bits to make the 26th.
            if (bits > 0)
                text.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            return text.ToString();
        }
    }
}
