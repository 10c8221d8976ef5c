/*
 * Sets the clock of every known camera from the computer and reports the ones that did not
 * succeed. SyncAllDevicesAsync drops cameras that share a serial number and runs one device sync
 * for each remaining camera concurrently. It then restarts recording rules on the full camera list
 * and builds the result. Each device sync copies the time zone and DST settings from the computer,
 * turns the camera's sync source off, writes the current UTC time and then sets the source to NTP.
 * VAPIX errors and cancellations become per-device results instead of being thrown.
 */
namespace Services.Components.Time.Private
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.DateAndTime;
    using Telvonex.Vapix.Param;
    using Telvonex.Vapix.Parameters;
    using Cameras;
    using Configuration.Cameras;

    /// <summary>
    /// The TimeSyncService.
    /// </summary>
    internal class TimeSyncService : ITimeSyncService
    {
        private readonly ICameraService cameraService;

        private readonly IDateClient dateClient;

        private readonly IParamClient paramClient;

        private readonly ITimeSource timeSource;

        private readonly ICameraConfigurationService cameraConfigurationService;

        private readonly ITimeService timeService;

        /// <summary>
        /// Shared static parameter sets for the Time.SyncSource parameter, reused by every device
        /// sync.
        /// </summary>
        private static readonly NameValueCollection ManualTimeParameters = new NameValueCollection { { Time.SyncSource, "None" } };

        private static readonly NameValueCollection NtpTimeParameters = new NameValueCollection { { Time.SyncSource, "NTP" } };

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSyncService"/> class.
        /// </summary>
        /// <param name="cameraService">
        /// The <see cref="ICameraService"/>.
        /// </param>
        /// <param name="dateClient">
        /// The <see cref="IDateClient"/>.
        /// </param>
        /// <param name="paramClient">
        /// The <see cref="IParamClient"/>.
        /// </param>
        /// <param name="timeSource">
        /// The <see cref="ITimeSource"/>.
        /// </param>
        /// <param name="cameraConfigurationService">
        /// The <see cref="ICameraConfigurationService"/>.
        /// </param>
        /// <param name="timeService">
        /// The <see cref="ITimeService"/>.
        /// </param>
        public TimeSyncService(ICameraService cameraService, IDateClient dateClient, IParamClient paramClient, ITimeSource timeSource, ICameraConfigurationService cameraConfigurationService, ITimeService timeService)
        {
            this.cameraService = cameraService;
            this.dateClient = dateClient;
            this.paramClient = paramClient;
            this.timeSource = timeSource;
            this.cameraConfigurationService = cameraConfigurationService;
            this.timeService = timeService;
        }

        /// <summary>
        /// Synchronizes all devices with local time of the computer.
        /// </summary>
        public async Task<TimeSyncResult> SyncAllDevicesAsync(CancellationToken ct)
        {
            Log.Info("Synchronizing device times.");

            // Only one entry per serial number is synced, so a camera registered more than once
            // gets a single set of writes.
            var cameras = this.cameraService.Cameras.Distinct((cam1, cam2) => cam1.SerialNumber == cam2.SerialNumber);

            // All device syncs start together, and the await completes once each has returned;
            // caught exception types never fault this WhenAll.
            var results = await TaskEx.WhenAll(cameras.Select(device => this.SetTimeInDeviceAsync(device, ct)));

            Log.Info("Done setting time - restart recordings");
            // This runs after every sync has finished and uses the list before deduplication; it
            // still runs when some devices failed or were canceled.
            await this.cameraConfigurationService.RestartRecordingRulesAsync(this.cameraService.Cameras);
            Log.Info("Recordings restarted");
            return this.GetTimeSyncResult(results);
        }

        private TimeSyncResult GetTimeSyncResult(IEnumerable<DeviceTimeSyncResult> results)
        {
            var resultsSumarry = new List<DeviceTimeSyncResult>();

            // Only non-Ok results are reported. Each one is expanded to every camera with the same
            // address and port, so two entries for one failed camera yield two Failed entries.
            foreach (var result in results.Where(res => res.Result != SyncResult.Ok))
            {
                resultsSumarry.AddRange(
                    this.cameraService.Cameras.Where(
                        camera => camera.Address == result.Camera.Address && camera.Port == result.Camera.Port)
                        .Select(camera => new DeviceTimeSyncResult(camera, result.Result)));
            }

            // An empty list means every synced device reported Ok.
            return new TimeSyncResult(resultsSumarry);
        }

        private async Task<DeviceTimeSyncResult> SetTimeInDeviceAsync(Camera device, CancellationToken ct)
        {
            var vapixDevice = new VapixDevice(device.Address, device.Port, device.Credentials);
            try
            {
                await this.timeService.SyncTimeZoneAndDstWithComputerAsync(vapixDevice);
                // If any step throws, the remaining steps are skipped, so a failure after this
                // line can leave the camera with its sync source set to None.
                await this.paramClient.SetParametersAsync(vapixDevice, ManualTimeParameters, ct);
                // The time is read from the injected source when this device reaches this step, so
                // concurrent devices may receive slightly different values.
                await this.dateClient.SetDateAndTimeAsync(vapixDevice, this.timeSource.GetUtcTime(), ct);
                await this.paramClient.SetParametersAsync(vapixDevice, NtpTimeParameters, ct);
                return new DeviceTimeSyncResult(device, SyncResult.Ok);
            }
            catch (VapixException)
            {
                // A VAPIX error at any step marks only this device Failed; other exception types
                // propagate and fault the whole sync.
                Log.Warn("Synchronizing failed for {0}.", device.SerialNumber);
                return new DeviceTimeSyncResult(device, SyncResult.Failed);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is returned as Canceled rather than rethrown, so
                // SyncAllDevicesAsync still restarts recordings and returns a result.
                Log.Warn("Synchronizing was canceled for {0}.", device.SerialNumber);
                return new DeviceTimeSyncResult(device, SyncResult.Canceled);
            }
        }
    }
}
