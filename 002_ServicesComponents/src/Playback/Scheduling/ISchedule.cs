namespace Services.Components.Playback.Scheduling
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Telvonex.Core.Contracts;
    using Services.Components.Cameras;
    using Services.Components.Recordings;

    /// <summary>
    ///     The members of <see cref="Schedule" />.
    /// </summary>
    public interface ISchedule
    {
        /// <summary>Gets the camera id.</summary>
        CameraId CameraId { get; }

        /// <summary>Gets the search interval.</summary>
        DateTimeInterval SearchInterval { get; }

        /// <summary>Gets the timeline clips.</summary>
        IList<RecordingClip> TimelineClips { get; }

        /// <summary>Gets the is at beginning.</summary>
        bool IsAtBeginning { get; }

        /// <summary>Gets the is at end.</summary>
        bool IsAtEnd { get; }

        /// <summary>Gets the current recording clip.</summary>
        RecordingClip CurrentRecordingClip { get; }

        /// <summary>Gets the current low quality clip.</summary>
        RecordingClip CurrentLowQualityClip { get; }

        /// <summary>Gets the current scheduled start time.</summary>
        DateTime CurrentScheduledStartTime { get; }

        /// <summary>Gets the current scheduled stop time.</summary>
        DateTime CurrentScheduledStopTime { get; }

        /// <summary>Gets or sets the is playing current recording.</summary>
        bool IsPlayingCurrentRecording { get; set; }

        /// <summary>Move to position.</summary>
        void MoveToPosition(DateTime position);

        /// <summary>Move next.</summary>
        void MoveNext();

        /// <summary>Move previous.</summary>
        void MovePrevious();

        /// <summary>Reset.</summary>
        void Reset();

        /// <summary>Is position within current recording.</summary>
        bool IsPositionWithinCurrentRecording(DateTime position);

        /// <summary>Is position within any recording.</summary>
        bool IsPositionWithinAnyRecording(DateTime position);

        /// <summary>Get high recordings within interval.</summary>
        IEnumerable<RecordingClip> GetHighRecordingsWithinInterval(DateTimeInterval interval);
    }
}
