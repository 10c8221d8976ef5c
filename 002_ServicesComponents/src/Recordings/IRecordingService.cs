namespace Services.Components.Recordings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Telvonex.Core;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.DependencyInjection;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Recordings;
    using Cameras;
    using CameraCapabilities;
    using Playback.Scheduling;
    using RecordConfiguration;

    /// <summary>
    ///     The members of <see cref="RecordingService" />; one instance, so that the schedules and the
    ///     export hear the searches the client starts.
    /// </summary>
    [SingleInstance]
    public interface IRecordingService
    {
        /// <summary>Occurs when search started.</summary>
        event EventHandler<SearchStartedEventArgs> SearchStarted;

        /// <summary>Search.</summary>
        void Search(DateTimeInterval searchInterval, CancellationToken ct);
    }
}
