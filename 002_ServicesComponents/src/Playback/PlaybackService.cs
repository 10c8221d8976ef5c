/*
 * Coordinates playback for one selected camera, tracking a Paused/Playing/Stopped state, a speed
 * ratio and the clip most recently scheduled for that camera. The schedule service is built from a
 * provider that reads SelectedCamera through a lambda, and it reports clip changes through
 * ScheduleTriggered. Triggers for the selected camera update currentClip and may change state;
 * triggers for other cameras are only logged and forwarded. Seeks and jumps go through the shared
 * clock service, and jumps are clamped to clip boundaries so no part of a clip is skipped.
 * canResumePlayback decides whether Play only flips the state back to Playing or asks the schedule
 * service to start a recording.
 */
using Services.Components.Playback.Scheduling;
using System;
using System.Collections.Generic;
using System.Linq;
using Telvonex.Core.Contracts;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Services.Components.Cameras;

namespace Services.Components.Playback
{
    [SingleInstance]
    public class PlaybackService : IPlaybackService
    {
        private readonly IScheduleService scheduleService;
        private readonly IClockService clockService;
        private readonly IPlaybackJumpTimeSetting playbackJumpTimeSetting;
        private PlaybackState currentState;
        /// <summary>
        /// Set to true by Pause, or by a StartPlayback trigger that arrives while not playing.
        /// Cleared when a camera change lands where there is no recording, by NoRecordingAvailable,
        /// or by any other trigger that arrives while not playing.
        /// </summary>
        private bool canResumePlayback;
        /// <summary>
        /// Assigned only by HandleScheduleTriggered for the selected camera. The jump methods
        /// assume it is set whenever the clock position has a recording.
        /// </summary>
        private RecordingClip currentClip;
        private double speedRatio = 1;

        public PlaybackService(Func<Func<Camera>, IScheduleService> scheduleServiceProvider, IClockService clockService, IPlaybackJumpTimeSetting playbackJumpTimeSetting)
        {
            Parameter.RequiresNotNull(scheduleServiceProvider);
            Parameter.RequiresNotNull(clockService);
            Parameter.RequiresNotNull(playbackJumpTimeSetting);

            // The lambda reads SelectedCamera at call time, so the schedule service always sees
            // the current camera rather than the null value present during construction.
            this.scheduleService = scheduleServiceProvider(() => SelectedCamera);
            this.clockService = clockService;
            this.playbackJumpTimeSetting = playbackJumpTimeSetting;

            scheduleService.ScheduleTriggered += HandleScheduleTriggered;
        }

        #region Events

        public event EventHandler<EventArgs> SelectedCameraChanged;
        public event EventHandler<EventArgs> CurrentStateChanged;
        public event EventHandler<EventArgs> SpeedRatioChanged;
        public event EventHandler<ScheduleTriggeredEventArgs> ScheduleTriggered;
        public event EventHandler<SearchStatusEventArgs> SearchStatusUpdated
        {
            add
            {
                // No handler list is kept here; adding and removing go straight to the schedule
                // service's event.
                scheduleService.SearchStatusUpdated += value;
            }
            remove
            {
                scheduleService.SearchStatusUpdated -= value;
            }
        }

        #endregion

        #region State

        public Camera SelectedCamera { get; private set; }

        public PlaybackState CurrentState
        {
            get { return currentState; }
            private set
            {
                // The event is raised only on a real change, so calling Pause twice raises
                // CurrentStateChanged once.
                if (currentState != value)
                {
                    Log.Debug("CurrentState: {0}", value);
                    currentState = value;
                    OnCurrentStateChanged(EventArgs.Empty);
                }
            }
        }

        public double SpeedRatio
        {
            get { return speedRatio; }
            set
            {
                // Unlike CurrentState, every assignment raises SpeedRatioChanged, even for the
                // same value, and no range check is made.
                Log.Info("SpeedRatio: {0}", value);
                speedRatio = value;
                OnSpeedRatioChanged(EventArgs.Empty);
            }
        }
        #endregion

        public int GetMainVideoClipHeight()
        {
            // Returns zero until a clip has been scheduled for the selected camera.
            if (currentClip != null)
            {
                return currentClip.Recording.Height;
            }

            return 0;
        }

        public int GetMainVideoClipWidth()
        {
            if (currentClip != null)
            {
                return currentClip.Recording.Width;
            }

            return 0;
        }

        public void SetSelectedCamera(Camera camera, DateTime? position = null)
        {
            // Compares by Id, so selecting a camera whose Id matches the current one, or null when
            // none is selected, does nothing at all, including keeping the old object.
            if (AreNullOrEqual(SelectedCamera, camera))
            {
                return;
            }

            Log.Info("SelectedCamera: {0}", camera);
            SelectedCamera = camera;
            OnSelectedCameraChanged(EventArgs.Empty);

            // Without an explicit position, the new camera plays from the shared clock position,
            // so switching cameras keeps the same point in time.
            var playbackPosition = position ?? clockService.Position;
            var hasRecording = scheduleService.HasRecording(playbackPosition);
            if (hasRecording)
            {
                // The state is not set here; the ScheduleTriggered callback that follows decides
                // it.
                scheduleService.PlayRecording(playbackPosition);
            }
            else
            {
                // With no recording, the clock is moved there in the Paused state with resume
                // cleared, so the next Play asks the schedule service instead of just resuming.
                CurrentState = PlaybackState.Paused;
                canResumePlayback = false;

                clockService.MoveToPosition(playbackPosition);
            }
        }

        /// <summary>
        /// Make sure the selected camera is read from the new, replacing the old one in the case of non-equal object but equal key properties.
        /// </summary>
        public void UpdateCameras(IList<Camera> cameras)
        {
            Parameter.RequiresNotNull(cameras, "cameras");

            if (SelectedCamera == null)
            {
                return;
            }

            // Matches by Id only. If the selected camera is missing from the list it is kept
            // unchanged, and no SelectedCameraChanged event is raised either way.
            var foundCamera = cameras.FirstOrDefault(camera => camera.Id == SelectedCamera.Id);
            if (foundCamera != null)
            {
                SelectedCamera = foundCamera;
            }
        }

        public void Play()
        {
            if (SelectedCamera != null)
            {
                // Example: for Play, Pause, Play, the second Play sees Paused with
                // canResumePlayback true and only changes the state. After Stop, or after a pause
                // forced by a missing recording, it calls PlayRecording and sets Playing only if
                // that returns true.
                var shouldResumePlayback = CurrentState == PlaybackState.Paused && canResumePlayback;
                if (shouldResumePlayback)
                {
                    Log.Debug("Resume playback");
                    CurrentState = PlaybackState.Playing;
                }
                else
                {
                    var recordingPlayed = scheduleService.PlayRecording();
                    if (recordingPlayed)
                    {
                        Log.Debug("Start playback. Camera: {0}", SelectedCamera);
                        CurrentState = PlaybackState.Playing;
                    }
                }
            }
        }

        public void Pause()
        {
            Log.Debug("Pause");
            CurrentState = PlaybackState.Paused;
            // Always allows a later resume, even when no camera is selected.
            canResumePlayback = true;
        }

        public void Stop()
        {
            Log.Debug("Stop");
            // canResumePlayback is left as it is, but Play resumes only from Paused, so after Stop
            // it restarts through the schedule service.
            CurrentState = PlaybackState.Stopped;
        }

        public void NextRecording()
        {
            Log.Debug("Next recording");
            scheduleService.PlayNextRecording();
        }

        public void PreviousRecording()
        {
            Log.Debug("Previous recording");
            scheduleService.PlayPreviousRecording();
        }

        public void JumpForward()
        {
            Log.Info("Jump Forward");

            // If there is no recording at the current position, a jump becomes a move to the next
            // recording.
            if (!scheduleService.HasRecording(clockService.Position))
            {
                NextRecording();
                return;
            }

            // Example with a 10 s jump time: at 12:00:00 in a clip ending 12:00:05, with a
            // recording at 12:00:10, the clock moves only to 12:00:05; the clip boundary is
            // crossed only when the position already equals its end.
            var jumpTarget = clockService.Position + playbackJumpTimeSetting.TimeSpanValue;
            var hasRecordingAtJumpPosition = scheduleService.HasRecording(jumpTarget);
            if (hasRecordingAtJumpPosition)
            {
                var isAlreadyAtEndOfClip = currentClip.ClipStopTime.Equals(clockService.Position);
                if (isAlreadyAtEndOfClip)
                {
                    // Jump into the next recording
                    clockService.MoveToPosition(jumpTarget);
                }
                else
                {
                    if (currentClip.ClipStopTime < jumpTarget)
                    {
                        // Jump would skip last part of recording
                        clockService.MoveToPosition(currentClip.ClipStopTime);
                    }
                    else
                    {
                        // Jump into recording
                        clockService.MoveToPosition(jumpTarget);
                    }
                }
            }
            else
            {
                // The target falls in a gap. The first jump stops at the clip end, and a jump made
                // from the end moves to the next recording.
                if (currentClip.ClipStopTime.Equals(clockService.Position))
                {
                    // Skip to next by jump
                    NextRecording(); // Next recording is not necessarily immediately after this one
                }
                else
                {
                    // Otherwise we will skip the end of the last recording
                    clockService.MoveToPosition(currentClip.ClipStopTime);
                }
            }
        }

        public void JumpBackward()
        {
            Log.Info("Jump Backward");

            if (!scheduleService.HasRecording(clockService.Position))
            {
                // Outside any recording, the schedule service handles moving to the previous
                // recording, and the jump time is passed along.
                scheduleService.MoveToPreviousRecordingEnd(playbackJumpTimeSetting.TimeSpanValue);
                return;
            }

            var jumpTarget = clockService.Position - playbackJumpTimeSetting.TimeSpanValue;
            var hasRecordingAtJumpPosition = scheduleService.HasRecording(jumpTarget);
            if (hasRecordingAtJumpPosition)
            {
                var isAlreadyAtStartOfClip = currentClip.ClipStartTime.Equals(clockService.Position);
                if (isAlreadyAtStartOfClip)
                {
                    // Jump into the previous recording
                    clockService.MoveToPosition(jumpTarget);
                }
                else
                {
                    // Example with a 10 s jump time: at 12:00:03 in a clip starting 12:00:00, a
                    // recorded target at 11:59:53 is clamped to 12:00:00.
                    if (currentClip.ClipStartTime > jumpTarget)
                    {
                        // Jump would skip first part of recording
                        clockService.MoveToPosition(currentClip.ClipStartTime);
                    }
                    else
                    {
                        // Jump into recording
                        clockService.MoveToPosition(jumpTarget);
                    }
                }
            }
            else
            {
                if (currentClip.ClipStartTime.Equals(clockService.Position))
                {
                    // Skip to previous by jump
                    var originalPosition = clockService.Position;
                    PreviousRecording(); // Previous recording is not necessarily immediately before this one
                    // The position check shows whether PreviousRecording moved the clock. Only
                    // then does the clock move to one jump length before the end of currentClip.
                    if (originalPosition != clockService.Position)
                    {
                        var newTarget = currentClip.ClipStopTime - playbackJumpTimeSetting.TimeSpanValue;
                        // Example: with a 10 s jump and a clip from 12:00:00 to 12:00:06, the
                        // target 11:59:56 lies before the start, so the clock moves to 12:00:00.
                        if (newTarget < currentClip.ClipStartTime)
                        {
                            // Otherwise we might jump before recording start
                            clockService.MoveToPosition(currentClip.ClipStartTime);
                        }
                        else
                        {
                            clockService.MoveToPosition(newTarget);
                        }
                    }
                }
                else
                {
                    // Otherwise we will skip the start of the clip
                    clockService.MoveToPosition(currentClip.ClipStartTime);
                }
            }
        }

        public void NotifyPlaybackEnded()
        {
            Log.Debug("Playback ended");
            // The end of a clip continues with the next recording, as NextRecording does.
            scheduleService.PlayNextRecording();
        }

        protected virtual void OnSelectedCameraChanged(EventArgs e)
        {
            RaiseEvent(SelectedCameraChanged, e);
        }

        protected virtual void OnCurrentStateChanged(EventArgs e)
        {
            RaiseEvent(CurrentStateChanged, e);
        }

        protected virtual void OnScheduleTriggered(ScheduleTriggeredEventArgs e)
        {
            RaiseEvent(ScheduleTriggered, e);
        }

        private static bool AreNullOrEqual(Camera first, Camera second)
        {
            // Two nulls count as equal, a null and a non-null as different, and two cameras as
            // equal when their Ids match.
            return first == null
                ? second == null
                : second != null && first.Id == second.Id;
        }

        private void RaiseEvent<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
            {
                // Handlers run synchronously on the calling thread.
                handler(this, e);
            }
        }

        private void HandleScheduleTriggered(object sender, ScheduleTriggeredEventArgs e)
        {
            // Only triggers for the selected camera replace currentClip, so currentClip always
            // belongs to that camera.
            if (SelectedCamera != null && e.CameraId == SelectedCamera.Id)
            {
                currentClip = e.RecordingClip;
                ScheduleTriggeredForSelectedCamera(e);
            }
            else
            {
                Log.Info("Changing recording for camera: {0}. Trigger: {1}. IsContinuation: {2}", e.CameraId, e.Trigger, e.IsContinuation);
                OnScheduleTriggered(e);
            }
        }

        private void ScheduleTriggeredForSelectedCamera(ScheduleTriggeredEventArgs e)
        {
            // While playing, BeforePlayback moves on without forwarding the event,
            // NoRecordingAvailable pauses and forbids resume, StartPlayback is forwarded with the
            // state kept, and any other trigger is dropped.
            var isPlaying = currentState == PlaybackState.Playing;
            if (isPlaying)
            {
                // Playing
                switch (e.Trigger)
                {
                    case ScheduleTrigger.BeforePlayback:
                        Log.Info("Nothing to play at this position. Moving to next recording.");
                        scheduleService.PlayNextRecording();
                        return;
                    case ScheduleTrigger.NoRecordingAvailable:
                        Log.Info("Nothing to play. Changing state to Paused.");
                        CurrentState = PlaybackState.Paused; // So we can resume from that position if wanted.
                        OnScheduleTriggered(e);
                        canResumePlayback = false;
                        return;
                    case ScheduleTrigger.StartPlayback:
                        var message = "Starting playback for selected camera: {0}, Recording start time: {1}, IsContinuation: {2}";
                        Log.Info(message, e.CameraId, e.RecordingClip.ClipStartTime, e.IsContinuation);
                        OnScheduleTriggered(e);
                        return;
                    default:
                        return;
                }
            }

            // When not playing, only StartPlayback lets Play resume directly; any other trigger
            // makes the next Play call the schedule service again.
            canResumePlayback = e.Trigger == ScheduleTrigger.StartPlayback;

            if (canResumePlayback)
            {
                // In "Play, Pause, Play" sequences after a changed selected camera CurrentState is preserved from Pause;
                // In "Play, Play" sequences after a changed selected camera CurrentState is wrongly Playing and playback doesn't start
                // Therefore we reset the CurrentState to Paused to ensure everything works as expected.
                CurrentState = PlaybackState.Paused;
            }

            Log.Info("Changing recording for selected camera: {0}. Trigger: {1}. IsContinuation: {2}", e.CameraId, e.Trigger, e.IsContinuation);
            // Every trigger that arrives while not playing is forwarded, including kinds that are
            // dropped while playing.
            OnScheduleTriggered(e);
        }

        private void OnSpeedRatioChanged(EventArgs eventArgs)
        {
            RaiseEvent(SpeedRatioChanged, eventArgs);
        }
    }
}
