namespace Services.Components.Time
{
    using System;
    using System.Collections.Specialized;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;
    using Telvonex.Vapix;
    using Telvonex.Vapix.DateAndTime;
    using Telvonex.Vapix.Param;
    using Telvonex.Vapix.Parameters;
    using Services.Components.Time.Private;

    /// <summary>
    ///     The members of <see cref="TimeService" />.
    /// </summary>
    public interface ITimeService
    {
        /// <summary>Set sync source to none.</summary>
        Task SetSyncSourceToNoneAsync(VapixDevice device);

        /// <summary>
        /// Leaves an already recognised time zone untouched so a reinstall does not overwrite it.
        /// </summary>
        Task InstallTimeZoneIfNotInstalledAsync(VapixDevice device);

        /// <summary>Sync time zone and dst with computer.</summary>
        Task SyncTimeZoneAndDstWithComputerAsync(VapixDevice device);

        /// <summary>Install ntp server.</summary>
        Task InstallNtpServerAsync(VapixDevice device);

        /// <summary>Set sync source to ntp.</summary>
        Task SetSyncSourceToNtpAsync(VapixDevice device);
    }
}
