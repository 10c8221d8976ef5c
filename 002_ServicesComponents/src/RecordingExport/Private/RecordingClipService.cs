/*
 * Keeps the per-camera schedules of the latest recording search so export can find the clips for a
 * time range. A SearchStarted event clears the cache and records the new search interval. A
 * completed status update with recordings found, for that same interval, stores the camera's
 * schedule from the aggregator. Export queries read the cache under syncRoot. A camera with no
 * stored schedule gets no clips, so CanExport is false until its search finishes.
 */
namespace Services.Components.RecordingExport.Private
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

    [SingleInstance]
    internal class RecordingClipService : IRecordingClipService
    {
        private readonly IScheduleAggregator scheduleAggregator;
        private readonly object syncRoot = new object();
        private readonly Dictionary<CameraId, ISchedule> schedules;
        /// <summary>
        /// Used to drop status updates that belong to an earlier search.
        /// </summary>
        private DateTimeInterval currentSearchInterval;

        public RecordingClipService(IRecordingService recordingService, IScheduleAggregator scheduleAggregator)
        {
            this.scheduleAggregator = scheduleAggregator;
            this.schedules = new Dictionary<CameraId, ISchedule>();

            recordingService.SearchStarted += this.SearchStarted;
            scheduleAggregator.SearchStatusUpdated += this.HandleSearchStatusUpdated;
        }

        public bool CanExport(CameraId cameraId, DateTimeInterval exportInterval)
        {
            Parameter.RequiresNotNull(exportInterval);
            return this.GetClipsWithinInterval(cameraId, exportInterval).Any();
        }

        public IEnumerable<RecordingClip> GetExportClipsWithinInterval(CameraId cameraId, DateTimeInterval exportInterval)
        {
            Parameter.RequiresNotNull(exportInterval);

            var unsplitClips = this.GetClipsWithinInterval(cameraId, exportInterval).ToList();
            // The splitter is only called with at least one clip; with none, an empty list is
            // returned.
            return unsplitClips.Any()
                ? RecordingSplitter.JoinRecordingClipsForTimeline(unsplitClips)
                : new List<RecordingClip>();
        }

        private IEnumerable<RecordingClip> GetClipsWithinInterval(CameraId cameraId, DateTimeInterval exportInterval)
        {
            lock (this.syncRoot)
            {
                if (this.schedules.TryGetValue(cameraId, out var schedule))
                {
                    return schedule.GetHighRecordingsWithinInterval(exportInterval);
                }
            }

            // A camera with no cached schedule, either not yet searched or cleared by a new
            // search, gives an empty list.
            return new List<RecordingClip>();
        }

        private void SearchStarted(object sender, SearchStartedEventArgs e)
        {
            Log.Info("Clearing export data for new recording search.");

            lock (this.syncRoot)
            {
                this.currentSearchInterval = e.SearchInterval;
                this.schedules.Clear();
            }
        }

        private void HandleSearchStatusUpdated(object sender, SearchStatusEventArgs e)
        {
            // Status updates from an earlier search carry a different interval and are skipped, so
            // they cannot fill the cache after a new search cleared it.
            if (e.SearchStatus != SearchStatus.Completed || e.SchedulerResult != SchedulerResult.RecordingsFound ||
                e.SearchInterval != this.currentSearchInterval)
            {
                return;
            }

            var schedule = this.scheduleAggregator.TryGetSchedule(e.CameraId);
            if (schedule == null)
            {
                return;
            }

            Log.Info("Storing export data after recording search for camera {0}", e.CameraId);

            lock (this.syncRoot)
            {
                // The indexer replaces any schedule already stored for the camera.
                this.schedules[e.CameraId] = schedule;
            }
        }
    }
}
