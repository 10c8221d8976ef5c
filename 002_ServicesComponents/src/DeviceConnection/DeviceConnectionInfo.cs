/*
 * Adds a serial number to an address and port and compares instances by all three values, so two
 * objects describing the same device at the same endpoint count as equal.
 */
namespace Services.Components.DeviceConnection
{
    using System;
    using Services.Components.Cameras;

    public class DeviceConnectionInfo : ConnectionInfo, IEquatable<DeviceConnectionInfo>
    {
        private readonly string serialNumber;

        public DeviceConnectionInfo(string serialNumber, string address, int port)
            : this(serialNumber, new ConnectionInfo(address, port))
        {
        }

        /// <summary>
        /// Address and port are read out of the given ConnectionInfo and stored in the base, so
        /// this object keeps no reference to that argument.
        /// </summary>
        public DeviceConnectionInfo(string serialNumber, ConnectionInfo connectionInfo)
            : base(connectionInfo.Address, connectionInfo.Port)
        {
            this.serialNumber = serialNumber;
        }

        public string SerialNumber { get { return this.serialNumber; } }

        /// <summary>
        /// True only when the serial number, address and port all match; a null argument is never
        /// equal.
        /// </summary>
        public bool Equals(DeviceConnectionInfo other)
        {
            if (other == null)
            {
                return false;
            }

            return this.SerialNumber == other.SerialNumber && Address == other.Address && this.Port == other.Port;
        }

        public override int GetHashCode()
        {
            // Combines the three hashes with XOR so that instances Equals treats as equal produce
            // the same hash code.
            return this.SerialNumber.GetHashCode() ^ this.Address.GetHashCode() ^ this.Port.GetHashCode();
        }
    }
}
