/*
 * Upgrades a camera's firmware when its product lists a newer release than the version the camera
 * reports. The code compares the camera's parsed version with the highest version in the product's
 * firmware list. It then downloads that release, uploads it to the device, and polls the device
 * until it answers HTTP again or a time cap runs out. Progress goes to the caller's reportStatus
 * callback as Download, Upload and Restarting, or DownloadCanceled when a handled exception
 * occurs. Downloaded files are removed afterwards unless an exception outside the four handled
 * types escapes, and every wait goes through the injected time source.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.FirmwareUpgrade;
using Telvonex.Vapix.Maintenance;
using Telvonex.Web;
using Telvonex.Web.Firmware;
using Services.Components.Firmware;
using Services.Components.InternetAccess.OAuth;

namespace Services.Components.InstallCameras.Private
{
    /// <summary>
    /// Manages downloading and uploading firmware to camera.
    /// </summary>
    internal class FirmwareInstallation : IFirmwareInstallation
    {
        /// <summary>
        /// Caps each single connectivity probe made while waiting for the restarted device.
        /// </summary>
        private readonly TimeSpan connectivityTimeout = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Used as the pause between failed connectivity probes, not after a successful connect.
        /// </summary>
        private readonly TimeSpan timeToWaitAfterConnect = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Fixed wait before the first probe, giving the camera time to begin rebooting after the
        /// upload.
        /// </summary>
        private readonly TimeSpan timeToWaitAfterUpgrade = TimeSpan.FromSeconds(60);
        private readonly TimeSpan timeToWaitForAllServicesToStart = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Overall cap on the probing loop; it is linked with the caller's token.
        /// </summary>
        private readonly TimeSpan totalRestartWaitTimeout = TimeSpan.FromSeconds(300);

        private readonly IFirmwareUpgradeClient firmwareUpgradeClient;
        private readonly IFirmwareDownloadManager firmwareDownloadManager;
        private readonly ITokenCredentialsService tokenCredentialsService;
        private readonly IHttpConnectivityClient httpConnectivityClient;
        private readonly ITimeSource timeSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareInstallation"/> class.
        /// </summary>
        /// <param name="firmwareUpgradeClient">Firmware upgrade client instance.</param>
        /// <param name="firmwareDownloadManager">Firmware download manager instance.</param>
        /// <param name="tokenCredentialsService">Token credentials service.</param>
        /// <param name="httpConnectivityClient">Http connectivity client.</param>
        /// <param name="timeSource">Time source.</param>
        public FirmwareInstallation(IFirmwareUpgradeClient firmwareUpgradeClient, IFirmwareDownloadManager firmwareDownloadManager, ITokenCredentialsService tokenCredentialsService, IHttpConnectivityClient httpConnectivityClient, ITimeSource timeSource)
        {
            this.firmwareUpgradeClient = firmwareUpgradeClient;
            this.firmwareDownloadManager = firmwareDownloadManager;
            this.tokenCredentialsService = tokenCredentialsService;
            this.httpConnectivityClient = httpConnectivityClient;
            this.timeSource = timeSource;
        }

        /// <summary>
        /// Download latest firmware for a product and upload it to its camera.
        /// </summary>
        public async Task InstallFirmwareAsync(InstallCamera device, Product productFirmware, Action<InstallationStatus, InstallCamera> reportStatus, CancellationToken ct)
        {
            // Only the device is checked here; a null productFirmware makes GetLatestFirmware
            // return null, so the method logs and returns before any download.
            Parameter.RequiresNotNull(device);
            FirmwareInfo latestFirmware = GetLatestFirmware(productFirmware);
            FirmwareVersion cameraFirmwareVersion = GetCameraFirmwareVersion(device);
            FirmwareVersion newVersion = latestFirmware?.Version;
            // Skips when either version is unknown or the camera is already current. For example,
            // a camera at 9.80.1 with a latest release of 9.80.2 proceeds, while a camera at
            // 9.80.2 or higher returns here.
            if (cameraFirmwareVersion == null || newVersion == null || cameraFirmwareVersion >= newVersion)
            {
                Log.Info("No need to upgrade firmware for {0}, camera version: {1}, released version: {2}", device, cameraFirmwareVersion == null ? "no version found" : cameraFirmwareVersion.ToString(), newVersion == null ? "no version found" : newVersion.ToString());
                return;
            }

            reportStatus(InstallationStatus.Download, device);

            try
            {
                Log.Info("Upgrading firmware for {0}, camera version: {1}, released version: {2}", device, cameraFirmwareVersion.ToString(), latestFirmware.Version);
                // Downloads with the current token credentials and passes progress to
                // device.HandleProgress; the using disposes the stream even if upload or restart
                // waiting throws.
                using (Stream firmware = await firmwareDownloadManager.DownloadFirmwareAsync(tokenCredentialsService.GetCredentials(), latestFirmware, device.ModelName, device.HandleProgress, ct))
                {
                    // if firmware has been downloaded, ok, we should proceed allways
                    if (firmware != null)
                    {
                        // Reached only for a non-null stream; a null download skips upload without
                        // any further status report, but the firmware files are still removed.
                        reportStatus(InstallationStatus.Upload, device);

                        // Builds the device connection from the camera's address, port and
                        // credentials; the same instance is used for both upload and restart
                        // polling.
                        VapixDevice vapixDevice = new VapixDevice(device.Address, device.Port, device.Credentials);
                        await UploadFirmwareAsync(firmware, vapixDevice, ct);
                        Log.Info("Upload firmware for camera: {0}, {1}. {2}.", device, latestFirmware.Version, latestFirmware.DownloadFirmwarePath);

                        // Restarting is reported even when UploadFirmwareAsync only logged a
                        // failed or rejected upload, because that method swallows those cases.
                        reportStatus(InstallationStatus.Restarting, device);
                        await WaitForDeviceRestartAsync(vapixDevice, ct);
                        Log.Info("Camera restarted: {0}, {1}. {2}.", device, latestFirmware.Version, latestFirmware.DownloadFirmwarePath);
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                // Every handler here logs and reports DownloadCanceled, even when the failure came
                // from the upload or restart stage. Execution then falls through to file removal
                // for newVersion.
                Log.Warn("Firmware upgrade canceled: {0}, {1}. {2}. {3}", device, latestFirmware.Version, latestFirmware.DownloadFirmwarePath, e);
                reportStatus(InstallationStatus.DownloadCanceled, device);
            }
            catch (TelvonexWebException e)
            {
                Log.Warn("Could not upgrade firmware: {0}, {1}. {2}. {3}", device, latestFirmware.Version, latestFirmware.DownloadFirmwarePath, e);
                reportStatus(InstallationStatus.DownloadCanceled, device);
            }
            catch (VapixException e)
            {
                Log.Warn("Could not download firmware: {0}, {1}. {2}. {3}", device, latestFirmware.Version, latestFirmware.DownloadFirmwarePath, e);
                reportStatus(InstallationStatus.DownloadCanceled, device);
            }
            catch (IOException e)
            {
                Log.Warn("Failed to open firmware: {0}, {1}. {2}. {3}", device, latestFirmware.Version, latestFirmware.DownloadFirmwarePath, e);
                reportStatus(InstallationStatus.DownloadCanceled, device);
            }

            // Remove firmware if was installed.
            await firmwareDownloadManager.RemoveFirmwareFilesAsync(device.ModelName, newVersion);
        }

        /// <summary>
        /// Wait for addresses to return once a camera is restarting after an update
        /// </summary>
        /// <param name="device">The updated camera</param>
        private async Task WaitForDeviceRestartAsync(VapixDevice device, CancellationToken ct)
        {
            // Uses the caller's token only, so this 60 s wait is not limited by the 300 s cap that
            // starts afterwards.
            await timeSource.DelayAsync(timeToWaitAfterUpgrade, ct);
            HttpConnectivity finalResult;

            // CancellationTokenSource threw exception if created without timeout
            using (CancellationTokenSource totalTimeoutTokenSource = timeSource.CreateCtsCanceledAfter(totalRestartWaitTimeout))
            using (CancellationTokenSource combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(totalTimeoutTokenSource.Token, ct))
            {
                // Probes with a 20 s limit on each probe. On success it waits 20 s more for
                // services and stops. Otherwise it waits 15 s and tries again until the cap or the
                // caller cancels. If the cap trips between probes, the loop ends without an
                // exception and the caller logs the device as restarted.
                do
                {
                    finalResult = await httpConnectivityClient.GetConnectivityAsync(device, connectivityTimeout, combinedTokenSource.Token);
                    if (finalResult.IsConnectable)
                    {
                        Log.Info("Contact with device established. {0}:{1}", device.Address, device.Port);
                        // add some delay in order to make sure all camera services in a camera has started
                        await timeSource.DelayAsync(timeToWaitForAllServicesToStart, ct);
                        break;
                    }

                    // Uses the caller's token rather than the combined one, so the cap is only
                    // checked after this pause finishes.
                    await timeSource.DelayAsync(timeToWaitAfterConnect, ct);
                    Log.Info("No contact with device after upgrade. try again. {0}:{1}", device.Address, device.Port);
                } 
                while (!combinedTokenSource.IsCancellationRequested);
            }
        }

        /// <summary>
        /// Takes ownership of the stream and disposes it here, even though the caller's using also
        /// disposes it.
        /// </summary>
        private async Task UploadFirmwareAsync(Stream firmware, VapixDevice device, CancellationToken ct)
        {
            using (firmware)
            {
                Log.Info("Upgrade Device {0}:{1}", device.Address, device.Port);
                try
                {
                    bool result = await firmwareUpgradeClient.StartFirmwareUpgradeAsync(device, firmware, ct);
                    // A false result is only logged; the caller still reports Restarting and waits
                    // for the device.
                    if (!result)
                    {
                        Log.Info("Could not upgrade device: {0}:{1}.", device.Address, device.Port);
                    }
                }
                catch (VapixException e)
                {
                    // NoContactException is rethrown so it reaches the caller's VapixException
                    // handler and DownloadCanceled is reported; any other VapixException is
                    // swallowed after logging.
                    if (e is NoContactException)
                    {
                        throw;
                    }
                    Log.Warn("Could not upgrade device: {0}:{1}. {2}", device.Address, device.Port, e);
                }
            }
        }

        private static FirmwareInfo GetLatestFirmware(Product product)
        {
            // Returns the entry with the highest Version, or null for a null product or an empty
            // list.
            return product != null && product.FirmwareList.Any() ? product.FirmwareList.OrderByDescending(f => f.Version).First() : null;
        }

        private static FirmwareVersion GetCameraFirmwareVersion(InstallCamera camera)
        {
            Version version;
            Log.Info("Get firmware for device: {0}", camera);
            // Version.TryParse needs two to four numeric parts, so "9.80.3" parses but a suffixed
            // string such as "9.80.3_beta" fails and yields null. The parsed value is discarded;
            // FirmwareVersion is built from the original string.
            if (Version.TryParse(camera.FirmwareVersion, out version))
            {
                return new FirmwareVersion(camera.FirmwareVersion);
            }

            Log.Info("Could not parse firmware version: {0} for device: {1}.", camera.FirmwareVersion, camera);
            return null;
        }
    }
}
