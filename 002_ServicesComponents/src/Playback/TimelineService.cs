/*
 * Tracks a timeline position that follows a clock during playback but can be moved freely while
 * previewing. Outside preview, setting Position asks the clock to move, and the stored position
 * changes only when the clock's Tick reports back. During preview the value is stored and Tick is
 * raised directly, while clock ticks are ignored. Schedule triggers from the playback service
 * update RecordingClip for the selected camera.
 */
using System;
using Telvonex.Core.Contracts;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;
using Services.Components.Cameras;
using Services.Components.Playback.Scheduling;

namespace Services.Components.Playback
{
    [SingleInstance]
    public class TimelineService : ITimelineService
    {
        private readonly IClockService clockService;
        private readonly IPlaybackService playbackService;
        private DateTime position;
        private bool isPreviewing;

        public TimelineService(
            IClockService clockService,
            IPlaybackService playbackService)
        {
            Parameter.RequiresNotNull(clockService);
            Parameter.RequiresNotNull(playbackService);

            this.clockService = clockService;
            this.playbackService = playbackService;

            clockService.Tick += ClockServiceTick;
            playbackService.ScheduleTriggered += ScheduleTriggered;
        }

        /// <summary>
        /// Occurs when the clock has synchronized to a new position on the timeline.
        /// </summary>
        public event EventHandler<TickEventArgs> Tick;

        public DateTime Position
        {
            get { return position; }
            set
            {
                // Assigning the current value does nothing: no Tick is raised and the clock is not
                // moved.
                if (position != value)
                {
                    if (IsPreviewing)
                    {
                        position = value;
                        OnTick(new TickEventArgs(value, false));
                        return;
                    }
                    // The position field is not written here; it updates when the clock raises
                    // Tick, handled in ClockServiceTick.
                    clockService.MoveToPosition(value);
                }
            }
        }

        public bool IsPreviewing
        {
            get { return isPreviewing; }
            set
            {
                if (isPreviewing != value)
                {
                    isPreviewing = value;

                    // Only leaving preview moves the clock, so playback resumes from wherever
                    // previewing left the position.
                    if (!value)
                    {
                        Log.Info("Move position to {0:yyyy-MM-dd HH:mm:ss.fffffff}", position);
                        clockService.MoveToPosition(position);
                    }
                }
            }
        }

        public RecordingClip RecordingClip { get; private set; }

        protected virtual void OnTick(TickEventArgs e)
        {
            RaiseEvent(Tick, e);
        }

        private void RaiseEvent<T>(EventHandler<T> handler, T e)
            where T : EventArgs
        {
            if (handler != null) handler(this, e);
        }

        private void ClockServiceTick(object sender, TickEventArgs e)
        {
            // While previewing, clock ticks must not overwrite the previewed position or raise
            // Tick.
            if (isPreviewing)
                return;

            position = e.Position;
            OnTick(e);
        }

        private void ScheduleTriggered(object sender, ScheduleTriggeredEventArgs e)
        {
            Camera selectedCamera = playbackService.SelectedCamera;
            CameraId? selectedCameraId = selectedCamera == null ? null : (CameraId?)selectedCamera.Id;

            if (selectedCameraId == null)
                return;

            // A trigger for another camera leaves the current RecordingClip unchanged.
            if (e.CameraId == selectedCameraId)
                RecordingClip = e.RecordingClip;
        }
    }
}
