namespace Services.Components.Time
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
    using Services.Components.Time.Private;

    /// <summary>
    ///     The members of <see cref="TimeSyncService" />.
    /// </summary>
    public interface ITimeSyncService
    {
        /// <summary>
        /// Synchronizes all devices with local time of the computer.
        /// </summary>
        Task<TimeSyncResult> SyncAllDevicesAsync(CancellationToken ct);
    }
}
