namespace Services.Components.Snapshot
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Services.Components.CameraCapabilities;
    using Services.Components.StreamProfiles;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Image;
    using System.IO;
    using System.Net;
    using Telvonex.Core.Logging;

    /// <summary>
    ///     The members of <see cref="SnapshotService" />.
    /// </summary>
    public interface ISnapshotService
    {
        /// <summary>Get snapshot.</summary>
        Task<Stream> GetSnapshotAsync(string address, int port, NetworkCredential credentials, int videoSourceIndex, bool isMultiplePortDevice, CancellationToken ct, Resolution desiredResolution = null, bool useOverview = false);
    }
}
