using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.Maintenance;

namespace Services.Components.DeviceConnection.Private
{
    /// <summary>
    /// Device connectivity service.
    /// </summary>
    internal class DeviceConnectivityService : IDeviceConnectivityService
    {
        private readonly IHttpConnectivityClient httpConnectivityClient;
        /// <summary>
        /// Used by TryContactDeviceAsync, so a quick probe gives up after two seconds instead of
        /// waiting on a device that is slow or absent.
        /// </summary>
        private readonly TimeSpan connectivityCheckTimeout = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Used by the public CheckConnectivityAsync overload, for callers that can afford to wait
        /// for a device that answers slowly.
        /// </summary>
        private readonly TimeSpan longConnectivityCheckTimeout = TimeSpan.FromSeconds(35);

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceConnectivityService"/> class.
        /// </summary>
        /// <param name="httpConnectivityClient">The http connectivity client.</param>
        public DeviceConnectivityService(IHttpConnectivityClient httpConnectivityClient)
        {
            this.httpConnectivityClient = httpConnectivityClient;
        }

        /// <summary>
        /// Tries to contact the device an returns true if the device is connectable. The default timeout is used.
        /// </summary>
        /// <param name="deviceConnectionInfo">The device connection info containing address, port and serial number.</param>
        /// <param name="credentials">The device credentials.</param>
        /// <param name="ct">The ct.</param>
        /// <returns></returns>
        public async Task<bool> TryContactDeviceAsync(DeviceConnectionInfo deviceConnectionInfo, NetworkCredential credentials, CancellationToken ct)
        {
            return await CheckConnectivityAsync(deviceConnectionInfo, credentials, connectivityCheckTimeout, ct);
        }

        /// <summary>
        /// Checks the connectivity to the device defined by the connection info. Long timeout is used.
        /// </summary>
        /// <param name="deviceConnectionInfo">The device connection info containing address, port and serial number for the device to check.</param>
        /// <param name="credentials">The device credentials.</param>
        /// <param name="ct">The ct.</param>
        /// <returns></returns>
        public async Task<bool> CheckConnectivityAsync(DeviceConnectionInfo deviceConnectionInfo, NetworkCredential credentials, CancellationToken ct)
        {
            return await CheckConnectivityAsync(deviceConnectionInfo, credentials, longConnectivityCheckTimeout, ct);
        }

        /// <summary>
        /// Returns true only when the device answers and, if it reports a serial number, that
        /// number matches the expected one. An empty or null reported serial is accepted without
        /// comparison.
        /// </summary>
        private async Task<bool> CheckConnectivityAsync(DeviceConnectionInfo deviceConnectionInfo, NetworkCredential credentials, TimeSpan timeout, CancellationToken ct)
        {
            VapixDevice device = new VapixDevice(deviceConnectionInfo.Address, deviceConnectionInfo.Port, credentials);
            HttpConnectivity connectivity = await httpConnectivityClient.GetConnectivityAsync(device, timeout, ct);

            if (connectivity.IsConnectable)
            {
                // Only the expected serial is upper-cased, so a match requires the device to
                // report its serial in upper case. A null expected serial throws here once the
                // device reports a non-empty serial.
                if (!string.IsNullOrEmpty(connectivity.SerialNumber) && connectivity.SerialNumber != deviceConnectionInfo.SerialNumber.ToUpperInvariant())
                {
                    Log.Warn(
                        "Unexpected device found on {0}:{1}. Expected: {2}, Found: {3}",
                        deviceConnectionInfo.Address,
                        deviceConnectionInfo.Port,
                        deviceConnectionInfo.SerialNumber,
                        connectivity.SerialNumber);

                    // A different unit answering at the same address and port counts as not
                    // connected, so the caller does not treat another device as the expected one.
                    return false;
                }

                return true;
            }

            return false;
        }
    }
}
