/*
 * Gets a camera's storage ready for recording by working through the injected storage service. For
 * an SD card, it first checks that the card still appears on the device with the same id and file
 * system. An ext4 card that is already mounted only gets its cleanup policy set; an unmounted ext4
 * card is mounted first. A vfat card is unmounted if needed, formatted to ext4 and then mounted. A
 * new network share is prepared as a fixed sequence: unmount and unbind the current shares, add or
 * update the share, bind it, mount it, read it back, then set cleanup. The private helpers log
 * each device failure as a warning and mostly rethrow it, so callers see the original exception,
 * apart from the cases that are wrapped in PrepareStorageException.
 */
#pragma warning disable 1591

namespace Services.Components.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Telvonex.Core.Components.Settings;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Disks;
    using Telvonex.Vapix.Shares;

    /// <summary>
    /// Holds no state between calls other than the two injected dependencies, so each public method
    /// can run on its own for any camera address and port.
    /// </summary>
    public class PrepareStorageService : IPrepareStorageService
    {
        /// <summary>
        /// Every request to the device goes through this service: listing disks and shares,
        /// mounting, formatting, binding and setting cleanup.
        /// </summary>
        private readonly IStorageService storageService;

        /// <summary>
        /// Supplies the cleanup age used by PrepareNewNetworkShareAsync when the caller passes no
        /// maxCleanUpAge; the other public methods never read it.
        /// </summary>
        private readonly ICleanupAgeNetworkShareDefaultSetting cleanupAgeNetworkShareDefaultSetting;

        public PrepareStorageService(IStorageService storageService, ICleanupAgeNetworkShareDefaultSetting cleanupAgeNetworkShareDefaultSetting)
        {
            this.storageService = storageService;
            this.cleanupAgeNetworkShareDefaultSetting = cleanupAgeNetworkShareDefaultSetting;
        }

        /// <summary>
        /// Returns the disk as it should be used afterwards: the passed instance when an ext4 card
        /// was already mounted, otherwise a copy read back from the camera after mounting. A null
        /// maxCleanUpAge is passed to the cleanup call unchanged; no default is filled in here.
        /// </summary>
        public async Task<Disk> PrepareSDCardAsync(string address, int port, NetworkCredential credentials, Disk disk, int? maxCleanUpAge = null)
        {
            Log.Info("Preparing SD card with file system {0}, status: {1} for camera: {2}:{3}", disk.FileSystem, disk.Status, address, port);

            // check the active disk
            var configurableDisks = await this.storageService.GetConfigurableDisksAsync(address, port, credentials);
            // Both the id and the file system must match. For example, a card the caller saw as
            // vfat that now reports ext4 fails here, even though its id is the same.
            if (!configurableDisks.Any(d => d.FileSystem == disk.FileSystem && d.Id == disk.Id))
            {
                throw new PrepareStorageException("The SD card in the device does not match the expected SD card.");
            }

            switch (disk.FileSystem)
            {
                case DiskFileSystem.Ext4:
                    {
                        // A mounted ext4 card is already usable, so only the cleanup policy is
                        // applied and the caller's disk object is returned without being read
                        // again.
                        if (disk.Status == DiskConnectionStatus.Mounted)
                        {
                            await this.EnableAutomaticDiskCleanupAsync(address, port, credentials, disk, maxCleanUpAge);
                            return disk;
                        }

                        if (disk.Status == DiskConnectionStatus.Unmounted)
                        {
                            return await this.InstallDiskAsync(address, port, credentials, disk, maxCleanUpAge);
                        }

                        // An ext4 disk whose status is neither Mounted nor Unmounted leaves the
                        // switch here and reaches the throw after it.
                        break;
                    }

                // A vfat card is always reformatted, and any data on it is lost. If it is mounted,
                // it is unmounted first so that the format runs on an unmounted disk.
                case DiskFileSystem.Vfat:
                    {
                        if (disk.Status == DiskConnectionStatus.Mounted)
                        {
                            await this.UnmountDiskAsync(address, port, credentials, disk);
                        }

                        await this.FormatDiskExt4Async(address, port, credentials, disk);
                        return await this.InstallDiskAsync(address, port, credentials, disk, maxCleanUpAge);
                    }

                default:
                    {
                        throw new PrepareStorageException("Unexpected disk file system.");
                    }
            }

            // Only reached through the ext4 break above, so an ext4 card in any other state is
            // reported with the same message as an unknown file system.
            throw new PrepareStorageException("Unexpected disk file system.");
        }

        /// <summary>
        /// Works on a share that is already set up, so nothing is mounted or bound; only the
        /// cleanup policy is applied to the disk's group.
        /// </summary>
        public async Task<Disk> PrepareNetworkShareAsync(string address, int port, NetworkCredential credentials, Disk disk, int? maxCleanUpAge = null)
        {
            Log.Info("Preparing working network share with status: {0}, camera: {1}:{2}.", disk.Status, address, port);
            await this.EnableAutomaticDiskCleanupAsync(address, port, credentials, disk, maxCleanUpAge);

            return disk;
        }

        /// <summary>
        /// Changes camera-wide state. Every mounted share disk is unmounted and every bound share
        /// is unbound before the requested share is added or updated, bound and mounted.
        /// </summary>
        public async Task<Disk> PrepareNewNetworkShareAsync(string address, int port, NetworkCredential credentials, NetworkShareInfo networkShareInfo, int? maxCleanUpAge = null)
        {
            Log.Info("Add and prepare a new network share with path: {0} for the camera: {1}:{2}.", networkShareInfo.Path, address, port);

            // Null falls back to the configured default, so null becomes that setting's Value,
            // while an explicit 30 stays 30.
            var maxAgeSetting = maxCleanUpAge ?? this.cleanupAgeNetworkShareDefaultSetting.Value;

            // Unmounting runs before unbinding. By the time the new share is bound, no earlier
            // share is still bound or mounted.
            await this.UnmountNetworkSharesAsync(address, port, credentials);
            await this.UnbindNetworkSharesAsync(address, port, credentials);

            // Add network share
            var networkShare = await this.GetNetworkShareByNiceNameAsync(address, port, credentials, networkShareInfo.NiceName);
            string shareId;
            if (networkShare == null)
            {
                shareId = await this.AddNetworkShareAsync(networkShareInfo, address, port, credentials);
            }
            else
            {
                shareId = await this.ModifyNetworkShareAsync(networkShare.ShareId, networkShareInfo, address, port, credentials);
            }

            // Binding gives back the id of the disk that now stands for the share; the mount and
            // the read-back below both use that id.
            var diskId = await this.BindNetworkShareAsync(shareId, address, port, credentials);
            // If mounting fails, the share just bound is unbound again, so a failed attempt does
            // not leave a bound but unmounted share.
            await this.MountDiskAndUnbindIfFailsAsync(address, port, credentials, diskId, shareId);

            // prepare disk clean up settings
            var disk = await this.GetDiskFromCameraAsync(address, port, credentials, diskId);

            await this.EnableAutomaticDiskCleanupAsync(address, port, credentials, disk, maxAgeSetting);

            return disk;
        }

        /// <summary>
        /// Mounts by id, then reads the disk back from the camera so that cleanup targets the group
        /// reported after mounting. The re-read copy, not the input, is returned.
        /// </summary>
        private async Task<Disk> InstallDiskAsync(string address, int port, NetworkCredential credentials, Disk disk, int? maxCleanUpAge)
        {
            await this.MountDiskAsync(address, port, credentials, disk.Id);
            var mountedDisk = await this.GetDiskFromCameraAsync(address, port, credentials, disk.Id);
            // Get back updated mount settings
            
            await this.EnableAutomaticDiskCleanupAsync(address, port, credentials, mountedDisk, maxCleanUpAge);
            return mountedDisk;
        }

        /// <summary>
        /// Any VapixException is logged and rethrown unchanged. Other exception types pass through
        /// without a warning.
        /// </summary>
        private async Task UnmountDiskAsync(string address, int port, NetworkCredential credentials, Disk disk)
        {
            Log.Info("Preparing to unmount disk: {0} camera: {1}:{2}.", disk.Id, address, port);

            try
            {
                await this.storageService.UnmountDiskAsync(address, port, credentials, disk.Id);
            }
            catch (VapixException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to unmount the disk on the camera {0}:{1} Error {2}.", address, port, e);
                Log.Warn(message);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Always formats to ext4. Failures are logged and rethrown unchanged, so a card left
        /// half-formatted surfaces as the device's own exception.
        /// </summary>
        private async Task FormatDiskExt4Async(string address, int port, NetworkCredential credentials, Disk disk)
        {
            Log.Info("Preparing to format disk: {0} to ext4 on camera {1}:{2}.", disk.Id, address, port);

            try
            {
                await this.storageService.FormatDiskAsync(address, port, credentials, disk.Id, DiskFileSystem.Ext4);

                Log.Info("Disk formatting finished on camera {0}:{1}.", address, port);
            }
            catch (VapixException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to format the disk on the camera {0}:{1} Error {2}.", address, port, e);
                Log.Warn(message);
                throw;
            }
        }

        /// <summary>
        /// Rejects a null, empty or whitespace disk id before any request is sent.
        /// </summary>
        private async Task MountDiskAsync(string address, int port, NetworkCredential credentials, string diskId)
        {
            Parameter.RequiresNotNullOrWhiteSpace(diskId);
            Log.Info("Preparing to mount disk: {0} on camera: {1}:{2}.", diskId, address, port);

            try
            {
                await this.storageService.MountDiskAsync(address, port, credentials, diskId);
            }
            catch (InvalidCredentialsException e)
            {
                // Credential and contact failures reach the caller unchanged, so they can be told
                // apart from other mount errors.
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to mount the disk on the camera {0}:{1} Error {2}.", address, port, e);
                Log.Warn(message);
                throw;
            }
            catch (NoContactException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to mount the disk on the camera {0}:{1} Error {2}.", address, port, e);
                Log.Warn(message);
                throw;
            }
            catch (VapixException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to mount the disk on the camera {0}:{1} Error {2}.", address, port, e);
                Log.Warn(message);
                // Any other VapixException from mounting becomes a PrepareStorageException, with
                // the original kept as its inner exception.
                throw new PrepareStorageException(message, e);
            }
        }

        /// <summary>
        /// Unlike MountDiskAsync, every VapixException triggers the unbind of unbindId. The caller
        /// then gets a PrepareStorageException carrying only "Aborting" and no inner exception. If
        /// the unbind itself fails, that VapixException propagates instead.
        /// </summary>
        private async Task MountDiskAndUnbindIfFailsAsync(string address, int port, NetworkCredential credentials, string diskId, string unbindId)
        {
            Parameter.RequiresNotNullOrWhiteSpace(diskId);
            Log.Info("Preparing to mount disk: {0} on camera: {1}:{2}. If it fails unbind will be attempted.", diskId, address, port);

            try
            {
                await this.storageService.MountDiskAsync(address, port, credentials, diskId);
            }
            catch (VapixException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to mount network share on the camera {0}:{1} Error {2}.", address, port, e);
                Log.Warn(message);

                // Failed mount then unbind
                await this.UnbindNetworkShareAsync(unbindId, address, port, credentials);
                throw new PrepareStorageException("Aborting");
            }
        }

        /// <summary>
        /// Returns the share id reported by the device after the update; the caller binds with that
        /// id, not with the one it passed in.
        /// </summary>
        private async Task<string> ModifyNetworkShareAsync(string shareId, NetworkShareInfo networkShareInfo, string address, int port, NetworkCredential credentials)
        {
            Log.Info("Preparing to modify the network share with shareid: {0} on camera {1}:{2}", shareId, address, port);

            try
            {
                return await this.storageService.ModifyNetworkShareAsync(address, port, credentials, shareId, networkShareInfo);
            }
            catch (VapixException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to modify network share id:{0} on the camera {1}:{2} Error {3}.", shareId, address, port, e);
                Log.Warn(message);
                throw;
            }
        }

        /// <summary>
        /// Returns the disk id for the bound share, which is then used for mounting and for the
        /// read-back.
        /// </summary>
        private async Task<string> BindNetworkShareAsync(string shareId, string address, int port, NetworkCredential credentials)
        {
            Log.Info("Preparing to bind the network share with shareid: {0} on camera: {1}:{2}.", shareId, address, port);

            try
            {
                return await this.storageService.BindNetworkShareAsync(address, port, credentials, shareId, false);
            }
            catch (VapixException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to bind network share id: {0} on the camera {1}:{2} Error {3}.", shareId, address, port, e);
                Log.Warn(message);
                throw;
            }
        }

        /// <summary>
        /// Unbinds each share the camera reports as bound, one after another. The first failure
        /// stops the loop and propagates, so any later shares stay bound.
        /// </summary>
        private async Task UnbindNetworkSharesAsync(string address, int port, NetworkCredential credentials)
        {
            Log.Info("Preparing to unbind the bounded network share on camera: {0}:{1}.", address, port);

            IEnumerable<NetworkShare> shares;
            try
            {
                shares = await this.GetBoundNetworkSharesAsync(address, port, credentials);
            }
            catch (VapixException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to get bound network share(s) from camera {0}:{1} Error {2}.", address, port, e);
                Log.Warn(message);
                throw;
            }

            // When no share is bound, nothing is unbound and no success line is logged.
            if (shares.Any())
            {
                foreach (var share in shares)
                {
                    await this.UnbindNetworkShareAsync(share.ShareId, address, port, credentials);
                }

                Log.Info("Bound network share from camera {0}:{1} found and unbounded", address, port);
            }
        }

        /// <summary>
        /// A VapixException from an unmount inside the loop is logged by UnmountDiskAsync and then
        /// logged again here before it propagates. The success line is written even when no share
        /// disk was mounted.
        /// </summary>
        private async Task UnmountNetworkSharesAsync(string address, int port, NetworkCredential credentials)
        {
            Log.Info("Preparing to unmount network share on camera: {0}:{1}.", address, port);

            try
            {
                var disks = await this.GetMountedNetworkSharesAsync(address, port, credentials);

                foreach (var disk in disks)
                {
                    await this.UnmountDiskAsync(address, port, credentials, disk);
                }

                Log.Info("Mounted network share(s) from camera {0}:{1} found and unmounted", address, port);
            }
            catch (VapixException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to get bound network share(s) from camera {0}:{1} Error {2}.", address, port, e);
                Log.Warn(message);
                throw;
            }
        }

        private async Task UnbindNetworkShareAsync(string shareId, string address, int port, NetworkCredential credentials)
        {
            Log.Info("Preparing to unbind network share: {0} on the camera {1}:{2}.", shareId, address, port);

            try
            {
                await this.storageService.UnbindNetworkShareAsync(address, port, credentials, shareId);
            }
            catch (VapixException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to unbind network share from camera {0}:{1} Error {2}.", address, port, e);
                Log.Warn(message);
                throw;
            }
        }

        /// <summary>
        /// Lists the configurable disks and returns the first one whose id matches. If none
        /// matches, a PrepareStorageException with the id and camera is thrown instead of returning
        /// null.
        /// </summary>
        private async Task<Disk> GetDiskFromCameraAsync(string address, int port, NetworkCredential credentials, string diskId)
        {
            Log.Info("Retrieves the disk with diskid: {0} from camera {1}:{2}.", diskId, address, port);

            try
            {
                var disks = await this.storageService.GetConfigurableDisksAsync(address, port, credentials, default(System.Threading.CancellationToken));
                var disk = disks.FirstOrDefault(d => d.Id == diskId);
                if (disk != null)
                {
                    return disk;
                }

                var message = string.Format(CultureInfo.InvariantCulture, "The disk id {0} was not found for camera {1}:{2}.", diskId, address, port);
                Log.Warn(message);
                throw new PrepareStorageException(message);
            }
            catch (VapixException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to retrieve disks from camera {0}:{1} Error {2}.", address, port, e);
                Log.Warn(message);
                throw;
            }
        }

        /// <summary>
        /// Returns the id the device assigns to the newly added share, which is then passed to
        /// binding.
        /// </summary>
        private async Task<string> AddNetworkShareAsync(NetworkShareInfo networkShareInfo, string address, int port, NetworkCredential credentials)
        {
            Log.Info("Preparing to connect the network share with path: {0} on camera {1}:{2}.", networkShareInfo.Path, address, port);

            try
            {
                return await this.storageService.ConnectNetworkShareAsync(address, port, credentials, networkShareInfo);
            }
            catch (VapixException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to connect network share {0} for camera {1}:{2} Error {3}.", networkShareInfo, address, port, e);
                Log.Warn(message);
                throw;
            }
        }

        /// <summary>
        /// Narrows the full share list to the entries whose IsBound flag is set; listing failures
        /// are logged inside RetrieveNetworkSharesAsync.
        /// </summary>
        private async Task<IEnumerable<NetworkShare>> GetBoundNetworkSharesAsync(string address, int port, NetworkCredential credentials)
        {
            var shares = await this.RetrieveNetworkSharesAsync(address, port, credentials);
            return shares.Where(share => share.IsBound);
        }

        /// <summary>
        /// Keeps only disks that are network shares and are currently mounted, so SD cards and
        /// unmounted shares are left alone.
        /// </summary>
        private async Task<IEnumerable<Disk>> GetMountedNetworkSharesAsync(string address, int port, NetworkCredential credentials)
        {
            var disks = await this.storageService.GetConfigurableDisksAsync(address, port, credentials, default(System.Threading.CancellationToken));
            return disks.Where(disk => disk.IsNetworkShare && disk.Status == DiskConnectionStatus.Mounted);
        }

        /// <summary>
        /// Fetches every share configured on the camera; a VapixException is logged and rethrown.
        /// </summary>
        private async Task<IEnumerable<NetworkShare>> RetrieveNetworkSharesAsync(string address, int port, NetworkCredential credentials)
        {
            Log.Info("Retrieving network shares for camera {0}:{1}", address, port);

            try
            {
                return await this.storageService.ListNetworkSharesAsync(address, port, credentials, default(System.Threading.CancellationToken));
            }
            catch (VapixException e)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Failed to retrieve network shares from camera {0}:{1} Error {2}.", address, port, e);
                Log.Warn(message);
                throw;
            }
        }

        /// <summary>
        /// Cleanup is set on the disk's Group rather than its id, and cleanupMaxAge is passed as
        /// given, including null. There is no catch here, so failures reach the caller without a
        /// warning.
        /// </summary>
        private async Task EnableAutomaticDiskCleanupAsync(string address, int port, NetworkCredential credentials, Disk disk, int? cleanupMaxAge = null)
        {
            Log.Info("Preparing to enable automatic disk cleanup for disk: {0} on camera {1}:{2}", disk.Id, address, port);
            await this.storageService.SetAutomaticDiskCleanupAsync(address, port, credentials, disk.Group, cleanupMaxAge);
        }

        /// <summary>
        /// Returns the first share whose NiceName equals the given name using case-sensitive string
        /// equality, or null when none matches. If several shares share a name, only the first
        /// listed is used.
        /// </summary>
        private async Task<NetworkShare> GetNetworkShareByNiceNameAsync(
            string address,
            int port,
            NetworkCredential credentials,
            string niceName)
        {
            var shares = await this.RetrieveNetworkSharesAsync(address, port, credentials);
            return shares.FirstOrDefault(d => d.NiceName == niceName);
        }
    }
}
