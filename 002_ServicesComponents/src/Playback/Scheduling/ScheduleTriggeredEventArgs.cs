/*
 * Describes one scheduling decision for one camera: either start playback of a clip at a given
 * time, or a trigger that carries no clip. The two constructors keep these shapes apart: the first
 * accepts any trigger except StartPlayback, and the second always sets StartPlayback and checks
 * the playback time against the clip. IsContinuation tells whether the decision came from ordinary
 * clock advance.
 */
namespace Services.Components.Playback.Scheduling
{
    using System;
    using Telvonex.Core.Contracts;
    using Services.Components.Cameras;
    using Services.Components.Recordings;

    public class ScheduleTriggeredEventArgs : EventArgs
    {
        /// <summary>
        /// Clip properties stay null and PlaybackStart stays at its default with this constructor.
        /// </summary>
        public ScheduleTriggeredEventArgs(CameraId cameraId, bool isContinuation, ScheduleTrigger scheduleTrigger)
        {
            Parameter.Requires(cameraId != default(CameraId), "Must specify camera id.");
            Parameter.Requires(scheduleTrigger != ScheduleTrigger.StartPlayback, "This constructor may not be used with ScheduleTrigger.StartPlayback.");
            this.CameraId = cameraId;
            this.IsContinuation = isContinuation;
            this.Trigger = scheduleTrigger;
        }

        /// <summary>
        /// Both clip bounds are inclusive. Example: clip 10:00 to 10:05 accepts 10:05 but rejects
        /// 10:05:01; the low-quality clip is not checked and may be null.
        /// </summary>
        public ScheduleTriggeredEventArgs(CameraId cameraId, bool isContinuation, RecordingClip recordingClip, RecordingClip lowQualityClip, DateTime playbackStart)
        {
            Parameter.Requires(cameraId != default(CameraId), "Must specify camera id.");
            Parameter.RequiresNotNull(recordingClip, "recordingClip");
            Parameter.Requires(
                recordingClip.ClipStartTime <= playbackStart && playbackStart <= recordingClip.ClipStopTime,
                "playbackStart must be within interval {0} - {1}. Actual: {2}.",
                recordingClip.ClipStartTime.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture),
                recordingClip.ClipStopTime.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture),
                playbackStart.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture));

            this.CameraId = cameraId;
            this.IsContinuation = isContinuation;
            this.Trigger = ScheduleTrigger.StartPlayback;
            this.RecordingClip = recordingClip;
            this.LowQualityClip = lowQualityClip;
            this.PlaybackStart = playbackStart;
        }

        public CameraId CameraId { get; private set; }

        public ScheduleTrigger Trigger { get; private set; }

        public RecordingClip RecordingClip { get; private set; }

        public RecordingClip LowQualityClip { get; private set; }

        public DateTime PlaybackStart { get; private set; }

        /// <summary>
        /// ScheduleService sets it true only for events from continuation ticks.
        /// </summary>
        public bool IsContinuation { get; private set; }
    }
}
