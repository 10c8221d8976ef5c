/*
 * Builds the list of candidate connections for the cameras of an internet site, one camera at a
 * time. For each camera it first adds direct connections from its local, external, hostname and
 * manual address settings, each only when an address and a non-zero port are present. It then adds
 * connections whose task resolves a name through an SRV record lookup and completes with null when
 * the record is unsuccessful. A camera can therefore yield from zero to six entries, in a fixed
 * order.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using Core.Components.Srv;
using Services.Components.DeviceConnection;
using Services.Components.InternetAccess;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Services.Components.LogInLogOut.Private
{
    class InternetSiteConnectionService : IInternetSiteConnectionService
    {
        private readonly ISrvRecordService srvRecordService;
        public InternetSiteConnectionService(ISrvRecordService srvRecordService)
        {
            this.srvRecordService = srvRecordService;
        }

        public IEnumerable<AsyncDeviceConnection> GetConnections(InternetSite internetSite, CancellationToken ct)
        {
            Parameter.RequiresNotNull(internetSite);

            // Cameras sharing a serial number are reduced to one before connections are built, so
            // the same camera is not listed twice.
            var distinctCameras = internetSite.Cameras.Distinct((cam1, cam2) => cam1.SerialNumber == cam2.SerialNumber);
            return GetConnections(distinctCameras, ct);
        }

        public IEnumerable<AsyncDeviceConnection> GetConnections(IEnumerable<InternetCamera> cameras, CancellationToken ct)
        {
            var asyncDeviceConnections = new List<AsyncDeviceConnection>();
            foreach (var siteDevice in cameras)
            {
                // For each camera the list holds the four direct candidates first, then the
                // lookup-based ones, in exactly this call order.
                TryAddLocalConnection(siteDevice, asyncDeviceConnections);
                TryAddExternalConnection(siteDevice, asyncDeviceConnections);
                TryAddHostnameConnection(siteDevice, asyncDeviceConnections);
                TryAddManualConnection(siteDevice, asyncDeviceConnections);

                // These calls start the SRV lookups at once, because an async method runs up to
                // its first await when invoked; nothing here awaits them.
                TryAddResolvedHostnameConnection(siteDevice, asyncDeviceConnections, ct);
                TryAddResolvedManualConnection(siteDevice, asyncDeviceConnections, ct);
            }

            return asyncDeviceConnections;
        }

        private static void TryAddLocalConnection(InternetCamera siteDevice, IList<AsyncDeviceConnection> asyncDeviceConnections)
        {
            var deviceConnection = CreateDeviceConnection(siteDevice.SerialNumber, siteDevice.LocalAddress, siteDevice.LocalPort);
            AddConnection(deviceConnection, asyncDeviceConnections);
        }

        private static void TryAddExternalConnection(InternetCamera siteDevice, IList<AsyncDeviceConnection> asyncDeviceConnections)
        {
            var deviceConnection = CreateDeviceConnection(siteDevice.SerialNumber, siteDevice.ExternalAddress, siteDevice.ExternalPort);
            AddConnection(deviceConnection, asyncDeviceConnections);
        }

        private static void TryAddHostnameConnection(InternetCamera siteDevice, IList<AsyncDeviceConnection> asyncDeviceConnections)
        {
            // Uses the host name with the external port; the resolved variant below takes its port
            // from the SRV record instead.
            var deviceConnection = CreateDeviceConnection(siteDevice.SerialNumber, siteDevice.HostName, siteDevice.ExternalPort);
            AddConnection(deviceConnection, asyncDeviceConnections);
        }

        private static void TryAddManualConnection(InternetCamera siteDevice, IList<AsyncDeviceConnection> asyncDeviceConnections)
        {
            var deviceConnection = CreateDeviceConnection(siteDevice.SerialNumber, siteDevice.ManualAddress, siteDevice.ManualPort);
            AddConnection(deviceConnection, asyncDeviceConnections);
        }

        private void TryAddResolvedHostnameConnection(InternetCamera siteDevice, IList<AsyncDeviceConnection> asyncDeviceConnections, CancellationToken ct)
        {
            if (siteDevice.HostName == null)
            {
                return;
            }

            var asyncDeviceConnection = new AsyncDeviceConnection(siteDevice.SerialNumber, ResolveConnectionAsync(siteDevice.SerialNumber, siteDevice.HostName, ct));
            asyncDeviceConnections.Add(asyncDeviceConnection);
        }

        private void TryAddResolvedManualConnection(InternetCamera siteDevice, IList<AsyncDeviceConnection> asyncDeviceConnections, CancellationToken ct)
        {
            if (siteDevice.ManualAddress == null)
            {
                return;
            }

            IPAddress ipAddress;
            // An address that parses as an IP needs no lookup; the direct manual entry added
            // earlier already covers it when its port is set.
            if (IPAddress.TryParse(siteDevice.ManualAddress, out ipAddress))
            {
                Log.Info("Manual address was already an IP address {0}", siteDevice.ManualAddress);
                return;
            }

            var asyncDeviceConnection = new AsyncDeviceConnection(siteDevice.SerialNumber, ResolveConnectionAsync(siteDevice.SerialNumber, siteDevice.ManualAddress, ct));
            asyncDeviceConnections.Add(asyncDeviceConnection);
        }

        private async Task<DeviceConnectionInfo> ResolveConnectionAsync(string serialNumber, string hostName, CancellationToken ct)
        {
            var srvRecord = await srvRecordService.GetSrvRecordAsync(hostName, ct);
            // On an unsuccessful record the task completes with null, so callers that await it
            // must check the result.
            if (srvRecord.IsSuccessful)
            {
                return new DeviceConnectionInfo(serialNumber, srvRecord.IpEndPoint.Address.ToString(), srvRecord.IpEndPoint.Port);
            }

            return null;
        }

        private static DeviceConnectionInfo CreateDeviceConnection(string serialNumber, string address, int? port)
        {
            // Rejects a blank address, a missing port or port 0; for example, a LocalPort of null
            // or 0 means no local entry is added for that camera.
            if (string.IsNullOrWhiteSpace(address) || port == null || port.Value == 0)
            {
                return null;
            }

            return new DeviceConnectionInfo(serialNumber, address, port.Value);
        }

        private static DeviceConnectionInfo CreateDeviceConnection(string serialNumber, IPAddress address, int? port)
        {
            // A null IPAddress yields no entry; otherwise its text form goes through the same
            // checks as the string overload.
            if (address == null)
            {
                return null;
            }

            return CreateDeviceConnection(serialNumber, address.ToString(), port);
        }

        private static void AddConnection(DeviceConnectionInfo connectionInfo, IList<AsyncDeviceConnection> asyncDeviceConnections)
        {
            if (connectionInfo != null)
            {
                // Direct entries are wrapped in a task too, so every list item is consumed the
                // same way as the resolved ones.
                asyncDeviceConnections.Add(new AsyncDeviceConnection(connectionInfo.SerialNumber, TaskBuilder.FromResult(connectionInfo)));
            }
        }
    }
}
