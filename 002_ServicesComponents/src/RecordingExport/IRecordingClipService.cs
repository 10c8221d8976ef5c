namespace Services.Components.RecordingExport
{
    using System.Collections.Generic;
    using System.Linq;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.DependencyInjection;
    using Telvonex.Core.Logging;
    using Services.Components.Cameras;
    using Services.Components.Playback;
    using Services.Components.Playback.Scheduling;
    using Services.Components.Recordings;
    using Services.Components.RecordingExport.Private;

    /// <summary>
    ///     The members of <see cref="RecordingClipService" />.
    /// </summary>
    public interface IRecordingClipService
    {
        /// <summary>Can export.</summary>
        bool CanExport(CameraId cameraId, DateTimeInterval exportInterval);

        /// <summary>Get export clips within interval.</summary>
        IEnumerable<RecordingClip> GetExportClipsWithinInterval(CameraId cameraId, DateTimeInterval exportInterval);
    }
}
