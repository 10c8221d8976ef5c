/*
 * Converts 32-bit integers to and from big-endian byte arrays, reversing BitConverter's bytes only
 * when the host is little-endian.
 */
using System;
using System.Linq;

namespace Services.Extensions
{
    internal static class EndianExtensions
    {
        internal static byte[] ToNetworkBytes(this int value)
        {
            if (BitConverter.IsLittleEndian)
            {
                var converted =  BitConverter.GetBytes(value);
                Array.Reverse(converted);
                return converted;
            }

            return BitConverter.GetBytes(value);
        }

        internal static int ToIntFromNetworkBytes(this byte[] value)
        {
            if (BitConverter.IsLittleEndian)
            {
                // Example: {0,0,1,2} is reversed into a copy {2,1,0,0}, which reads little-endian
                // as 258; the caller's array is not changed.
                return BitConverter.ToInt32(Enumerable.Reverse(value).ToArray(), 0);
            }
            return BitConverter.ToInt32(value, 0);
        }
    }
}
