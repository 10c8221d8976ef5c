/*
 * Builds per-camera schedules from asynchronous recording searches. AddSearchTasks replaces the
 * camera list and the current set of searches under a lock, raises Searching for each camera, and
 * starts one handler per task. Each handler awaits its search, schedules and trims the found
 * clips, and turns them into an ISchedule through the injected factory. It stores that schedule
 * only if its task still belongs to the current search set. Status events follow each camera
 * through Searching, Scheduling and Completed. They are raised outside the lock, on whichever
 * thread resumes the awaited search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;

using Services.Components.Cameras;
using Services.Components.Recordings;

namespace Services.Components.Playback.Scheduling
{
    [SingleInstance]
    public class ScheduleAggregator : IScheduleAggregator
    {
        /// <summary>
        /// Guards cameraIds, cameraSchedules and currentSearches, which the handlers and callers
        /// may reach from different threads.
        /// </summary>
        private readonly object syncRoot = new object();

        private readonly IRecordingScheduler recordingScheduler;
        private readonly List<CameraId> cameraIds;
        private readonly Dictionary<CameraId, ISchedule> cameraSchedules;
        private readonly Func<ScheduledRecordingClips, ISchedule> scheduledRecordingsProvider;
        /// <summary>
        /// This is null until the first AddSearchTasks, and each call replaces it. UpdateSchedule
        /// checks task identity against it to drop results from replaced searches.
        /// </summary>
        private ICollection<Task<RecordingSearchResult>> currentSearches;

        public event EventHandler<SearchStatusEventArgs> SearchStatusUpdated;

        public ScheduleAggregator(IRecordingScheduler recordingScheduler,
                                  Func<ScheduledRecordingClips, ISchedule> scheduledRecordingsProvider)
        {
            this.recordingScheduler = recordingScheduler;
            this.scheduledRecordingsProvider = scheduledRecordingsProvider;
            cameraIds = new List<CameraId>();
            cameraSchedules = new Dictionary<CameraId, ISchedule>();
        }

        public IList<CameraId> AllCameraIds
        {
            get
            {
                // Returns a copy made under the lock, so callers can enumerate it without holding
                // the lock.
                lock (syncRoot)
                    return cameraIds.ToList();
            }
        }

        public IList<ISchedule> AvailableSchedules
        {
            get
            {
                lock (syncRoot)
                    return cameraSchedules.Values.Where(schedule => schedule != null).ToList();
            }
        }

        /// <summary>
        /// Drops earlier schedules and camera ids, so AllCameraIds holds only the cameras of the
        /// current search.
        /// </summary>
        public void AddSearchTasks(IDictionary<CameraId, Task<RecordingSearchResult>> searchTasks, DateTimeInterval searchInterval)
        {
            lock (syncRoot)
            {
                Log.Debug("Clear schedules");
                cameraSchedules.Clear();

                Log.Debug("Add search tasks to schedule");
                cameraIds.Clear();
                cameraIds.AddRange(searchTasks.Keys);
                // These are the task objects UpdateSchedule later looks for by identity.
                currentSearches = searchTasks.Values;
            }
            Log.Info("Recording search tasks added for scheduling.");

            // For each camera, Searching is raised before its handler starts. If a task has
            // already finished, its handler can run through to Completed before this loop moves
            // on.
            foreach (var task in searchTasks)
            {
                OnSearchStatusUpdated(new SearchStatusEventArgs(task.Key, SearchStatus.Searching, searchInterval));
                HandleSearchResultAsync(task.Value).FailOnFaulted();
            }
        }

        public ISchedule TryGetSchedule(CameraId cameraId)
        {
            ISchedule schedule;
            lock (syncRoot)
                return cameraSchedules.TryGetValue(cameraId, out schedule) && schedule != null ? schedule : null;
        }

        protected virtual void OnSearchStatusUpdated(SearchStatusEventArgs e)
        {
            Log.Info("Search status updated - SearchStatus: {0}, SearchResultType: {1}", e.SearchStatus, e.SchedulerResult);

            RaiseEvent(SearchStatusUpdated, e);
        }

        private async Task HandleSearchResultAsync(Task<RecordingSearchResult> searchResult)
        {
            // If the search failed or was cancelled, awaiting it rethrows, and no Completed event
            // is raised for that camera here.
            var result = await searchResult;

            // The second argument tells whether the search returned any recordings at all.
            var schedulerResult = SchedulerResultConverter.ToSchedulerResult(result.ResultType, result.FoundRecordings.Any());
            if (schedulerResult == SchedulerResult.RecordingsFound)
            {
                var scheduledClips = ScheduleRecordings(result);
                if (scheduledClips.RecordingClips.Any())
                {
                    var trimmedClips = RecordingSplitter.TrimRecordingClips(scheduledClips);

                    ISchedule schedule = scheduledRecordingsProvider(trimmedClips);
                    UpdateSchedule(schedule, schedulerResult, searchResult);
                    return;
                }

                // If scheduling produced no clips, the result becomes NoRecordingsFound and goes
                // on to the shared Completed path below.
                schedulerResult = SchedulerResult.NoRecordingsFound;
            }

            Log.Debug("No recordings scheduled for camera: {0}", result.CameraId);
            OnSearchStatusUpdated(new SearchStatusEventArgs(result.CameraId, SearchStatus.Completed, result.SearchInterval, schedulerResult));
        }

        private ScheduledRecordingClips ScheduleRecordings(RecordingSearchResult result)
        {
            Log.Debug("Start scheduling for camera: {0}", result.CameraId);

            // Scheduling is raised before the scheduler runs, on the handler's own thread.
            OnSearchStatusUpdated(new SearchStatusEventArgs(result.CameraId, SearchStatus.Scheduling, result.SearchInterval));

            return recordingScheduler.ScheduleRecordings(result.CameraId, result.FoundRecordings, result.SearchInterval);
        }

        private void UpdateSchedule(ISchedule schedule, SchedulerResult schedulerResult, Task<RecordingSearchResult> searchResult)
        {
            Log.Debug("Scheduling complete for camera: {0}", schedule.CameraId);
            
            // A search that a later AddSearchTasks has replaced leaves the current schedules alone.
            lock (syncRoot)
                if (currentSearches.Contains(searchResult))
                    cameraSchedules[schedule.CameraId] = schedule;

            // Completed is raised even when a replaced search's schedule was not stored.
            OnSearchStatusUpdated(new SearchStatusEventArgs(schedule.CameraId, SearchStatus.Completed, schedule.SearchInterval, schedulerResult));
        }

        private void RaiseEvent<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            // handler is the delegate value read when the call was made, so an unsubscribe between
            // the null check and the call cannot make it null.
            if (handler != null)
                handler(this, e);
        }
    }
}
