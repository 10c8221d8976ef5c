/*
 * Holds one time window cut from a Recording, keeping the recording and passing through its id,
 * category and full start and stop times, alongside the clip's own start and stop. The constructor
 * requires a recording and a stop no earlier than the start, and ClipLength is worked out from the
 * clip window.
 */
using System;

using Telvonex.Core.Contracts;

using Services.Components.Recordings;

namespace Services.Components.Playback.Scheduling
{
    public class RecordingClip
    {
        private readonly Recording recording;

        public RecordingClip(Recording recording, DateTime clipStartTime, DateTime clipStopTime)
        {
            Parameter.RequiresNotNull(recording, "recording");
            // Equal times are allowed and give a zero-length clip.
            Parameter.Requires(clipStartTime <= clipStopTime, "clipStopTime < clipStartTime. Start: {0:HH:mm:ss.fffffff}, Stop: {1:HH:mm:ss.fffffff}", clipStartTime, clipStopTime);
            
            this.recording = recording;
            ClipStartTime = clipStartTime;
            ClipStopTime = clipStopTime;
        }

        public Recording Recording
        {
            get { return recording; }
        }

        public string RecordingId
        {
            get { return recording.RecordingId; }
        }

        public RecordingCategory RecordingCategory
        {
            get { return recording.RecordingCategory; }
        }

        public DateTime RecordingStartTime
        {
            get { return recording.StartTime; }
        }

        public DateTime RecordingStopTime
        {
            get { return recording.StopTime; }
        }

        public TimeSpan ClipLength
        {
            // For example, a start of 10:00:00 and a stop of 10:00:30 give 30 seconds.
            get { return ClipStopTime - ClipStartTime; }
        }

        public DateTime ClipStartTime{get;
            private set; }

        public DateTime ClipStopTime{get;
            private set; }
    }
}
