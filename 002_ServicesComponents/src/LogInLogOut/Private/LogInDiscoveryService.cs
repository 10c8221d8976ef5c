using System;
using System.Threading;
using System.Threading.Tasks;

using Telvonex.Core.Logging;

using Services.Components.CameraDiscovery;

namespace Services.Components.LogInLogOut.Private
{
    /// <summary>
    /// Provides methods for discovery of Axis network devices.
    /// </summary>
    internal class LogInDiscoveryService : ILogInDiscoveryService
    {
        #region Private fields

        private readonly IDeviceDiscoveryService deviceDiscoveryService;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LogInDiscoveryService"/> class.
        /// </summary>
        public LogInDiscoveryService(IDeviceDiscoveryService deviceDiscoveryService)
        {
            this.deviceDiscoveryService = deviceDiscoveryService;
        }       

        /// <summary>
        /// Starts the discovery. Any found device, that supports the required API, will be reported in the ‘reportDeviceAction’.
        /// </summary>
        /// <param name="reportDeviceAction">Callback when a device is found.</param>
        /// <param name="ct">The cancellation token.</param>
        public async Task StartDiscoveryAsync(Action<DeviceConnection.DeviceConnectionInfo> reportDeviceAction, CancellationToken ct)
        {
            try
            {
                // Cancellation ends the search normally: the OperationCanceledException is logged
                // and swallowed, so callers awaiting this task see completion, not a cancelled
                // task. Any other exception still propagates. Devices already reported through the
                // callback stay reported.
                await deviceDiscoveryService.GetDevicesUnfilteredAsync(reportDeviceAction, ct);
            }
            catch (OperationCanceledException)
            {
                Log.Info("Search stopped");
            }
        }
    }
}
