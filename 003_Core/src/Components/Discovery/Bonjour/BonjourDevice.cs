/*
 * Holds what one discovery packet yields: a main endpoint, an optional 169.254 link-local endpoint
 * and the serial text, all set once at construction.
 */
using System.Net;

namespace Core.Components.Discovery.Bonjour
{
    internal class BonjourDevice
    {
        public BonjourDevice(IPEndPoint address, string serialNumber, IPEndPoint linkLocal = null)
        {
            Address = address;
            LinkLocal = linkLocal;
            SerialNumber = serialNumber;
        }

        public IPEndPoint Address { get; private set; }
        public IPEndPoint LinkLocal { get; private set; }
        public string SerialNumber { get; private set; }
    }
}
