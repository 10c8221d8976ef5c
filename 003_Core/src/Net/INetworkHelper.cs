namespace Core.Net
{
    using System.Collections.Generic;

    /// <summary>
    ///     Facts of the computer's network set-up.
    /// </summary>
    public interface INetworkHelper
    {
        /// <summary>Gets the IPv4 DNS servers of the computer's interfaces.</summary>
        IList<string> GetComputerDnsServers();
    }
}
