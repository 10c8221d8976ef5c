namespace Core.Net
{
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    ///     The computer's own addresses.
    /// </summary>
    public interface IIPAddressHelper
    {
        /// <summary>Gets the local IPv4 addresses.</summary>
        IEnumerable<IPAddress> LocalIpv4Addresses();
    }
}
