/*
 * Reads a camera's storage (SD card disks and bound network shares) and applies storage settings
 * back to it. Reading lists the disks and network shares, fetches one cleanup max age per disk,
 * and then turns each usable disk into a StorageConfiguration. Writing sends the configuration to
 * the SD card or network share preparation route, then reads the camera again so the returned
 * configuration reflects its current state. Preparation and listing errors are logged and wrapped
 * in StorageConfigurationException.
 */
namespace Services.Components.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Disks;
    using Telvonex.Vapix.Shares;

    using Services.Components.Cameras;
    using Services.Components.NetworkAttachedStorage;

    public class StorageConfigurationService : IStorageConfigurationService
    {
        /// <summary>
        /// Used for every camera query: disk listing, network share listing, cleanup max age and
        /// mounting.
        /// </summary>
        private readonly IStorageService storageService;

        /// <summary>
        /// Does the actual SD card and network share preparation on the camera.
        /// </summary>
        private readonly IPrepareStorageService prepareStorageService;

        /// <summary>
        /// Only used to decide whether a share's address is an auto-configurable NAS.
        /// </summary>
        private readonly INasService nasService;
        public StorageConfigurationService(IStorageService storageService, IPrepareStorageService prepareStorageService, INasService nasService)
        {
            this.storageService = storageService;
            this.prepareStorageService = prepareStorageService;
            this.nasService = nasService;
        }

        /// <summary>
        /// Network share and cleanup age lookups already wrap their own VapixException, so the
        /// catch here sees the ones from disk retrieval or from building. It logs them and rethrows
        /// them unchanged.
        /// </summary>
        public async Task<IList<StorageConfiguration>> RetrieveStorageConfigurationsAsync(Camera camera, CancellationToken ct)
        {
            try
            {
                var disks = await this.RetrieveDisksAsync(camera, ct);
                var networkShares = await this.RetrieveNetworkSharesAsync(camera, ct);
                var cleanUpMaxAgeList = new List<CleanUpMaxAgeDisk>();
                // Makes one sequential camera request per disk, so three disks cost three cleanup
                // age calls before anything is built.
                foreach (var disk in disks)
                {
                    var cleanUpMaxAge = await this.RetrieveAutomaticDiskCleanupMaxAgeAsync(camera, disk.Group, ct);
                    cleanUpMaxAgeList.Add(new CleanUpMaxAgeDisk(disk, cleanUpMaxAge));
                }

                return await this.BuildStorageConfigurationsAsync(disks, networkShares, cleanUpMaxAgeList, ct);
            }
            catch (VapixException e)
            {
                var format = string.Format(
                    CultureInfo.InvariantCulture, "Failed retrieve storage configurations for camera: {0}, Error={1}.", camera, e);
                Log.Warn(format);
                throw;
            }
        }
        
        /// <summary>
        /// The SD card check comes first, so a configuration flagged as both SD card and network
        /// share goes the SD card route. One flagged as neither throws InvalidOperationException.
        /// </summary>
        public async Task<StorageConfiguration> SetStorageConfigurationAsync(StorageConfiguration configuration, Camera camera)
        {
            if (configuration.IsSDCard)
            {
                return await this.SetSDCardConfigurationAsync(configuration, camera);
            }

            if (configuration.IsNetworkShare)
            {
                // An already-configured share is re-prepared in place. Otherwise a new share is
                // created from NetworkShareInfo.
                if (configuration.IsConfigured)
                {
                    return await this.SetConfiguredNasConfigurationAsync(configuration, camera);
                }

                return await this.SetNasConfigurationAsync(configuration, camera);
            }

            throw new InvalidOperationException("Unexpected storage configuration");
        }

        /// <summary>
        /// Disks that are neither SD cards nor network shares are left out, so the result can be
        /// shorter than the disk list.
        /// </summary>
        private async Task<IList<StorageConfiguration>> BuildStorageConfigurationsAsync(IEnumerable<Disk> disks, IEnumerable<NetworkShare> networkShares, IEnumerable<CleanUpMaxAgeDisk> cleanUpMaxAgeList, CancellationToken ct)
        {
            var storageConfigurations = new List<StorageConfiguration>();
            foreach (var disk in disks)
            {
                if (disk.IsSDCard)
                {
                    // The cleanup list was built from this same disk sequence in
                    // RetrieveStorageConfigurationsAsync, so First finds a matching entry.
                    var sdCardStorageConfiguration = new StorageConfiguration(disk) { CleanUpMaxAgeForDisk = cleanUpMaxAgeList.First(x => x.Disk == disk).CleanUpMaxAge };
                    storageConfigurations.Add(sdCardStorageConfiguration);
                }
                else if (disk.IsNetworkShare)
                {
                    // A network share disk is linked to its share through DiskId. A disk with no
                    // matching share, or with an unbound share, yields no configuration.
                    var networkShare = networkShares.FirstOrDefault(net => net.DiskId == disk.Id);
                    if (networkShare == null || !networkShare.IsBound)
                    {
                        continue;
                    }

                    // Each included share triggers one NAS auto-configuration check, run one after
                    // another.
                    var nasStorageConfiguration = await this.GetNasStorageConfigurationAsync(disk, networkShare, ct);
                    nasStorageConfiguration.CleanUpMaxAgeForDisk = cleanUpMaxAgeList.First(x => x.Disk == disk).CleanUpMaxAge;
                    storageConfigurations.Add(nasStorageConfiguration);
                }
            }

            return storageConfigurations;
        }

        private async Task<IList<Disk>> RetrieveDisksAsync(Camera camera, CancellationToken ct)
        {
            Log.Info("Retrieving disks for camera: {0}", camera);
            return await this.storageService.GetConfigurableDisksAsync(camera.Address, camera.Port, camera.Credentials, ct);
        }

        /// <summary>
        /// Returns a nullable age, which is stored unchanged as CleanUpMaxAgeForDisk.
        /// VapixException becomes StorageConfigurationException, so the whole retrieval fails on
        /// the first disk whose age cannot be read.
        /// </summary>
        private async Task<int?> RetrieveAutomaticDiskCleanupMaxAgeAsync(Camera camera, string diskGroup, CancellationToken ct)
        {
            try
            {
                Log.Debug("Retrieving the automatic disk cleanup max age for camera: {0}", camera);
                return await this.storageService.GetAutomaticDiskCleanupMaxAgeAsync(
                    camera.Address, camera.Port, camera.Credentials, diskGroup, ct);
            }
            catch (VapixException e)
            {
                var format = string.Format(
                    CultureInfo.InvariantCulture, "Failed to retrieve the automatic disk cleanup max age for camera: {0}, Error={1}.", camera, e);
                Log.Warn(format);
                throw new StorageConfigurationException(format, e);
            }
        }

        private async Task<StorageConfiguration> SetConfiguredNasConfigurationAsync(StorageConfiguration configuration, Camera camera)
        {
            Log.Info("Preparing the already-connected network share camera: {0}", camera);
            var disk = configuration.Disk;
            var networkShare = configuration.NetworkShare;
            try
            {
                // Preparation must finish before the shares are listed again, so the lookup sees
                // the share as the camera now reports it.
                await this.prepareStorageService.PrepareNetworkShareAsync(camera.Address, camera.Port, camera.Credentials, disk, configuration.CleanUpMaxAgeForDisk);
                var existingNetworkShare = await this.GetNetworkShareByNiceNameAsync(camera, networkShare.NiceName);
                // Status is taken from the disk passed in by the caller, not from fresh camera
                // data. A disk that was Mounted before preparation is mounted again afterwards.
                if (configuration.Disk.Status == DiskConnectionStatus.Mounted)
                {
                    await this.storageService.MountDiskAsync(camera.Address, camera.Port, camera.Credentials, configuration.Disk.Id);
                }

                // Setting paths use CancellationToken.None throughout, so once started they cannot
                // be cancelled.
                return await this.GetNasStorageConfigurationAsync(disk, existingNetworkShare, CancellationToken.None);
            }
            catch (PrepareStorageException e)
            {
                var format = string.Format(
                    CultureInfo.InvariantCulture, "Failed to configure a connected share for camera: {0}, Error={1}.", camera, e);
                Log.Warn(format);
                throw new StorageConfigurationException(format, e);
            }
            catch (VapixException e)
            {
                var format = string.Format(
                    CultureInfo.InvariantCulture, "Failed to mount share for camera: {0}, Error={1}.", camera, e);
                Log.Warn(format);
                throw new StorageConfigurationException(format, e);
            }
        }

        /// <summary>
        /// Creates the share on the camera, then finds the resulting share by the nice name that
        /// was asked for. Only PrepareStorageException is wrapped here. A
        /// StorageConfigurationException from share listing passes through as is.
        /// </summary>
        private async Task<StorageConfiguration> SetNasConfigurationAsync(StorageConfiguration configuration, Camera camera)
        {
            try
            {
                var disk = await this.prepareStorageService.PrepareNewNetworkShareAsync(camera.Address, camera.Port, camera.Credentials, configuration.NetworkShareInfo, configuration.CleanUpMaxAgeForDisk);
                var networkShare = await this.GetNetworkShareByNiceNameAsync(camera, configuration.NetworkShareInfo.NiceName);
                return await this.GetNasStorageConfigurationAsync(disk, networkShare, CancellationToken.None);
            }
            catch (PrepareStorageException e)
            {
                var format = string.Format(
                    CultureInfo.InvariantCulture, "Failed to configure a new share for camera: {0}, Error={1}.", camera, e);
                Log.Warn(format);
                throw new StorageConfigurationException(format, e);
            }
        }

        private async Task<StorageConfiguration> GetNasStorageConfigurationAsync(Disk disk, NetworkShare networkShare, CancellationToken ct)
        {
            // The auto-configurable flag depends only on the share's address, not on the disk.
            var isAutoConfigurable = await this.nasService.IsAutoConfigurableNasAsync(networkShare.Address, ct);
            return new StorageConfiguration(disk, networkShare, isAutoConfigurable);
        }

        private async Task<StorageConfiguration> SetSDCardConfigurationAsync(StorageConfiguration configuration, Camera camera)
        {
            try
            {
                var disk = await this.prepareStorageService.PrepareSDCardAsync(camera.Address, camera.Port, camera.Credentials, configuration.Disk, configuration.CleanUpMaxAgeForDisk);
                // The returned configuration is built only from the disk that preparation hands
                // back.
                return new StorageConfiguration(disk);
            }
            catch (VapixProtocolException e)
            {
                var format = string.Format(CultureInfo.InvariantCulture, "Failed to configure SD card for camera: {0}, Error={1}.", camera, e);
                Log.Warn(format);
                throw new StorageConfigurationException(format, e);
            }
            catch (PrepareStorageException e)
            {
                var format = string.Format(CultureInfo.InvariantCulture, "Failed to configure SD card for camera: {0}, Error={1}.", camera, e);
                Log.Warn(format);
                throw new StorageConfigurationException(format, e);
            }
        }
        
        /// <summary>
        /// Fetches a fresh share list on every call. The == string comparison is exact and
        /// case-sensitive, and the first match wins when names repeat. Null is returned when
        /// nothing matches.
        /// </summary>
        private async Task<NetworkShare> GetNetworkShareByNiceNameAsync(Camera camera, string niceName)
        {
            var networkShares = await this.RetrieveNetworkSharesAsync(camera, CancellationToken.None);
            return networkShares.FirstOrDefault(d => d.NiceName == niceName);
        }

        /// <summary>
        /// Shared by the read path, which passes the caller's token, and the write paths, which
        /// pass none. A VapixException is logged and rethrown as StorageConfigurationException.
        /// </summary>
        private async Task<IEnumerable<NetworkShare>> RetrieveNetworkSharesAsync(Camera camera, CancellationToken ct)
        {
            try
            {
                Log.Debug("Retrieving network shares for camera: {0}", camera);
                return await this.storageService.ListNetworkSharesAsync(camera.Address, camera.Port, camera.Credentials, ct);
            }
            catch (VapixException e)
            {
                var format = string.Format(CultureInfo.InvariantCulture, "Failed to retrieve network shares from Camera {0}, Error={1}.", camera, e);
                Log.Warn(format);
                throw new StorageConfigurationException(format, e);
            }
        }

        /// <summary>
        /// Holds each disk together with its cleanup age, so building can look the age up by disk
        /// after all the ages have been fetched.
        /// </summary>
        private class CleanUpMaxAgeDisk
        {
            public CleanUpMaxAgeDisk(Disk disk, int? cleanUpMaxAge)
            {
                this.CleanUpMaxAge = cleanUpMaxAge;
                this.Disk = disk;
            }

            public Disk Disk { get; private set; }

            public int? CleanUpMaxAge { get; private set; }
        }
    }
}
