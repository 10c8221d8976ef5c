/*
 * Declares the camera calls for disks and network shares. These cover listing configurable disks,
 * testing, connecting, modifying, binding, unbinding and listing shares, mounting, unmounting and
 * formatting disks, and reading or setting automatic cleanup for a disk group. Every call takes
 * the device address, port and credentials, so the interface holds no connection between calls.
 * Disks are addressed by a disk id string and shares by a share id string. Connect, modify and
 * bind each return a string. The read calls and the unbind and unmount calls take a cancellation
 * token. Mount, format, set cleanup, bind, connect and modify take none, so they cannot be
 * cancelled through this interface.
 */
namespace Services.Components.Storage
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Reactive.Linq;
    using System.Text;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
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
    ///     The members of <see cref="StorageService" />.
    /// </summary>
    public interface IStorageService
    {
        /// <summary>Get configurable disks.</summary>
        Task<IList<Disk>> GetConfigurableDisksAsync(string address, int port, NetworkCredential credentials, CancellationToken ct = default(CancellationToken));

        /// <summary>
        /// Takes the same NetworkShareInfo as ConnectNetworkShareAsync but returns a
        /// NetworkShareTestResult instead of an id. Its token has no default, so callers must pass
        /// one, as they must for ListNetworkSharesAsync.
        /// </summary>
        Task<NetworkShareTestResult> TestNetworkShareAsync(string address, int port, NetworkCredential credentials, NetworkShareInfo networkShare, CancellationToken cancellationToken);

        /// <summary>Mount disk.</summary>
        Task MountDiskAsync(string address, int port, NetworkCredential credentials, string diskId);

        /// <summary>Unmount disk.</summary>
        Task UnmountDiskAsync(string address, int port, NetworkCredential credentials, string diskId, CancellationToken ct = default(CancellationToken));

        /// <summary>Format disk.</summary>
        Task FormatDiskAsync(string address, int port, NetworkCredential credentials, string diskId, DiskFileSystem fileSystem);

        /// <summary>Set automatic disk cleanup.</summary>
        Task SetAutomaticDiskCleanupAsync(string address, int port, NetworkCredential credentials, string diskGroup, int? cleanupMaxAge = null);

        /// <summary>Get automatic disk cleanup max age.</summary>
        Task<int?> GetAutomaticDiskCleanupMaxAgeAsync(string address, int port, NetworkCredential credentials, string diskGroup, CancellationToken ct = default(CancellationToken));

        /// <summary>Bind network share.</summary>
        Task<string> BindNetworkShareAsync(string address, int port, NetworkCredential credentials, string shareId, bool autoMount = false);

        /// <summary>Unbind network share.</summary>
        Task UnbindNetworkShareAsync(string address, int port, NetworkCredential credentials, string shareId, CancellationToken ct = default(CancellationToken));

        /// <summary>Connect network share.</summary>
        Task<string> ConnectNetworkShareAsync(string address, int port, NetworkCredential credentials, NetworkShareInfo networkShare);

        /// <summary>Modify network share.</summary>
        Task<string> ModifyNetworkShareAsync(string address, int port, NetworkCredential credentials, string shareId, NetworkShareInfo networkShare);

        /// <summary>List network shares.</summary>
        Task<IEnumerable<NetworkShare>> ListNetworkSharesAsync(string address, int port, NetworkCredential credentials, CancellationToken ct);
    }
}
