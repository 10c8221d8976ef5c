/*
 * Wraps a device serial number as a value type that holds exactly twelve hexadecimal characters
 * and compares them case-insensitively. The constructor validates the input, while ToString,
 * equality and hashing all work on the uppercase form, so "abcdef012345" and "ABCDEF012345" are
 * equal. A default instance stores no string and reports the all-zero serial, which Empty and
 * IsEmpty rely on.
 */
namespace Core.Components.Device
{
    using System;
    using System.Text;
    using System.Text.RegularExpressions;
    using Telvonex.Core.Contracts;

    public struct DeviceSerialNumber
    {
        /// <summary>
        /// Default struct value, so its field is null and ToString yields the all-zero text.
        /// </summary>
        public static readonly DeviceSerialNumber Empty = default(DeviceSerialNumber);
        private const string EmptySerialsNumber = "000000000000";
        private const int SerialNumberLength = 12;
        private readonly string serialNumber;
        /// <summary>
        /// Anchored at both ends, so every character must be hex, not just some of them.
        /// </summary>
        private static readonly Regex OnlyHexadecimalCharactersRegex = new Regex("^[a-fA-F0-9]+$");

        public DeviceSerialNumber(string serialNumber)
        {
            Parameter.RequiresNotNullOrWhiteSpace(serialNumber);
            Parameter.Requires(serialNumber.Length==SerialNumberLength);
            Parameter.Requires(IsOnlyHexadecimalCharacters(serialNumber));
            this.serialNumber = serialNumber;
        }

        public bool IsEmpty
        {
            // True both for Empty and for a serial built from twelve zeros, because both print the
            // same text.
            get { return ToString() == EmptySerialsNumber; }
        }

        public static implicit operator string(DeviceSerialNumber deviceSerialNumber)
        {
            return deviceSerialNumber.serialNumber.ToUpperInvariant();
        }

        public override bool Equals(object obj)
        {
            return obj != null && ToString() == obj.ToString();
        }

        public override int GetHashCode()
        {
            // Uses the first four UTF-8 bytes of the uppercase text as the hash. Hex text is
            // ASCII, so twelve bytes are always present, and equal values hash alike.
            var bytes = Encoding.UTF8.GetBytes(ToString());
            return BitConverter.ToInt32(bytes, 0);
        }

        public static bool operator ==(DeviceSerialNumber first, DeviceSerialNumber second)
        {
            return first.ToString() == second.ToString();
        }

        public static bool operator !=(DeviceSerialNumber first, DeviceSerialNumber second)
        {
            return !(first == second);
        }

        public override string ToString()
        {
            if (this.serialNumber != null)
            {
                return this.serialNumber.ToUpperInvariant();
            }
            return EmptySerialsNumber;
        }

        private static bool IsOnlyHexadecimalCharacters(string cameraSerialNumber)
        {
            return OnlyHexadecimalCharactersRegex.IsMatch(cameraSerialNumber);
        }

    }
}
