/*
 * Carries out storage operations on a camera over HTTPS. It lists and filters disks, mounts,
 * unmounts and formats them, sets and reads the automatic cleanup settings, and manages network
 * shares. Each public method checks its arguments, builds a fresh VapixDevice from the address,
 * port and credentials, and hands the work to one of three injected clients: share, disk or
 * parameter. GetConfigurableDisksAsync chains ListDiskAsync into RetrieveValidDisksAsync, which
 * asks for the capabilities of each SD card concurrently. Cleanup values are written and read as
 * parameters keyed "Storage.<group>.<name>", built by ParameterComposer, so both sides must use
 * the same keys.
 */
using System;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Text;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Vapix;

namespace Services.Components.Storage
{
    using System.Threading.Tasks;
    using Core.Components.Settings;
    using System.Collections.Specialized;
    using System.Collections.Generic;
    using System.Threading;
    using Telvonex.Core.Threading;
    using Telvonex.Vapix.Param;
    using Telvonex.Vapix.Shares;
    using Telvonex.Vapix.Disks;
    using System.Globalization;

    /// <summary>
    /// Keeps no per-camera state: every call builds its own VapixDevice, so the service holds only
    /// the injected clients and the default cleanup setting.
    /// </summary>
    public class StorageService : IStorageService
    {
        readonly IShareClient shareClient;
        readonly IDiskClient diskClient;
        readonly IParamClient paramClient;
        /// <summary>
        /// Gives the cleanup maximum age when SetAutomaticDiskCleanupAsync is called without one;
        /// that value must also pass the 1 to 7000 range check.
        /// </summary>
        readonly ICleanupMaxAgeDefaultValueSetting cleanupMaxAgeDefaultValue;

        public StorageService(IShareClient shareClient,
            IDiskClient diskClient,
            IParamClient paramClient,
            ICleanupMaxAgeDefaultValueSetting cleanupMaxAgeDefaultValue)
        {
            // A null dependency fails here at construction rather than later at first use.
            Parameter.RequiresNotNull(shareClient, nameof(shareClient));
            Parameter.RequiresNotNull(diskClient, nameof(diskClient));
            Parameter.RequiresNotNull(paramClient, nameof(paramClient));
            Parameter.RequiresNotNull(cleanupMaxAgeDefaultValue, nameof(cleanupMaxAgeDefaultValue));

            this.shareClient = shareClient;
            this.diskClient = diskClient;
            this.paramClient = paramClient;
            this.cleanupMaxAgeDefaultValue = cleanupMaxAgeDefaultValue;
        }

        /// <summary>
        /// Returns each SD card whose capabilities include Ext4, plus each network share, in
        /// listing order; other disk kinds are left out. A failure to list disks is rethrown to the
        /// caller.
        /// </summary>
        public async Task<IList<Disk>> GetConfigurableDisksAsync(string address, int port,
            NetworkCredential credentials,
            CancellationToken ct)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address, nameof(address));
            Parameter.Requires(port > 0, "port must be greater than 0 but was {0}", port);
            Parameter.RequiresNotNull(credentials, nameof(credentials));

            var device = new VapixDevice(address, port, credentials, VapixSecurityMode.Https);
            // The listed disks feed the filtering step, and capability lookups reuse this device's
            // address, port and credentials.
            var disks = await ListDiskAsync(device, ct);
            return await RetrieveValidDisksAsync(device, disks, ct);
        }

        public Task<NetworkShareTestResult> TestNetworkShareAsync(string address, int port,
            NetworkCredential credentials,
            NetworkShareInfo networkShare,
            CancellationToken cancellationToken)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address, nameof(address));
            Parameter.RequiresNotNull(credentials, nameof(credentials));
            Parameter.RequiresNotNull(networkShare, nameof(networkShare));

            var device = new VapixDevice(address, port,
                credentials, VapixSecurityMode.Https);

            // Passes the share's fields through one by one; the result object comes straight from
            // the share client.
            return shareClient.TestNetworkStorageAsync(device, networkShare.NiceName, networkShare.Address, networkShare.ShareName,
                networkShare.UserName, networkShare.Password, cancellationToken);
        }

        public Task MountDiskAsync(string address, int port, NetworkCredential credentials,
            string diskId)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address, nameof(address));
            Parameter.Requires(port > 0, "port must be greater than 0 but was {0}", port);
            Parameter.RequiresNotNull(credentials, nameof(credentials));
            Parameter.RequiresNotNullOrWhiteSpace(diskId, nameof(diskId));

            Log.Info("Mount disk on camera: {0}", address);

            var device = new VapixDevice(address, port, credentials, VapixSecurityMode.Https);

            // The client task is returned without awaiting, so errors show only when the caller
            // awaits it. The call is made with CancellationToken.None.
            return diskClient.MountDiskAsync(device, diskId, CancellationToken.None);
        }

        public async Task UnmountDiskAsync(string address, int port, NetworkCredential credentials,
            string diskId, CancellationToken ct)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address, nameof(address));
            Parameter.Requires(port > 0, "port must be greater than 0 but was {0}", port);
            Parameter.RequiresNotNull(credentials, nameof(credentials));
            Parameter.RequiresNotNullOrWhiteSpace(diskId, nameof(diskId));

            // Unlike mount and format, this call passes the caller's token through to the disk
            // client.
            Log.Info("Unmounting disk on camera: {0}", address);

            var device = new VapixDevice(address, port, credentials, VapixSecurityMode.Https);

            await diskClient.UnmountDiskAsync(device, diskId, ct);
        }

        public Task FormatDiskAsync(string address, int port, NetworkCredential credentials,
            string diskId, DiskFileSystem fileSystem)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address, nameof(address));
            Parameter.Requires(port > 0, "port must be greater than 0 but was {0}", port);
            Parameter.RequiresNotNull(credentials, nameof(credentials));
            Parameter.RequiresNotNullOrWhiteSpace(diskId, nameof(diskId));
            
            // None is rejected because a format needs a concrete file system.
            Parameter.Requires(fileSystem != DiskFileSystem.None, "The file system format has to be defined");
            Parameter.Requires(fileSystem != DiskFileSystem.None, "The file system must not be illegal");

            Log.Info("Format disk on camera {0} to {1}", address, fileSystem);

            var device = new VapixDevice(address, port, credentials, VapixSecurityMode.Https);

            return diskClient.FormatDiskAsync(device, diskId, fileSystem, CancellationToken.None);
        }

        public Task SetAutomaticDiskCleanupAsync(string address, int port, NetworkCredential credentials, 
            string diskGroup, int? cleanupMaxAge = null)
        {
            // A null argument falls back to the configured default. For example, null with a
            // setting of 30 yields 30, while an explicit 45 stays 45.
            cleanupMaxAge = cleanupMaxAge ?? cleanupMaxAgeDefaultValue.Value;
            // Only values from 1 to 7000 inclusive pass, so 0 and 7001 both throw, whether they
            // came from the caller or from the default.
            Parameter.Requires((cleanupMaxAge > 0 && cleanupMaxAge <= 7000), 
                "cleanupMaxAge must be in interval 1 - {0} but was {1}", 7000, cleanupMaxAge);
            
            var parameters = new NameValueCollection();

            // Writing "fifo" turns the policy on; ParseCleanupMaxAgeResponse reads the same value
            // back as "on".
            parameters.Add(ParameterComposer("Storage", diskGroup, "CleanupPolicyActive"), "fifo");
            parameters.Add(ParameterComposer("Storage", diskGroup, "CleanupMaxAge"), 
                cleanupMaxAge.Value.ToString(CultureInfo.InvariantCulture));
            
            var device = new VapixDevice(address, port, credentials, VapixSecurityMode.Https);

            // Both parameters travel in one SetParametersAsync call.
            return paramClient.SetParametersAsync(device, parameters, CancellationToken.None);
        }

        public Task<int?> GetAutomaticDiskCleanupMaxAgeAsync(string address, int port, 
            NetworkCredential credentials, string diskGroup, CancellationToken ct)
        {
            // Asks for the same two keys that SetAutomaticDiskCleanupAsync writes, so the reply
            // can be checked for both policy and age.
            var parameters = new List<string>();

            parameters.Add(ParameterComposer("Storage", diskGroup, "CleanupPolicyActive"));
            parameters.Add(ParameterComposer("Storage", diskGroup, "CleanupMaxAge"));

            var device = new VapixDevice(address, port, credentials, VapixSecurityMode.Https);

            return paramClient.GetParametersAsync(device, parameters, ct)
                .Then(response => ParseCleanupMaxAgeResponse(response, diskGroup));
        }

        public Task<string> BindNetworkShareAsync(string address, int port, 
            NetworkCredential credentials,
            string shareId, bool autoMount = false)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address, nameof(address));
            Parameter.RequiresNotNull(credentials, nameof(credentials));
            Parameter.RequiresNotNullOrWhiteSpace(shareId, nameof(shareId));

            var device = new VapixDevice(address, port, credentials, VapixSecurityMode.Https);

            // The autoMount flag goes through unchanged; the returned string comes from the share
            // client.
            return shareClient.BindNetworkShareAsync(device, shareId, CancellationToken.None, autoMount);
        }

        public Task UnbindNetworkShareAsync(string address, int port,
           NetworkCredential credentials,
           string shareId, CancellationToken ct)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address, nameof(address));
            Parameter.RequiresNotNull(credentials, nameof(credentials));
            Parameter.RequiresNotNullOrWhiteSpace(shareId, nameof(shareId));

            var device = new VapixDevice(address, port, credentials, VapixSecurityMode.Https);

            // Forwards the caller's token, so the unbind can be cancelled.
            return shareClient.UnbindNetworkShareAsync(device, shareId, ct);
        }

        public Task<string> ConnectNetworkShareAsync(
            string address, int port,
            NetworkCredential credentials, 
            NetworkShareInfo networkShare)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address, nameof(address));
            Parameter.RequiresNotNull(credentials, nameof(credentials));
            Parameter.RequiresNotNull(networkShare, nameof(networkShare));

            var device = new VapixDevice(address, port,
                credentials, VapixSecurityMode.Https);

            // Creates a new share on the device from the share's fields and returns the client's
            // string result.
            return shareClient.AddNetworkShareAsync(device, networkShare.NiceName, networkShare.Address, networkShare.ShareName,
                networkShare.UserName, networkShare.Password, CancellationToken.None);
        }

        public Task<string> ModifyNetworkShareAsync(
            string address, int port,
            NetworkCredential credentials, string shareId, NetworkShareInfo networkShare)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address, nameof(address));
            Parameter.RequiresNotNull(credentials, nameof(credentials));
            Parameter.RequiresNotNullOrWhiteSpace(shareId, nameof(shareId));
            Parameter.RequiresNotNull(networkShare, nameof(networkShare));

            var device = new VapixDevice(address, port, credentials, VapixSecurityMode.Https);

            // The target share is picked by shareId, and its stored fields are replaced with those
            // in networkShare.
            return shareClient.ModifyNetworkShareAsync(device, shareId, networkShare.NiceName, networkShare.Address, 
                networkShare.ShareName, networkShare.UserName, networkShare.Password, CancellationToken.None);
        }

        public Task<IEnumerable<NetworkShare>> ListNetworkSharesAsync(
            string address, int port, 
            NetworkCredential credentials, 
            CancellationToken ct)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address, nameof(address));
            Parameter.RequiresNotNull(credentials, nameof(credentials));

            var device = new VapixDevice(address, port, credentials, VapixSecurityMode.Https);

            // The enumerable comes from the share client as is, with no filtering.
            return shareClient.ListNetworkSharesAsync(device, ct);
        }

        private static IList<Disk> ParseSuccessfulResponse(IEnumerable<Disk> result)
        {
            // A null response stays null; anything else is turned into a list so it is enumerated
            // only once.
            return result?.ToList();
        }


        private static Disk HandleFilterDisksWithoutExt4Support(IEnumerable<FileSystemCapabilities> fileSystems, Disk disk)
        {
            // Returning null marks the disk as unusable, and RetrieveValidDisksAsync drops nulls
            // later. An empty capability list also gives null.
            return fileSystems.Any(s => s.FileSystem == DiskFileSystem.Ext4)
                ? disk
                : null;
        }

        private Task<IList<FileSystemCapabilities>> GetDiskCapabilitiesAsync(string address, int port, 
            NetworkCredential credentials, 
            string diskId, 
            CancellationToken ct)
        {
            Parameter.RequiresNotNullOrWhiteSpace(address, nameof(address));
            Parameter.Requires(port > 0, "port must be greater than 0 but was {0}", port);
            Parameter.RequiresNotNull(credentials, nameof(credentials));
            Parameter.RequiresNotNullOrWhiteSpace(diskId, nameof(diskId));

            Log.Info("Get capabilities for disk {0} on camera: {1}", diskId, address);

            var device = new VapixDevice(address, port, credentials, VapixSecurityMode.Https);

            // Returns the capabilities for a single disk; it is called once per SD card during
            // filtering.
            return diskClient.GetCapabilitiesAsync(device, diskId, ct);
        }

        private async Task<IList<Disk>> ListDiskAsync(VapixDevice device, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));

            try
            {
                // The list from the client is materialized by ParseSuccessfulResponse before it is
                // returned.
                var response = await diskClient.ListDisksAsync(device, ct);
                return ParseSuccessfulResponse(response);
            }
            catch (VapixException ex)
            {
                // The warning records which device failed, and the bare throw rethrows with the
                // original stack. Exceptions of other types are not caught here.
                Log.Warn("Could not list disks {0}:{1}. Error {2}", device.Address, device.Port, ex);
                throw;
            }
        }

        /// <summary>
        /// Builds one task per kept disk, awaits them all together, and drops the null entries.
        /// Task.WhenAll keeps input order, so the result follows the listing order.
        /// </summary>
        private async Task<IList<Disk>> RetrieveValidDisksAsync(VapixDevice device, IEnumerable<Disk> disks, CancellationToken ct)
        {
            var mapped = new List<Task<Disk>>();
            foreach (var disk in disks)
            {
                if (disk.IsSDCard)
                {
                    // Gives the lambda below its own copy, so it is bound to this disk.
                    var diskLocal = disk; // to avoid referencing loop var
                    var getDisksTask = GetDiskCapabilitiesAsync(device.Address, device.Port, 
                        device.Credentials, diskLocal.Id, ct);
                    // Each SD card's capability lookup runs concurrently. A VapixException from it
                    // is turned into a null result, so one bad card only drops itself instead of
                    // failing the whole list.
                    mapped.Add(getDisksTask
                        .Then(result => HandleFilterDisksWithoutExt4Support(result, diskLocal))
                        .Catch()
                        .Exception<VapixException>(e => TaskBuilder.FromResult<Disk>(null)));
                }
                else if (disk.IsNetworkShare)
                {
                    // Network shares are kept without a capability check, wrapped as finished
                    // tasks so they fit the same WhenAll.
                    mapped.Add(TaskBuilder.FromResult(disk));
                }
                else
                {
                    // Any other disk type is logged and left out of the result.
                    Log.Warn("The disk with disk-id {0} is neither a SD card nor a network share. Device {1}:{2}", 
                        disk.Id, 
                        device.Address, 
                        device.Port);
                }
            }
            // With nothing to wait for, an empty list is returned directly instead of calling
            // WhenAll.
            if (!mapped.Any())
            {
                return new List<Disk>();
            }
            // For example, an SD card with Ext4, an SD card without it, and a share give two tasks
            // with a disk and one with null, so the result is the first card and the share.
            return (await Task.WhenAll(mapped)).Where(d => d != null).ToList();
        }

        /// <summary>
        /// Returns the age only when both values are present, the age parses as an int, and the
        /// policy equals "fifo" ignoring case. For example, "FIFO" with "30" gives 30, "none" with
        /// "30" gives null, and "fifo" with "abc" gives null.
        /// </summary>
        private static int? ParseCleanupMaxAgeResponse(NameValueCollection parameters, string diskGroup)
        {
            var policyKey = ParameterComposer("Storage", diskGroup, "CleanupPolicyActive");
            var maxAgeKey = ParameterComposer("Storage", diskGroup, "CleanupMaxAge");
            // A missing key reads as null from NameValueCollection, and that fails the whitespace
            // check below.
            var policyValue = parameters[policyKey];
            var maxAgeValue = parameters[maxAgeKey];
            var hasPolicyAndMaxAge = !string.IsNullOrWhiteSpace(policyValue)
                && !string.IsNullOrWhiteSpace(maxAgeValue);
            if (hasPolicyAndMaxAge)
            {
                var isValid = int.TryParse(maxAgeValue, out var maxAge);
                var isOnState = policyValue.Equals("fifo", StringComparison.OrdinalIgnoreCase);
                if (isValid)
                {
                    if (isOnState)
                    {
                        return maxAge;
                    }
                }
            }
            // Every path that does not return an age ends here, so each miss is logged once.
            Log.Info("Could not get the clean up maximum age");
            
            return null;
        }

        /// <summary>
        /// Joins the three parts with dots, so ("Storage", "G", "CleanupMaxAge") gives
        /// "Storage.G.CleanupMaxAge". Nothing is escaped, and a null group appends nothing, giving
        /// "Storage..CleanupMaxAge".
        /// </summary>
        private static string ParameterComposer(string parentGroup, string group, string parameter)
        {
            var sb = new StringBuilder();

            sb.Append(parentGroup);
            sb.Append(".");
            sb.Append(group);
            sb.Append(".");
            sb.Append(parameter);

            return sb.ToString();
        }
    }

}
