/*
 * Installs storage for a group of cameras that share one device serial. It first checks each
 * camera's flags to see whether a disk is already in place; otherwise it prepares an SD card,
 * reconfigures a working network share or creates a new share through the prepare-storage service.
 * After that choice, the public entry separately asks the device to require ext4 on its SD card
 * where supported. Device and storage failures become CameraInstallException, with two exceptions:
 * an unmounted SD card yields null, and a failed ext4 step is only logged.
 */
namespace Services.Components.InstallCameras {
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Disks;

    using Services.Components.Storage;

    /// <summary>
    /// Help IInstallService install disks on cameras
    /// </summary>
    public class DiskInstallation : IDiskInstallation {
        /// <summary>
        /// Fixed disk id sent to the capability and required-file-system calls, whatever id the
        /// listed SD disk itself reports.
        /// </summary>
        private const string SdDisk = "SD_DISK";
        private readonly IPrepareStorageService prepareStorageService;
        private readonly IStorageService storageService;
        private readonly IDiskClient diskClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskInstallation"/> class.
        /// </summary>
        /// <param name="prepareStorageService">Needed for installation of disks</param>
        /// <param name="storageService">Needed for retrieving automatic disk clean up max age</param>
        /// <param name="diskClient">Needed for installation of disks</param>
        public DiskInstallation(
            IPrepareStorageService prepareStorageService,
            IStorageService storageService,
            IDiskClient diskClient) {
            this.prepareStorageService = prepareStorageService;
            this.storageService = storageService;
            this.diskClient = diskClient;
        }

        /// <summary>
        /// The argument must be non-null and non-empty. The result is null when installation is
        /// skipped, when no storage is configured, or when the SD card is unmounted. The ext4 step
        /// still runs in those cases, but not when installation throws.
        /// </summary>
        public async Task<Disk> InstallDiskAsync(IEnumerable<InstallCamera> camerasSameSerial) {
            Parameter.RequiresNotNull(camerasSameSerial);
            Parameter.Requires(camerasSameSerial.Any());

            // Materialized once, so the overload's repeated All/Any/First passes and the later
            // First call read one list.
            var camerasOnSameDevice = camerasSameSerial.ToList();
            var disk = await this.InstallDiskAsync(camerasOnSameDevice);
            // Uses only the first camera's address and credentials, and nothing can cancel it.
            await this.SetAutoFormatSDCardAsync(camerasSameSerial.First(), CancellationToken.None);
            return disk;
        }

        /// <summary>
        /// Sets required file system to auto format (if supported) for the SD card
        /// </summary>
        /// <param name="installCamera">Camera to update</param>
        /// <param name="ct">For cancellation</param>
        /// <returns>A task that can be awaited</returns>
        private async Task SetAutoFormatSDCardAsync(InstallCamera installCamera, CancellationToken ct) {
            // Only VapixException is caught here. Any other failure from the disk client reaches
            // the caller after the disk was already installed.
            try {
                var device = new VapixDevice(
                    installCamera.Address,
                    installCamera.Port,
                    installCamera.Credentials);
                var disks = await this.diskClient.ListDisksAsync(device, ct);
                // The capability query and setting run only if at least one listed disk is flagged
                // as an SD card.
                if (disks.Any(disk => disk.IsSDCard)) {
                    var fileSystemCapabilities = await this.diskClient.GetCapabilitiesAsync(device, SdDisk, ct);
                    // ext4 is required only when the device reports ext4 as supported for the
                    // required-file-system setting. Otherwise the card is left as it is.
                    if (fileSystemCapabilities.Contains(d => d.FileSystem == DiskFileSystem.ext4 && d.RequiredFileSystemSupported)) {
                        await this.diskClient.SetRequiredFileSystemAsync(device, SdDisk, RequiredFileSystem.ext4, ct);
                    }
                }
            }
            catch (VapixException vapixException) {
                var message = string.Format(
                    CultureInfo.InvariantCulture,
                    "Failed to set required file system for device: {0}. Error {1}.",
                    installCamera,
                    vapixException);
                Log.Warn(message);
                // log but continue, we don't need to fail the overall install just because we could not set the required file system
            }
        }

        private async Task<Disk> InstallDiskAsync(IList<InstallCamera> camerasOnSameDevice) {
            // When every camera is flagged as installed, the result is null rather than the disk
            // in use. For example, two flagged cameras give null, while one flagged and one
            // unflagged give a disk from the next branch.
            if (camerasOnSameDevice.All(c => c.IsDiskAlreadyInstalled)) {
                Log.Info("Disk already installed for all cameras on device {0}, disk installation is skipped", camerasOnSameDevice.First());
                return null;
            }

            // With a mixed group, no install happens. The first non-null StorageToUse is returned,
            // and it can still be null, which is why the log uses ?..
            if (camerasOnSameDevice.Any(c => c.IsDiskAlreadyInstalled)) {
                var alreadyInstalled = DiskUsedByDevice(camerasOnSameDevice);
                Log.Info("Disk {0} already installed for device {1}, disk installation is skipped", alreadyInstalled?.Id, camerasOnSameDevice.First());
                return alreadyInstalled;
            }

            // From here no camera is flagged as installed, so only the first camera's settings
            // decide what is prepared.
            var device = camerasOnSameDevice.First();
            Log.Info("Installing disk on device: {0}", device);
            // The branches are checked in a set order: SD card, then working network share, then a
            // new share. The first match wins, so an SD card setting shadows any share settings.
            if (device.IsStorageToUseSDCard) {
                try {
                    return await this.PrepareSDCardAsync(device);
                }
                catch (UnmountedSDStoreException e) {
                    // An unmounted card is logged once here as a warning, because
                    // PrepareSDCardAsync throws it without logging.
                    Log.Warn(e.Message);
                    //Unmounted SD card is not an error, what we need here is actually a retry. 
                    //Simplest thing is to just return default(Disk).
                    return null;                    
                }
            }

            if (device.IsStorageToUseWorkingNetworkShare) {
                return await this.PrepareNetworkShareAsync(device);
            }
            
            // A non-null share definition means a share that the device does not use yet and that
            // must be created.
            if (device.InstallNetworkShare != null) {
                return await this.PrepareNewNetworkShareAsync(device);
            }

            Log.Info("Disk installation finished, no disk to install for device: {0}", device);
            return null;
        }

        /// <summary>
        /// The text always names an SD card, and the SD path is its only caller.
        /// </summary>
        private static string BuildErrorMessage(InstallCamera device, string message) {
            return string.Format(
                CultureInfo.InvariantCulture,
                "Failed to install SD card for device {0}. Error {1}.",
                device,
                message);
        }

        /// <summary>
        /// All three conditions must hold. It reads the camera's StorageToUse as given, not the
        /// device's state after the failed attempt.
        /// </summary>
        private static bool IsSDStorageUnmounted(InstallCamera device) {
            return device.StorageToUse.FileSystem == DiskFileSystem.none
                   && device.StorageToUse.Status == DiskConnectionStatus.unmounted
                   && device.IsStorageToUseSDCard;
        }

        /// <summary>
        /// No cleanup max age is passed for a new share. Both failure kinds are logged and rethrown
        /// with the original exception's text in the message, but not as the inner exception.
        /// </summary>
        private async Task<Disk> PrepareNewNetworkShareAsync(InstallCamera device) {
            try {
                var disk = await this.prepareStorageService.PrepareNewNetworkShareAsync(
                               device.Address,
                               device.Port,
                               device.Credentials,
                               device.InstallNetworkShare);

                Log.Info("Disk install finished for device: {0}", device);
                return disk;
            }
            catch (VapixException vapixException) {
                var message = string.Format(
                    CultureInfo.InvariantCulture,
                    "Failed to install share for device {0}). Error {1}.",
                    device,
                    vapixException);
                Log.Warn(message);
                throw new CameraInstallException(message, null);
            }
            catch (PrepareStorageException prepareStorageException) {
                var message = string.Format(
                    CultureInfo.InvariantCulture,
                    "Failed to install share for device: {0}. Error {1}.",
                    device,
                    prepareStorageException);
                Log.Warn(message);
                throw new CameraInstallException(message, null);
            }
        }

        private async Task<Disk> PrepareNetworkShareAsync(InstallCamera device) {
            try {
                // The max age is looked up for the storage's group and may be null; it is passed
                // through unchanged.
                int? maxAge = await this.storageService.GetAutomaticDiskCleanupMaxAgeAsync(
                                  device.Address,
                                  device.Port,
                                  device.Credentials,
                                  device.StorageToUse.Group);

                // Runs only after the max-age lookup succeeds, so a VapixException from the lookup
                // ends here as a CameraInstallException.
                var disk = await this.prepareStorageService.PrepareNetworkShareAsync(
                               device.Address,
                               device.Port,
                               device.Credentials,
                               device.StorageToUse,
                               maxAge);

                Log.Info("Disk installation finished for device: {0}", device);
                return disk;
            }
            catch (VapixException vapixException) {
                var message = string.Format(
                    CultureInfo.InvariantCulture,
                    "Failed to modify already installed share for device {0}. Error {1}.",
                    device,
                    vapixException);
                Log.Warn(message);
                throw new CameraInstallException(message, null);
            }
            catch (PrepareStorageException prepareStorageException) {
                var message = string.Format(
                    CultureInfo.InvariantCulture,
                    "Failed to modify already installed share for device {0}. Error {1}.",
                    device,
                    prepareStorageException);
                Log.Warn(message);
                throw new CameraInstallException(message, null);
            }
        }

        private async Task<Disk> PrepareSDCardAsync(InstallCamera device) {
            try {
                // The SD path always passes a null max age, unlike the network share path.
                int? maxAge = null;

                var disk = await this.prepareStorageService.PrepareSDCardAsync(
                               device.Address,
                               device.Port,
                               device.Credentials,
                               device.StorageToUse,
                               maxAge);
                Log.Info("Disk installation finished for device: {0}", device);
                return disk;
            }
            catch (PrepareStorageException prepareStorageException) {
                // The unmounted check comes first, so for an unmounted card the storage error's
                // own message is dropped in favor of a fixed mount message.
                if (IsSDStorageUnmounted(device)) {
                    throw new UnmountedSDStoreException(BuildErrorMessage(device, "Could not mount SD storage"));
                }
                var message = BuildErrorMessage(device, prepareStorageException.Message);
                Log.Warn(message);
                throw new CameraInstallException(message, null);
            }
            catch (VapixException vapixException) {
                // Same handling as above for device errors: an unmounted card becomes a retryable
                // null in the caller, and anything else fails the install.
                if (IsSDStorageUnmounted(device)) {
                    throw new UnmountedSDStoreException(BuildErrorMessage(device, "Could not mount SD storage"));
                }
                var message = BuildErrorMessage(device, vapixException.Message);
                Log.Warn(message);
                throw new CameraInstallException(message, null);
            }
        }

        /// <summary>
        /// Skips cameras whose StorageToUse is null and returns the first one set, or null if none
        /// is.
        /// </summary>
        private static Disk DiskUsedByDevice(IList<InstallCamera> camerasOnSameDevice) {
            var disks = camerasOnSameDevice.Select(c => c.StorageToUse);
            return disks.FirstOrDefault(d => d != null);
        }
    }
}
