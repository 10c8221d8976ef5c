// Stand-in for the camera's name service and its router's NAT traversal: the parameters a camera
// behind a UPnP router has, and what its name service reports to the cloud's dynamic DNS.
namespace Telvonex.Vapix
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    using Telvonex.Vapix.Parameters.Network.UPnP;

    using NameService = Telvonex.Vapix.Parameters.Network.TelvonexNS;
    using SystemParameters = Telvonex.Vapix.Parameters.System;

    /// <summary>
    ///     Where a camera's name service says the camera is; external parts are null while the
    ///     router has no port open for it.
    /// </summary>
    public class NameServiceReport
    {
        public IPAddress LocalAddress { get; internal set; }

        public int LocalPort { get; internal set; }

        public IPAddress ExternalAddress { get; internal set; }

        public int? ExternalPort { get; internal set; }
    }

    public partial class SimulatedCamera
    {
        private const string Yes = "yes";

        /// <summary>The cameras whose name service is on, by serial number.</summary>
        private static readonly Dictionary<string, SimulatedCamera> NameServiceCameras = new Dictionary<string, SimulatedCamera>();

        /// <summary>
        ///     Puts the camera behind a UPnP router whose external address is given; the router
        ///     forwards the external port once the camera's NAT traversal is on. Name service and
        ///     NAT traversal start off.
        /// </summary>
        public void ConnectToRouter(string externalAddress, int externalPort)
        {
            this.SetParameters(new Dictionary<string, string>
            {
                { NameService.Enabled, "no" },
                { NATTraversal.Enabled, "no" },
                { NATTraversal.Active, Yes },
                { NATTraversal.ExternalIPAddress, externalAddress },
                { SystemParameters.AlternateBoaPort, externalPort.ToString(System.Globalization.CultureInfo.InvariantCulture) }
            });
        }

        /// <summary>Gives the report of the camera's name service, or null when it is off.</summary>
        public static NameServiceReport GetNameServiceReport(string serialNumber)
        {
            SimulatedCamera camera;
            lock (NameServiceCameras)
            {
                if (!NameServiceCameras.TryGetValue(serialNumber, out camera))
                {
                    return null;
                }
            }

            var parameters = camera.GetParameters(new[] { NATTraversal.Enabled, NATTraversal.ExternalIPAddress, SystemParameters.AlternateBoaPort });
            IPAddress local;
            IPAddress.TryParse(camera.Address, out local);
            var open = parameters[NATTraversal.Enabled] == Yes;
            return new NameServiceReport
            {
                LocalAddress = local,
                LocalPort = camera.Port,
                ExternalAddress = open ? IPAddress.Parse(parameters[NATTraversal.ExternalIPAddress]) : null,
                ExternalPort = open ? int.Parse(parameters[SystemParameters.AlternateBoaPort], System.Globalization.CultureInfo.InvariantCulture) : (int?)null
            };
        }

        /// <summary>Turns the name service on or off; the client itself writes its Enabled parameter.</summary>
        internal void SetNameService(bool enabled)
        {
            lock (NameServiceCameras)
            {
                if (enabled)
                {
                    NameServiceCameras[this.SerialNumber] = this;
                }
                else
                {
                    NameServiceCameras.Remove(this.SerialNumber);
                }
            }
        }
    }
}
