using System.Net;
using Telvonex.Core.Contracts;

namespace Core.Components.Discovery
{
    /// <summary>
    /// Discovered Bonjour device
    /// </summary>
    public class DiscoveredDevice
    {
        /// <summary>
        /// Create DiscoveredDevice structure with the given address, serial number, and the network interface
        /// associated with the address. Either the address or LinkLocal endpoint must be non-null.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="serialNumber"></param>
        /// <param name="interfaceAddress"></param>
        /// <param name="linkLocal"></param>
        public DiscoveredDevice(IPEndPoint address, string serialNumber, IPAddress interfaceAddress,
            IPEndPoint linkLocal = null)
        {
            // At least one endpoint is required; serial number and interface address may still be
            // null.
            Parameter.Requires(address != null || linkLocal != null, "Address and LinkLocal can not both be null!");
            
            Address = address;
            LinkLocal = linkLocal;
            SerialNumber = serialNumber;
            InterfaceAddress = interfaceAddress;
        }

        /// <summary>
        /// Device address. Can be null, but not both null and LinkLocal.
        /// </summary>
        public IPEndPoint Address { get; private set; }

        /// <summary>
        /// Link local endpoint, what is before the scope id is an IPv6-link local address,
        /// what is after the % sign is the scope id. This can be null, but not at the same
        /// time as Address.
        /// </summary>
        public IPEndPoint LinkLocal { get; private set; }

        /// <summary>
        /// Device serial number (Mac address)
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Interface address used during search
        /// </summary>
        public IPAddress InterfaceAddress { get; private set; }

        /// <summary>
        /// Check devices for equality
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns>True if the object is DiscoveredDevice and Address, LinkLocal, SerialNumber and InterfaceAddress are equal, otherwise false</returns>
        public override bool Equals(object obj)
        {
            var other = obj as DiscoveredDevice;
            if (other == null)
            {
                return false;
            }

            // The static object.Equals handles null on either side, so two devices whose Address
            // is null still compare equal on that field.
            return Equals(Address, other.Address) &&
                   Equals(InterfaceAddress, other.InterfaceAddress) &&
                   Equals(LinkLocal, other.LinkLocal) &&
                   SerialNumber == other.SerialNumber;
        }

        /// <summary>
        /// Compute a hash code from the device's fields.
        /// </summary>
        /// <returns>A hash code for the given instance.</returns>
        public override int GetHashCode()
        {
            // Null fields contribute 0, and XOR keeps the hash consistent with Equals; swapping
            // equal values between fields yields the same hash, which only costs collisions.
            return (Address != null ? Address.GetHashCode() : 0) ^
                   (InterfaceAddress != null ? InterfaceAddress.GetHashCode() : 0) ^
                   (LinkLocal != null ? LinkLocal.GetHashCode() : 0) ^
                   (SerialNumber != null ? SerialNumber.GetHashCode() : 0);
        }
    }
}
