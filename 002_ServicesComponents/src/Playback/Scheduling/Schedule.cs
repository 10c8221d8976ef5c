/*
 * Moves a cursor through the scheduled clips for one camera and search interval. A single index
 * selects both the current recording clip and the current low-quality clip, so those two lists
 * must stay in step. Timeline clips are merged once at construction and do not follow the cursor.
 * Every move clears IsPlayingCurrentRecording, and clip ranges include their start but not their
 * stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvonex.Core.Contracts;
using Services.Components.Cameras;
using Services.Components.Recordings;

namespace Services.Components.Playback.Scheduling
{
    internal class Schedule : ISchedule
    {
        private readonly IList<RecordingClip> recordingClips;
        private readonly IList<RecordingClip> lowQualityClips;
        /// <summary>
        /// MoveNext and MovePrevious do not bound this index. Callers check IsAtEnd or
        /// IsAtBeginning first, because an index outside the lists makes the Current properties
        /// throw.
        /// </summary>
        private int currentRecordingIndex;

        public Schedule(ScheduledRecordingClips scheduledRecordings)
        {
            Parameter.RequiresNotNull(scheduledRecordings);

            CameraId = scheduledRecordings.CameraId;
            SearchInterval = scheduledRecordings.SearchInterval;
            recordingClips = scheduledRecordings.RecordingClips.ToList();
            lowQualityClips = scheduledRecordings.LowQualityClips.ToList();
            TimelineClips = RecordingSplitter.JoinRecordingClipsForTimeline(scheduledRecordings.TimelineClips).ToList();
        }

        public CameraId CameraId { get; private set; }
        public DateTimeInterval SearchInterval { get; private set; }
        public IList<RecordingClip> TimelineClips { get; private set; }

        public bool IsAtBeginning
        {
            get { return currentRecordingIndex == 0; }
        }

        public bool IsAtEnd
        {
            get { return currentRecordingIndex + 1 == recordingClips.Count; }
        }

        public RecordingClip CurrentRecordingClip
        {
            get { return recordingClips[currentRecordingIndex]; }
        }

        public RecordingClip CurrentLowQualityClip
        {
            get { return lowQualityClips[currentRecordingIndex]; }
        } 

        public DateTime CurrentScheduledStartTime
        {
            get { return CurrentRecordingClip.ClipStartTime; }
        }

        public DateTime CurrentScheduledStopTime
        {
            get { return CurrentRecordingClip.ClipStopTime; }
        }

        public bool IsPlayingCurrentRecording { get; set; }

        public void MoveToPosition(DateTime position)
        {
            // Seeking backwards restarts from the first clip, while forward seeks continue from
            // the current one. Example: with clips 10:00–10:05 and 10:10–10:15, position 10:07
            // stops on the second clip, which does not contain it. A position past all clips stops
            // on the last clip.
            if (position < CurrentRecordingClip.ClipStartTime) Reset();
            while (CurrentRecordingClip.ClipStopTime <= position && !IsAtEnd)
            {
                MoveNext();
            }
        }

        public void MoveNext()
        {
            IsPlayingCurrentRecording = false;
            currentRecordingIndex++;
        }

        public void MovePrevious()
        {
            IsPlayingCurrentRecording = false;
            currentRecordingIndex--;
        }

        public void Reset()
        {
            IsPlayingCurrentRecording = false;
            currentRecordingIndex = 0;
        }

        public bool IsPositionWithinCurrentRecording(DateTime position)
        {
            return CurrentRecordingClip.ClipStartTime <= position && position < CurrentRecordingClip.ClipStopTime;
        }

        public bool IsPositionWithinAnyRecording(DateTime position)
        {
            // Unlike IsPositionWithinCurrentRecording, this checks every clip regardless of where
            // the cursor is.
            return recordingClips.Any(recording => recording.ClipStartTime <= position && position < recording.ClipStopTime);
        }

        public IEnumerable<RecordingClip> GetHighRecordingsWithinInterval(DateTimeInterval interval)
        {
            IList<RecordingClip> recordings =
                recordingClips.Where(recording => recording.ClipStartTime < interval.End && recording.ClipStopTime > interval.Start).ToList();

            // Only the first and last matches in list order are clamped to the interval. With a
            // single match, the same slot is clamped at both ends. Example: interval 10:02–10:12
            // over clips 10:00–10:05 and 10:10–10:15 gives 10:02–10:05 and 10:10–10:12.
            if (recordings.Any())
            {
                RecordingClip firstRecording = recordings.First();
                if (firstRecording.ClipStartTime < interval.Start)
                    recordings[0] = new RecordingClip(firstRecording.Recording, interval.Start, firstRecording.ClipStopTime);

                RecordingClip lastRecording = recordings.Last();
                if (lastRecording.ClipStopTime > interval.End)
                    recordings[recordings.Count - 1] = new RecordingClip(lastRecording.Recording, lastRecording.ClipStartTime, interval.End);
            }
            return recordings;
        }
    }
}
