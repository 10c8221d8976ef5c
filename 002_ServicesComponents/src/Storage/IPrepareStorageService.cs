/*
 * Declares the async steps that make a camera storage ready for recording. Each step returns the
 * resulting Disk and covers one case: an SD card disk, an existing network share disk, or a new
 * share for which only connection details exist.
 */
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
    ///     The members of <see cref="PrepareStorageService" />.
    /// </summary>
    public interface IPrepareStorageService
    {
        /// <summary>Prepare SD card.</summary>
        Task<Disk> PrepareSDCardAsync(string address, int port, NetworkCredential credentials, Disk disk, int? maxCleanUpAge = null);

        /// <summary>
        /// The cleanup age in days is optional, as in the SD card step.
        /// </summary>
        Task<Disk> PrepareNetworkShareAsync(string address, int port, NetworkCredential credentials, Disk disk, int? maxCleanUpAge = null);

        /// <summary>
        /// Takes NetworkShareInfo instead of a Disk, because a share that is not yet added has no
        /// disk.
        /// </summary>
        Task<Disk> PrepareNewNetworkShareAsync(string address, int port, NetworkCredential credentials, NetworkShareInfo networkShareInfo, int? maxCleanUpAge = null);
    }
}
