// Stand-in for the camera API's name lookup (Telvonex.Vapix.Common.Net): resolves a camera's host
// name through the system resolver.
namespace Telvonex.Vapix.Common.Net
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;

    /// <summary>
    ///     A host name could not be resolved.
    /// </summary>
    [Serializable]
    public class DnsAddressResolveException : Exception
    {
        public DnsAddressResolveException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///     Resolves host names.
    /// </summary>
    public interface IDnsAddressResolver
    {
        /// <summary>Gives the host's first IPv4 address; throws <see cref="DnsAddressResolveException" /> when there is none.</summary>
        Task<string> ResolveIPAddressAsync(string hostName);
    }

    /// <summary>
    ///     Resolves through the system resolver.
    /// </summary>
    public class DnsAddressResolver : IDnsAddressResolver
    {
        public async Task<string> ResolveIPAddressAsync(string hostName)
        {
            try
            {
                var address = (await Dns.GetHostAddressesAsync(hostName)).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                if (address == null)
                {
                    throw new DnsAddressResolveException("No IPv4 address for " + hostName);
                }

                return address.ToString();
            }
            catch (SocketException e)
            {
                throw new DnsAddressResolveException("Could not resolve " + hostName, e);
            }
        }
    }
}
