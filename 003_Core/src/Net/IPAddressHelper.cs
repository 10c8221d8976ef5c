/*
 * Resolves the local host's addresses through DNS and keeps only the IPv4 ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;


namespace Core.Net
{
  public class IPAddressHelper : IIPAddressHelper
  {
    public IEnumerable<IPAddress> LocalIpv4Addresses()
    {
      return Dns.GetHostAddresses(string.Empty).Where(c => c.AddressFamily == AddressFamily.InterNetwork);
    }
  }
}
