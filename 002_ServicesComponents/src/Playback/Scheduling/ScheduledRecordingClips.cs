namespace Services.Components.Playback.Scheduling
{
    using System.Collections.Generic;

    using Services.Components.Cameras;
    using Services.Components.Recordings;

    /// <summary>
    /// A camera's recordings of a search interval as clips to play one after the other: in the
    /// highest quality, in the lowest quality, and by priority for the timeline.
    /// </summary>
    public class ScheduledRecordingClips
    {
        public ScheduledRecordingClips(CameraId cameraId, DateTimeInterval searchInterval, IList<RecordingClip> recordingClips, IList<RecordingClip> lowQualityClips, IList<RecordingClip> timelineClips)
        {
            this.CameraId = cameraId;
            this.SearchInterval = searchInterval;
            this.RecordingClips = recordingClips;
            this.LowQualityClips = lowQualityClips;
            this.TimelineClips = timelineClips;
        }

        public CameraId CameraId { get; private set; }

        public DateTimeInterval SearchInterval { get; private set; }

        public IList<RecordingClip> RecordingClips { get; private set; }

        public IList<RecordingClip> LowQualityClips { get; private set; }

        public IList<RecordingClip> TimelineClips { get; private set; }
    }

    /// <summary>
    /// Of clips that start together: the one of highest quality, of lowest quality and of highest
    /// priority.
    /// </summary>
    public class ClipsToBeScheduled
    {
        public ClipsToBeScheduled(RecordingClip highestQualityClip, RecordingClip lowestQualityClip, RecordingClip highestPriorityClip)
        {
            this.HighestQualityClip = highestQualityClip;
            this.LowestQualityClip = lowestQualityClip;
            this.HighestPriorityClip = highestPriorityClip;
        }

        public RecordingClip HighestQualityClip { get; private set; }

        public RecordingClip LowestQualityClip { get; private set; }

        public RecordingClip HighestPriorityClip { get; private set; }
    }

    /// <summary>
    /// Why a schedule started a clip.
    /// </summary>
    public enum ScheduleTrigger
    {
        StartPlayback,
        NoRecordingAvailable,
        RecordingEnded,
        BeforePlayback
    }

    /// <summary>
    ///     The clips of a camera's recordings in an interval, compared by start time.
    /// </summary>
    public interface IRecordingClipComparer : System.Collections.Generic.IComparer<RecordingClip>
    {
    }
}
