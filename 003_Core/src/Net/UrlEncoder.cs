/*
 * Percent-encodes a string for URLs. The text becomes bytes in the given encoding, UTF-8 by
 * default. Each byte is then kept, turned into '+', or written as '%' plus two lowercase hex
 * digits, so the output holds only ASCII characters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Telvonex.Core.Contracts;

namespace Core.Net
{
    internal static class UrlEncoder
    {
        /// <summary>
        /// Punctuation left unescaped alongside ASCII letters and digits.
        /// </summary>
        private static readonly HashSet<char> SafeSpecificChars = new HashSet<char> { '(', ')', '*', '-', '.', '_', '!' }; 

        internal static string Encode(string urlString)
        {
            Parameter.RequiresNotNull(urlString, "urlString");
            return Encode(urlString, Encoding.UTF8);
        }

        internal static string Encode(string urlString, Encoding encoding)
        {
            Parameter.RequiresNotNull(urlString, "urlString");
            Parameter.RequiresNotNull(encoding, "encoding");

            var bytes = encoding.GetBytes(urlString);
            return Encoding.ASCII.GetString(UrlEncode(bytes));
        }

        private static byte[] UrlEncode(byte[] bytes)
        {
            var encoded = new List<byte>();
            foreach (byte b in bytes)
            {
                // Bytes from 128 to 255 become chars outside both safe sets, so every non-ASCII
                // byte is escaped; for example 'é' in UTF-8 (0xC3 0xA9) yields %c3%a9.
                var ch = (char) b;
                if (IsWithinSafeCharsBlock(ch) || SafeSpecificChars.Contains(ch))
                {
                    encoded.Add(b);
                }
                else if (ch == ' ')
                {
                    encoded.Add((byte)'+');
                }
                else
                {
                    encoded.Add((byte)'%');
                    // High nibble first, then low: byte 0x2F ('/') gives 2 and 15, written as %2f.
                    encoded.Add((byte)IntToHex((b >> 4) & 15));
                    encoded.Add((byte)IntToHex((b & 15)));
                }
            }

            return encoded.ToArray();
        }

        private static char IntToHex(int charInteger)
        {
            if (charInteger <= 9)
            {
                return (char) (charInteger + '0');
            }

            // Values 10 to 15 map to 'a' through 'f'; for example 12 gives 'c'.
            return (char) ((charInteger - 10) + 'a');
        }

        // ReSharper disable once InconsistentNaming
        private static bool IsWithinSafeCharsBlock(char ch)
        {
            return (ch >= 'a' && ch <= 'z') ||
                   (ch >= 'A' && ch <= 'Z') ||
                   (ch >= '0' && ch <= '9');
        }
    }
}
