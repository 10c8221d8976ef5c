namespace Services.Components.Playback.Scheduling
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Services.Components.Cameras;
    using Services.Components.Recordings;

    /// <summary>
    ///     The members of <see cref="RecordingScheduler" />.
    /// </summary>
    public interface IRecordingScheduler
    {
        /// <summary>Schedule recordings.</summary>
        ScheduledRecordingClips ScheduleRecordings(CameraId cameraId, IEnumerable<Recording> recordings, DateTimeInterval searchInterval);
    }
}
