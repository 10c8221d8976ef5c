/*
 * Keeps playback of recorded clips in step with a shared clock, using per-camera schedules held by
 * an aggregator. The navigation methods (play, next, previous, move to previous end, has
 * recording) work only on the selected camera's schedule and act by moving the clock. Clock ticks
 * drive the trigger events: continuation ticks advance every schedule past finished clips and
 * start pending ones, and other ticks reposition every schedule. A new recording search first
 * announces no recordings for all known cameras, may move the clock to the search start, then
 * hands the search tasks to the aggregator on the thread pool. When a search completes, the
 * matching camera is repositioned or started; tick and completion handlers change schedules under
 * one lock and raise their events after releasing it.
 */
namespace Services.Components.Playback.Scheduling
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.DependencyInjection;
    using Services.Components.Cameras;
    using Services.Components.Recordings;
    using Telvonex.Core.Logging;

    /// <summary>
    /// Manager of schedules.
    /// </summary>
    [SingleInstance]
    public class ScheduleService : IScheduleService
    {
        /// <summary>
        /// Used only for log output, so timestamps show full sub-second precision whatever the
        /// current culture.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fffffff";
        
        /// <summary>
        /// The skip previous threshold. If clock position is less than this threshold beyond a clip's beginning, then going to previous clip skips to
        /// the previous clip. Otherwise, it moves to beginning of current clip.
        /// </summary>
        private static readonly TimeSpan SkipPreviousThreshold = TimeSpan.FromSeconds(1);

        private readonly IScheduleAggregator scheduleAggregator;
        private readonly IClockService clockService;
        /// <summary>
        /// Invoked on every use rather than cached, so each call sees the camera selected at that
        /// moment; a null result is treated as having no schedule.
        /// </summary>
        private readonly Func<Camera> selectedCamera;
        /// <summary>
        /// Taken by the tick and search-completion handlers, which may run on different threads,
        /// while they walk and change schedules; the public navigation methods do not take it.
        /// </summary>
        private readonly object syncSchedules = new object();

        /// <summary>
        /// Set when a search starts, read when a search completes; it stays as set until the next
        /// search starts.
        /// </summary>
        private bool isSearchIntervalChanged;

        /// <summary>
        /// Subscribes to search start, clock ticks and aggregator search status here, so the
        /// service reacts to these sources from construction onwards.
        /// </summary>
        public ScheduleService(IScheduleAggregator scheduleAggregator, IRecordingService recordingService, IClockService clockService, Func<Camera> selectedCamera)
        {
            Parameter.RequiresNotNull(scheduleAggregator, "scheduleAggregator");
            Parameter.RequiresNotNull(clockService, "clockService");
            Parameter.RequiresNotNull(selectedCamera, "selectedCamera");

            this.scheduleAggregator = scheduleAggregator;
            this.clockService = clockService;
            this.selectedCamera = selectedCamera;

            recordingService.SearchStarted += this.RecordingSearchStarted;
            clockService.Tick += this.ClockServiceTick;
            scheduleAggregator.SearchStatusUpdated += this.ScheduleSearchStatusUpdated;
        }

        public event EventHandler<ScheduleTriggeredEventArgs> ScheduleTriggered;

        public event EventHandler<SearchStatusEventArgs> SearchStatusUpdated;
        
        /// <summary>
        /// Play in the recording related to the provided timestamp. If no position is provided, the recording starts at the first possible recording 
        /// following current clock position. If position does not map onto any clip, it triggers the next clip to start playing.
        /// </summary>
        /// <param name="position">
        /// The position in playback time. E.g. <see cref="DateTime.MinValue"/> for the very first recording, and <see cref="DateTime.MaxValue"/> for the
        /// end of the last recording.
        /// </param>
        /// <returns>True if the recording was initiated, false if not (e.g. because there are currently no recordings).</returns>
        public bool PlayRecording(DateTime? position = null)
        {
            // A null position means the current clock position.
            DateTime requestTimestamp = position ?? this.clockService.Position;

            var schedule = this.TryGetSchedule(this.selectedCamera());
            if (schedule == null)
            {
                Log.Info("There are no recordings for the selected camera.");
                return false;
            }

            // Aligns the schedule's current clip with the requested time; each branch below relies
            // on that current clip. Example: if the current clip then starts at 10:10 and the
            // request is 10:07, the second branch moves the clock to 10:10.
            schedule.MoveToPosition(requestTimestamp);
            if (schedule.IsPositionWithinCurrentRecording(requestTimestamp))
            {
                // If the requested position is within any timestamp, go straight to that position
                Log.Debug("Setting clock to start at requested position.");
                this.clockService.MoveToPosition(requestTimestamp);
            }
            else if (requestTimestamp < schedule.CurrentScheduledStartTime)
            {
                // If the requested position is before the first subsequent strip, go to the first subsequent strip
                Log.Debug("Setting clock to start at next available recording.");
                this.clockService.MoveToPosition(schedule.CurrentScheduledStartTime);
            }
            else
            {
                // If the requested position is after the last recording strip, go the beginning of the first recording strip
                Log.Debug("No recording found to play. Restarting from first recording.");
                // Reset must come before CurrentScheduledStartTime is read, so the clock takes the
                // start of the clip current after the reset.
                schedule.Reset();
                this.clockService.MoveToPosition(schedule.CurrentScheduledStartTime);
            }

            // True whenever a schedule exists, including when the request fell outside every clip.
            return true;
        }

        /// <summary>
        /// If the clock is still before the current clip's start, that clip counts as the next one;
        /// at the last clip the clock is parked at its stop time instead of wrapping.
        /// </summary>
        public void PlayNextRecording()
        {
            var schedule = this.TryGetSchedule(this.selectedCamera());
            if (schedule == null)
            {
                Log.Info("There are no recordings for the selected camera.");
                return;
            }

            // Resynchronises the schedule with the clock so the checks below compare against the
            // clip at the current position.
            schedule.MoveToPosition(this.clockService.Position);

            if (this.clockService.Position < schedule.CurrentScheduledStartTime)
            {
                Log.Debug("Moving to recording that hasn't started");
                this.clockService.MoveToPosition(schedule.CurrentScheduledStartTime);
            }
            else if (schedule.IsAtEnd)
            {
                Log.Debug("There is no next recording to play.");
                this.clockService.MoveToPosition(schedule.CurrentScheduledStopTime);
            }
            else
            {
                Log.Debug("Moving to next recording.");
                schedule.MoveNext();
                this.clockService.MoveToPosition(schedule.CurrentScheduledStartTime);
            }
        }

        /// <summary>
        /// Goes to the previous clip only when the clock is within SkipPreviousThreshold of the
        /// current clip's start and the clip is not the first; otherwise restarts the current clip.
        /// Example: clip starts 10:00:00, clock at 10:00:00.8 gives the previous clip's start,
        /// clock at 10:00:05 gives 10:00:00.
        /// </summary>
        public void PlayPreviousRecording()
        {
            var schedule = this.TryGetSchedule(this.selectedCamera());
            if (schedule == null)
            {
                Log.Info("There are no recordings for the selected camera.");
                return;
            }

            schedule.MoveToPosition(this.clockService.Position);

            if (!schedule.IsAtBeginning && this.IsWithinThreshold(schedule))
            {
                Log.Debug("Moving to previous recording.");
                schedule.MovePrevious();
            }
            else
            {
                Log.Debug("Moving to start of current recording.");
            }

            // Whichever clip is current after the decision, the clock goes to its start.
            this.clockService.MoveToPosition(schedule.CurrentScheduledStartTime);
        }
        
        /// <summary>
        /// Places the clock endOffset before a clip's stop time. Unlike the other navigation
        /// methods it does not resynchronise the schedule first, so IsAtBeginning reflects whatever
        /// clip the schedule already holds.
        /// </summary>
        public void MoveToPreviousRecordingEnd(TimeSpan endOffset)
        {
            var schedule = this.TryGetSchedule(this.selectedCamera());
            if (schedule == null)
            {
                Log.Info("There are no recordings for the selected camera.");
                return;
            }

            if (schedule.IsAtBeginning)
            {
                // Example: first clip 10:00 to 10:05, clock 10:02, offset 30 s: 10:00 is before
                // 10:01:30, so the clock goes to 10:04:30. With the clock at 10:00:20 the test
                // fails and PlayPreviousRecording restarts the current clip.
                if (schedule.CurrentScheduledStartTime < this.clockService.Position - endOffset)
                {
                    Log.Info("Move to the end of the first clip");
                    this.clockService.MoveToPosition(schedule.CurrentScheduledStopTime - endOffset);
                }
                else
                {
                    Log.Info("Move to the beginning of the first clip");
                    this.PlayPreviousRecording();
                }
            }
            else
            {
                Log.Info("Move to the end of the previous clip");
                this.PlayPreviousRecording();

                // The clock first goes to the chosen clip's start in PlayPreviousRecording, then
                // on to endOffset before the stop time of the clip this schedule now holds as
                // current.
                this.clockService.MoveToPosition(schedule.CurrentScheduledStopTime - endOffset);
            }
        }

        /// <summary>
        /// Read-only check: neither the schedule's current clip nor the clock is moved, and both a
        /// missing schedule and an uncovered position give false.
        /// </summary>
        public bool HasRecording(DateTime position)
        {
            var schedule = this.TryGetSchedule(this.selectedCamera());
            if (schedule == null)
            {
                Log.Info("There are no recordings for the selected camera.");
                return false;
            }

            if (!schedule.IsPositionWithinAnyRecording(position))
            {
                Log.Info("There is no recording for the selected camera at the current position.");
                return false;
            }

            return true;
        }

        protected virtual void OnScheduleTriggered(ScheduleTriggeredEventArgs e)
        {
            // Only StartPlayback carries a meaningful PlaybackStart; the other triggers are built
            // without one.
            if (e.Trigger == ScheduleTrigger.StartPlayback)
            {
                Log.Debug(
                    "ScheduleTriggered - Camera: {0}, Trigger: {1}, PlaybackStart: {2}, IsContinuation: {3}",
                    e.CameraId,
                    e.Trigger,
                    e.PlaybackStart.ToString(DateTimeFormat, CultureInfo.InvariantCulture),
                    e.IsContinuation);
            }
            else
            {
                Log.Debug(
                    "ScheduleTriggered - Camera: {0}, Trigger: {1}",
                    e.CameraId,
                    e.Trigger);
            }

            // Handlers run synchronously on whatever thread raised the trigger.
            RaiseEvent(this.ScheduleTriggered, e);
        }

        protected virtual void OnSearchStatusUpdated(SearchStatusEventArgs e)
        {
            RaiseEvent(this.SearchStatusUpdated, e);
        }

        /// <summary>
        /// Compares the clock with the current clip's bounds. Once the clock is past the stop time
        /// this is false; a clock before the start gives a negative difference, which also counts
        /// as within.
        /// </summary>
        private bool IsWithinThreshold(ISchedule schedule)
        {
            if (schedule.CurrentScheduledStopTime < this.clockService.Position)
            {
                return false;
            }

            var thresholdPosition = schedule.CurrentScheduledStartTime;
            return this.clockService.Position - thresholdPosition <= SkipPreviousThreshold;
        }

        private ISchedule TryGetSchedule(Camera camera)
        {
            // No selected camera means no schedule.
            return camera == null ? null : this.scheduleAggregator.TryGetSchedule(camera.Id);
        }

        /// <summary>
        /// Order matters: every camera is told no recording is available, the flag is computed
        /// against the clock before any move, then the clock may jump. Example: interval 08:00 to
        /// 09:00 and clock 10:00 gives true and moves the clock to 08:00.
        /// </summary>
        private void RecordingSearchStarted(object sender, SearchStartedEventArgs e)
        {
            Log.Info("Clearing schedules for new recording search.");

            this.NotifyNoRecordingsAvailable();
            this.isSearchIntervalChanged = !e.SearchInterval.Contains(this.clockService.Position);

            if (this.isSearchIntervalChanged)
            {
                this.clockService.MoveToPosition(e.SearchInterval.Start);
            }

            // Queued on the thread pool so this handler returns before the aggregator processes
            // results; completion arrives later through SearchStatusUpdated, possibly on another
            // thread.
            Task.Run(() => this.scheduleAggregator.AddSearchTasks(e.SearchResultTasks, e.SearchInterval));
        }

        private void ScheduleSearchStatusUpdated(object sender, SearchStatusEventArgs e)
        {
            // Every status is forwarded; only Completed leads to repositioning below.
            this.OnSearchStatusUpdated(e);

            if (e.SearchStatus != SearchStatus.Completed)
            {
                return;
            }

            Log.Info("Handling timeline playback position after recording search for camera {0}", e.CameraId);

            ScheduleTriggeredEventArgs scheduleTriggeredEventArgs = null;
            DateTime? newPosition = null;

            lock (this.syncSchedules)
            {
                // Looked up by the event's camera id, not the selected camera, so each completing
                // camera is handled.
                var schedule = this.scheduleAggregator.TryGetSchedule(e.CameraId);
                if (schedule != null)
                {
                    var camera = this.selectedCamera();
                    // The jump to the first clip applies only to the selected camera after a
                    // search that moved the clock; all other completions take the resynchronising
                    // branch.
                    if (this.isSearchIntervalChanged && (camera != null && camera.Id == e.CameraId))
                    {
                        // If the clock is not at the first clip's start, the clock is moved
                        // instead of raising a trigger here; if it already is, a move would change
                        // nothing, so playback starts directly.
                        if (this.clockService.Position != schedule.CurrentScheduledStartTime)
                        {
                            // Skip to earliest position with found recording clip
                            newPosition = schedule.CurrentScheduledStartTime;
                        }
                        else
                        {
                            // If no new position, but we were already at the first recording, start it
                            schedule.IsPlayingCurrentRecording = true;
                            scheduleTriggeredEventArgs = new ScheduleTriggeredEventArgs(
                                schedule.CameraId,
                                false,
                                schedule.CurrentRecordingClip,
                                schedule.CurrentLowQualityClip,
                                this.clockService.Position);
                        }
                    }
                    else
                    {
                        // If search interval has not changed, start a sync update, possible small interruption in stream playback.
                        schedule.MoveToPosition(this.clockService.Position);

                        // A clip covering the clock restarts there as a non-continuation start;
                        // otherwise the camera is reported as having no recording.
                        if (schedule.IsPositionWithinCurrentRecording(this.clockService.Position))
                        {
                            schedule.IsPlayingCurrentRecording = true;
                            scheduleTriggeredEventArgs = new ScheduleTriggeredEventArgs(
                                schedule.CameraId,
                                false,
                                schedule.CurrentRecordingClip,
                                schedule.CurrentLowQualityClip,
                                this.clockService.Position);
                        }
                        else
                        {
                            // We didn't get a recording at the expected position, so no recording is available. Notify "clock has stopped".
                            scheduleTriggeredEventArgs = new ScheduleTriggeredEventArgs(
                                e.CameraId, 
                                false, 
                                ScheduleTrigger.NoRecordingAvailable);
                        }
                    }
                }
            }

            // The clock move and the event happen after the lock is released, so handler code does
            // not run while other threads wait on syncSchedules; at most one of the two is done.
            if (newPosition != null)
            {
                this.clockService.MoveToPosition(newPosition.Value);
            }
            else if (scheduleTriggeredEventArgs != null)
            {
                this.OnScheduleTriggered(scheduleTriggeredEventArgs);
            }
        }

        /// <summary>
        /// Does nothing when there are no subscribers; the service itself is passed as sender.
        /// </summary>
        private void RaiseEvent<T>(EventHandler<T> handler, T e)
            where T : EventArgs
        {
            var eventHandler = handler;

            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        private void ClockServiceTick(object sender, TickEventArgs e)
        {
            // A continuation tick advances from already playing clips; any other tick repositions
            // all schedules at the new position.
            if (e.IsContinuation)
            {
                this.StartPendingRecordings(e.Position);
            }
            else
            {
                this.UpdateRecordings(e.Position);
            }
        }

        /// <summary>
        /// Example with clip A 10:00 to 10:05 playing and clip B 10:07 to 10:10: a tick at 10:05
        /// stops A, moves to B and reports NoRecordingAvailable; a tick at 10:07 starts B as a
        /// continuation. With no clip after A, the tick at 10:05 reports RecordingEnded.
        /// </summary>
        private void StartPendingRecordings(DateTime position)
        {
            var events = new List<ScheduleTriggeredEventArgs>();

            lock (this.syncSchedules)
            {
                foreach (var schedule in this.scheduleAggregator.AvailableSchedules)
                {
                    var didForceStop = false;

                    // Check that playback of current recording is done
                    var stopTime = schedule.CurrentScheduledStopTime;
                    // The stop time is inclusive: a tick exactly at it ends the clip.
                    if (stopTime <= position)
                    {
                        if (schedule.IsPlayingCurrentRecording)
                        {
                            Log.Debug(
                                "Playback reached stop time. Position: {0}, Stop time: {1}",
                                position.ToString(DateTimeFormat, CultureInfo.InvariantCulture),
                                stopTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture));
                            schedule.IsPlayingCurrentRecording = false;
                            didForceStop = true;
                        }

                        // Skips every clip that ended by this position, for example after a large
                        // tick step, and stops at the last clip.
                        while (schedule.CurrentScheduledStopTime <= position && !schedule.IsAtEnd)
                        {
                            schedule.MoveNext();
                        }
                    }

                    // The playing flag prevents a new start event on each tick inside the same
                    // clip.
                    if (schedule.IsPositionWithinCurrentRecording(position) && !schedule.IsPlayingCurrentRecording)
                    {
                        schedule.IsPlayingCurrentRecording = true;

                        events.Add(
                           new ScheduleTriggeredEventArgs(
                               schedule.CameraId,
                               true,
                               schedule.CurrentRecordingClip,
                               schedule.CurrentLowQualityClip,
                               position));
                    }
                    else if (didForceStop)
                    {
                        // A position before the new current clip's start is a gap between clips;
                        // otherwise no later clip exists and the recording has ended.
                        var trigger = position < schedule.CurrentScheduledStartTime
                                          ? ScheduleTrigger.NoRecordingAvailable
                                          : ScheduleTrigger.RecordingEnded;

                        events.Add(
                            new ScheduleTriggeredEventArgs(
                                schedule.CameraId,
                                true,
                                trigger));
                    }
                }
            }

            foreach (var e in events)
            {
                this.OnScheduleTriggered(e);
            }
        }

        /// <summary>
        /// The selected camera gets NoRecordingAvailable when it has no schedule; the other cameras
        /// are then repositioned without a check for missing schedules.
        /// </summary>
        private void UpdateRecordings(DateTime position)
        {
            // If no schedule is available, it means the search in scheduling was not ready yet,
            // but it certainly is now. So notify if no schedule was found
            var camera = this.selectedCamera();
            if (camera != null)
            {
                var schedule = this.TryGetSchedule(camera);
                if (schedule == null)
                {
                    Log.Info("There are no recordings for the selected camera at the new position.");
                    this.OnScheduleTriggered(new ScheduleTriggeredEventArgs(camera.Id, false, ScheduleTrigger.NoRecordingAvailable));
                }
            }

            // Update all cameras
            this.StartAllRecordings(position);
        }

        /// <summary>
        /// Unlike StartPendingRecordings, it raises one event for every available schedule on each
        /// call, whether or not anything changed.
        /// </summary>
        private void StartAllRecordings(DateTime position)
        {
            var events = new List<ScheduleTriggeredEventArgs>();

            lock (this.syncSchedules)
            {
                foreach (var schedule in this.scheduleAggregator.AvailableSchedules)
                {
                    schedule.MoveToPosition(position);

                    if (schedule.IsPositionWithinCurrentRecording(position))
                    {
                        schedule.IsPlayingCurrentRecording = true;
                        events.Add(new ScheduleTriggeredEventArgs(schedule.CameraId, false, schedule.CurrentRecordingClip, schedule.CurrentLowQualityClip, position));
                    }
                    else
                    {
                        // A later clip gives NoRecordingAvailable rather than RecordingEnded.
                        var hasLaterRecording = position < schedule.CurrentScheduledStartTime;
                        // Example: clip 10:10 to 10:15 with position 10:05 gives
                        // NoRecordingAvailable; position 10:20 past the last clip gives
                        // RecordingEnded.
                        var reason = hasLaterRecording ? ScheduleTrigger.NoRecordingAvailable : ScheduleTrigger.RecordingEnded;
                        events.Add(new ScheduleTriggeredEventArgs(schedule.CameraId, false, reason));
                    }
                }
            }

            foreach (var e in events)
            {
                this.OnScheduleTriggered(e);
            }
        }

        /// <summary>
        /// Uses every camera id the aggregator knows, not only those with schedules, and raises the
        /// triggers outside any lock.
        /// </summary>
        private void NotifyNoRecordingsAvailable()
        {
            Log.Debug("No recording available for any camera.");

            foreach (var cameraId in this.scheduleAggregator.AllCameraIds)
            {
                this.OnScheduleTriggered(new ScheduleTriggeredEventArgs(cameraId, false, ScheduleTrigger.NoRecordingAvailable));
            }
        }
    }
}
