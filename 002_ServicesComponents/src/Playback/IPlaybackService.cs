namespace Services.Components.Playback
{
    using Services.Components.Playback.Scheduling;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.DependencyInjection;
    using Telvonex.Core.Logging;
    using Services.Components.Cameras;

    /// <summary>
    ///     The members of <see cref="PlaybackService" />.
    /// </summary>
    public interface IPlaybackService
    {
        /// <summary>Occurs when selected camera changed.</summary>
        event EventHandler<EventArgs> SelectedCameraChanged;

        /// <summary>Occurs when current state changed.</summary>
        event EventHandler<EventArgs> CurrentStateChanged;

        /// <summary>Occurs when speed ratio changed.</summary>
        event EventHandler<EventArgs> SpeedRatioChanged;

        /// <summary>Occurs when schedule triggered.</summary>
        event EventHandler<ScheduleTriggeredEventArgs> ScheduleTriggered;

        /// <summary>
        /// Subscriptions go straight through to the schedule service; this class keeps no handlers
        /// of its own for this event.
        /// </summary>
        event EventHandler<SearchStatusEventArgs> SearchStatusUpdated;

        /// <summary>Gets the selected camera.</summary>
        Camera SelectedCamera { get; }

        /// <summary>Gets the current state.</summary>
        PlaybackState CurrentState { get; }

        /// <summary>Gets the speed ratio.</summary>
        double SpeedRatio { get; }

        /// <summary>
        /// Returns 0 until a recording clip has been received for the selected camera.
        /// </summary>
        int GetMainVideoClipHeight();

        /// <summary>Get main video clip width.</summary>
        int GetMainVideoClipWidth();

        /// <summary>Set selected camera.</summary>
        void SetSelectedCamera(Camera camera, DateTime? position = null);

        /// <summary>
        /// Make sure the selected camera is read from the new, replacing the old one in the case of non-equal object but equal key properties.
        /// </summary>
        void UpdateCameras(IList<Camera> cameras);

        /// <summary>Play.</summary>
        void Play();

        /// <summary>Pause.</summary>
        void Pause();

        /// <summary>Stop.</summary>
        void Stop();

        /// <summary>Next recording.</summary>
        void NextRecording();

        /// <summary>Previous recording.</summary>
        void PreviousRecording();

        /// <summary>
        /// Jumps never cross a gap directly: they stop at the clip end first, and only the next
        /// jump moves on.
        /// </summary>
        void JumpForward();

        /// <summary>
        /// Mirror of JumpForward, stopping at the clip start before crossing into an earlier
        /// recording.
        /// </summary>
        void JumpBackward();

        /// <summary>
        /// Called when a clip finishes; playback continues with the next recording from the
        /// schedule.
        /// </summary>
        void NotifyPlaybackEnded();
    }
}
