/*
 * Checks a camera's connectivity up to the given number of times, waiting five seconds between
 * failed checks, and returns true at the first success.
 */
namespace Services.Components.RemoteAccess.Acap.Private
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    using Services.Components.Cameras;
    using Services.Components.DeviceConnection;

    /// <summary>
    ///     Probes the camera until it answers, as after an upload that restarts its remote connection.
    /// </summary>
    internal class AcapConnectionService : IAcapConnectionService
    {
        private static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(5);

        #region Dependencies

        private readonly IDeviceConnectivityService deviceConnectivityService;

        #endregion

        public AcapConnectionService(IDeviceConnectivityService deviceConnectivityService)
        {
            this.deviceConnectivityService = deviceConnectivityService;
        }

        public async Task<bool> TestConnectivityAsync(Camera camera, CancellationToken ct, int attempts)
        {
            Parameter.RequiresNotNull(camera, nameof(camera));

            // The connection info is built once from the camera and reused for every attempt.
            var connection = new DeviceConnectionInfo(camera.SerialNumber, camera.Address, camera.Port);
            // An attempts value of zero or less skips the loop and returns false without
            // contacting the camera.
            for (var attempt = 1; attempt <= attempts; attempt++)
            {
                if (await this.deviceConnectivityService.CheckConnectivityAsync(connection, camera.Credentials, ct))
                {
                    return true;
                }

                Log.Info("No contact with {0}, attempt {1} of {2}", camera, attempt, attempts);
                // No wait follows the last attempt. For example, attempts = 3 gives at most two
                // waits, about ten seconds plus the time of the checks.
                if (attempt < attempts)
                {
                    // When ct is cancelled, the delay throws instead of the method returning
                    // false.
                    await Task.Delay(RetryInterval, ct);
                }
            }

            return false;
        }
    }
}
