/*
 * Turns recordings into playback clips and tidies the clip lists. Recordings are clipped to the
 * search interval and split at given times. Near-identical recordings are dropped, and a recording
 * overlapped by an equal one is shortened. Short clips at the edge of a run are removed together
 * with their low-quality and timeline counterparts, and contiguous clips of one recording are
 * merged for the timeline. Quality matching for both trims comes from RecordingComparer.
 */
using Telvonex.Core.Contracts;
using Services.Components.Recordings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Services.Components.Playback.Scheduling
{
    public static class RecordingSplitter
    {
        private static readonly TimeSpan ShortClipLengthLimit = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Both the start and the stop must differ by strictly less than this for two recordings to
        /// count as the same.
        /// </summary>
        private static readonly TimeSpan RecordingEqualityThreshold = TimeSpan.FromMilliseconds(300);

        public static IEnumerable<RecordingClip> GetClipsFromRecording(
            Recording recording,
            IEnumerable<DateTime> startStopTimes,
            DateTimeInterval searchInterval)
        {
            Parameter.RequiresNotNull(recording);
            Parameter.RequiresNotNull(startStopTimes);
            // At least one time is required, even though none of them needs to fall inside the
            // interval.
            Parameter.Requires(startStopTimes.Any());
            Parameter.RequiresNotNull(searchInterval);

            List<RecordingClip> resultList = new List<RecordingClip>();
            DateTime startTime = Compare.Max(recording.StartTime, searchInterval.Start);
            DateTime endTime = Compare.Min(recording.StopTime, searchInterval.End);

            if (startTime < endTime)
            {
                // Only times strictly inside the clamped range split it, so no zero-length clip
                // forms at either end. If the recording and the interval do not overlap, the
                // result is empty. Example: recording 10:00–10:30, interval 10:05–10:20 and times
                // 10:10 and 10:25 give 10:05–10:10 and 10:10–10:20.
                IEnumerable<DateTime> startStopTimesInInterval = startStopTimes.Where(
                    startStopTime => startStopTime > startTime && startStopTime < endTime);

                DateTime currentClipStart = startTime;
                DateTime currentClipStop;
                // Times are used in enumeration order. Each one stops a clip and starts the next.
                foreach (DateTime startStopTime in startStopTimesInInterval)
                {
                    currentClipStop = startStopTime;
                    resultList.Add(new RecordingClip(recording, currentClipStart, currentClipStop));
                    currentClipStart = currentClipStop;
                }

                resultList.Add(new RecordingClip(recording, currentClipStart, endTime));
            }

            return resultList;
        }

        public static IEnumerable<Recording> TrimOverlappingRecordings(IEnumerable<Recording> recordings)
        {
            Parameter.RequiresNotNull(recordings);

            // Of each near-equal group, the first recording enumerated is kept.
            IEnumerable<Recording> trimmedAlmostEqualRecordings = TrimAlmostPerfectlyOverlappingRecordings(recordings);
            IEnumerable<Recording> sortedRecordings = trimmedAlmostEqualRecordings.OrderBy(recording => recording.StartTime);
            List<Recording> trimmedRecordings = new List<Recording>();
            foreach (Recording recording in sortedRecordings)
            {
                // sortedRecordings is a deferred query over the untrimmed recordings, so each
                // lookup re-sorts them and sees original stop times rather than earlier trims.
                // Example: equal A 10:00–10:10 and B 10:05–10:15 give A 10:00–10:05 and leave B
                // unchanged.
                Recording earliestOverlappingRecording = GetEarliestOverlappingRecording(sortedRecordings, recording);
                trimmedRecordings.Add(earliestOverlappingRecording == null ? recording : recording.WithStopTime(earliestOverlappingRecording.StartTime));
            }

            return trimmedRecordings;
        }

        public static ScheduledRecordingClips TrimRecordingClips(ScheduledRecordingClips scheduledRecordingClips)
        {
            Parameter.RequiresNotNull(scheduledRecordingClips);
            Parameter.Requires(scheduledRecordingClips.RecordingClips.Any());
            Parameter.Requires(scheduledRecordingClips.LowQualityClips.Any());
            Parameter.Requires(scheduledRecordingClips.TimelineClips.Any());

            List<RecordingClip> recordingClips = new List<RecordingClip>(scheduledRecordingClips.RecordingClips);
            List<RecordingClip> lowQualityClips = new List<RecordingClip>(scheduledRecordingClips.LowQualityClips);
            List<RecordingClip> timelineClips = new List<RecordingClip>(scheduledRecordingClips.TimelineClips);

            // FindShortClips returns a list, so removing from recordingClips inside the loop does
            // not disturb the enumeration.
            IEnumerable<RecordingClip> shortClips = FindShortClips(recordingClips);
            foreach (RecordingClip shortClip in shortClips)
            {
                // First throws if no low-quality clip starts at the same time. The short clip is
                // removed only when its low-quality counterpart comes from the same recording. Its
                // low-quality and timeline clips are removed with it, so all three lists lose the
                // same time slot.
                RecordingClip lowQualityClip = lowQualityClips.First(lowClip => lowClip.ClipStartTime == shortClip.ClipStartTime);
                if (lowQualityClip.RecordingId == shortClip.RecordingId)
                {
                    RecordingClip matchingTimelineClip = timelineClips.First(timelineClip => timelineClip.ClipStartTime == shortClip.ClipStartTime);

                    recordingClips.Remove(shortClip);
                    lowQualityClips.Remove(lowQualityClip);
                    timelineClips.Remove(matchingTimelineClip);
                }
            }

            return new ScheduledRecordingClips(scheduledRecordingClips.CameraId, scheduledRecordingClips.SearchInterval, recordingClips, lowQualityClips, timelineClips);
        }

        private static IEnumerable<RecordingClip> FindShortClips(IList<RecordingClip> clips)
        {
            // The ^ keeps clips under 10 seconds for which exactly one neighbor check holds: a
            // clip starting at its stop, or a clip stopping at its start. A lone short clip, or
            // one with neighbors on both sides, is left alone.
            return clips.Where(clip => clip.ClipLength < ShortClipLengthLimit && clips.Contains(nextClip => nextClip.ClipStartTime == clip.ClipStopTime) ^ clips.Contains(previousClip => previousClip.ClipStopTime == clip.ClipStartTime)).ToList();
        }

        public static IEnumerable<RecordingClip> JoinRecordingClipsForTimeline(IEnumerable<RecordingClip> recordingClips)
        {
            Parameter.RequiresNotNull(recordingClips);
            Parameter.Requires(recordingClips.Any());

            IList<RecordingClip> currentRecordingClips = recordingClips.ToList();
            IList<RecordingClip> joinedRecordingClips = new List<RecordingClip>();

            // Each merged clip is written back into slot i, so a run keeps growing and is added
            // only when the next clip breaks it. Example: A 10:00–10:05, A 10:05–10:10 and B
            // 10:10–10:20 give A 10:00–10:10 and B 10:10–10:20.
            for (int i = 1; i < currentRecordingClips.Count; i++)
            {
                RecordingClip previousRecording = currentRecordingClips[i - 1];
                RecordingClip currentRecording = currentRecordingClips[i];

                bool recordingsAreConsecutive = currentRecording.ClipStartTime.Equals(previousRecording.ClipStopTime) &&
                                                currentRecording.Recording.Equals(previousRecording.Recording);
                if (recordingsAreConsecutive)
                {
                    currentRecordingClips[i] = new RecordingClip(previousRecording.Recording, previousRecording.ClipStartTime, currentRecording.ClipStopTime);
                }
                else
                {
                    joinedRecordingClips.Add(previousRecording);
                }
            }

            // The last slot still holds a clip that has not been added. With one input clip the
            // loop does not run, and that clip is returned unchanged.
            joinedRecordingClips.Add(currentRecordingClips.Last());

            return joinedRecordingClips;
        }

        private static IEnumerable<Recording> TrimAlmostPerfectlyOverlappingRecordings(IEnumerable<Recording> recordings)
        {
            List<Recording> trimmedAlmostEqualRecordings = new List<Recording>();
            foreach (Recording recording in recordings)
            {
                // A recording is compared only with those already kept. Example: B, starting 200
                // ms after A and stopping 100 ms before it, with equal quality and category, is
                // dropped.
                if (!trimmedAlmostEqualRecordings.Any(r => r.IsAlmostPerfectlyOverlappingWith(recording)))
                    trimmedAlmostEqualRecordings.Add(recording);
            }
            return trimmedAlmostEqualRecordings;
        }

        private static Recording GetEarliestOverlappingRecording(IEnumerable<Recording> sortedRecordings, Recording recording)
        {
            // Another recording qualifies only if it starts strictly inside this one and stops
            // after it, so contained recordings and same-start recordings do not count. Because
            // the input is sorted, the earliest start wins.
            return sortedRecordings.FirstOrDefault(otherRecording =>
                otherRecording.StartTime > recording.StartTime &&
                otherRecording.StartTime < recording.StopTime &&
                otherRecording.StopTime > recording.StopTime &&
                RecordingComparer.AreRecordingsOfEqualQuality(recording, otherRecording) &&
                otherRecording.RecordingCategory == recording.RecordingCategory);
        }

        private static bool IsAlmostPerfectlyOverlappingWith(this Recording source, Recording other)
        {
            TimeSpan timeDifferenceWhenStarting = source.StartTime - other.StartTime;
            TimeSpan timeDifferenceWhenStopped = source.StopTime - other.StopTime;

            // Duration gives the absolute difference, so the order of source and other does not
            // matter.
            return timeDifferenceWhenStarting.Duration() < RecordingEqualityThreshold &&
                   timeDifferenceWhenStopped.Duration() < RecordingEqualityThreshold &&
                   source.RecordingCategory == other.RecordingCategory &&
                   RecordingComparer.AreRecordingsOfEqualQuality(source, other);
        }
    }
}
