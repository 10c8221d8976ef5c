namespace Services.Components.Playback.Scheduling
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Telvonex.Core.DependencyInjection;
    using Telvonex.Core.Logging;
    using Services.Components.Cameras;
    using Services.Components.Recordings;

    /// <summary>
    ///     The members of <see cref="ScheduleAggregator" />.
    /// </summary>
    public interface IScheduleAggregator
    {
        /// <summary>Occurs when search status updated.</summary>
        event EventHandler<SearchStatusEventArgs> SearchStatusUpdated;

        /// <summary>Gets the all camera ids.</summary>
        IList<CameraId> AllCameraIds { get; }

        /// <summary>Gets the available schedules.</summary>
        IList<ISchedule> AvailableSchedules { get; }

        /// <summary>
        /// Drops earlier schedules but keeps adding camera ids, so AllCameraIds keeps every camera
        /// ever searched, duplicates included.
        /// </summary>
        void AddSearchTasks(IDictionary<CameraId, Task<RecordingSearchResult>> searchTasks, DateTimeInterval searchInterval);

        /// <summary>Try get schedule.</summary>
        ISchedule TryGetSchedule(CameraId cameraId);
    }
}
