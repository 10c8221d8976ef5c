// Stand-in for the camera API's network parameter names (Telvonex.Vapix.Parameters.Network): the
// camera's name service and the NAT traversal (UPnP) of its router.
namespace Telvonex.Vapix.Parameters.Network
{
    /// <summary>
    ///     The camera's name service, which tells the cloud's dynamic DNS where the camera is.
    /// </summary>
    public static class TelvonexNS
    {
        public const string Enabled = "Network.TelvonexNS.Enabled";
    }
}

namespace Telvonex.Vapix.Parameters.Network.UPnP
{
    /// <summary>
    ///     The port the camera's router opens for it, and the router's external address.
    /// </summary>
    public static class NATTraversal
    {
        public const string Enabled = "Network.UPnP.NATTraversal.Enabled";
        public const string Active = "Network.UPnP.NATTraversal.Active";
        public const string ExternalIPAddress = "Network.UPnP.NATTraversal.ExternalIPAddress";
    }
}

namespace Telvonex.Vapix.Parameters.Network.Dns
{
    /// <summary>
    ///     The name servers the camera asks.
    /// </summary>
    public static class Resolver
    {
        public const string ObtainFromDHCP = "Network.Resolver.ObtainFromDHCP";
        public const string NameServer1 = "Network.Resolver.NameServer1";
        public const string NameServer2 = "Network.Resolver.NameServer2";
    }
}
