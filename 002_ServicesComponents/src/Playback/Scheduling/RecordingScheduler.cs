/*
 * Turns one camera's found recordings into three clip lists: highest quality, lowest quality and
 * highest priority. The start and stop times of all recordings become shared boundaries.
 * RecordingSplitter cuts each recording into clips using those boundaries and the search interval,
 * and the clips are collected in a SortedSet ordered by the injected comparer. ScheduleRecordings
 * then keeps taking the group of clips that share the earliest remaining start and lets
 * RecordingClipComparer choose one clip per list. It removes that group each time, so each list
 * gets one clip for each distinct start, in ascending order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

using Services.Components.Cameras;
using Services.Components.Recordings;

namespace Services.Components.Playback.Scheduling
{
    public class RecordingScheduler : IRecordingScheduler
    {
        private readonly IRecordingClipComparer recordingClipComparer;

        public RecordingScheduler(IRecordingClipComparer recordingClipComparer)
        {
            this.recordingClipComparer = recordingClipComparer;
        }

        public ScheduledRecordingClips ScheduleRecordings(CameraId cameraId, IEnumerable<Recording> recordings, DateTimeInterval searchInterval)
        {
            Parameter.RequiresNotNull(recordings);
            Parameter.RequiresNotNull(searchInterval);

            SortedSet<RecordingClip> clipsToSchedule = GetClipsToSchedule(recordings, searchInterval);

            var highestQualityClips = new List<RecordingClip>();
            var lowestQualityClips = new List<RecordingClip>();
            var highestPriorityClips = new List<RecordingClip>();

            // If there are no recordings, the set is empty, the loop never runs, and all three
            // lists come back empty.
            while (clipsToSchedule.Any())
            {
                // The set is sorted by start first, so First() has the earliest start, and the
                // group is every clip with exactly that start.
                var simultaneousClips = clipsToSchedule.Where(clip => clip.ClipStartTime == clipsToSchedule.First().ClipStartTime).ToList();
                var clipsToBeScheduled = RecordingClipComparer.GetClipsToBeScheduled(simultaneousClips);

                highestQualityClips.Add(clipsToBeScheduled.HighestQualityClip);
                lowestQualityClips.Add(clipsToBeScheduled.LowestQualityClip);
                highestPriorityClips.Add(clipsToBeScheduled.HighestPriorityClip);

                // The whole group is removed on each pass, so the set shrinks and the loop ends.
                foreach (var clip in simultaneousClips)
                    clipsToSchedule.Remove(clip);
            }

            return new ScheduledRecordingClips(cameraId, searchInterval, highestQualityClips, lowestQualityClips, highestPriorityClips);
        }

        private SortedSet<RecordingClip> GetClipsToSchedule(IEnumerable<Recording> recordings, DateTimeInterval searchInterval)
        {
            // Clips the comparer treats as equal (same start and same recording id) are added only
            // once; Add ignores later duplicates.
            SortedSet<RecordingClip> clipsToSchedule = new SortedSet<RecordingClip>(recordingClipComparer);

            // For example, recordings from 10:00 to 10:10 and from 10:05 to 10:15 give the
            // boundaries 10:00, 10:05, 10:10, 10:15. A time shared by several recordings appears
            // once because of Distinct.
            var boundaries = recordings
                .Select(recording => recording.StartTime)
                .Concat(recordings.Select(recording => recording.StopTime))
                .Distinct()
                .OrderBy(dateTime => dateTime.Ticks)
                .ToList();


            Log.Debug("Scheduling recordings in interval {0} - {1}", FormatDateTime(searchInterval.Start), FormatDateTime(searchInterval.End));
            foreach (var recording in recordings)
            {
                // Split recordings that interleave with others
                var list = RecordingSplitter.GetClipsFromRecording(recording, boundaries, searchInterval);

                foreach (var item in list)
                    clipsToSchedule.Add(item);
            }

            return clipsToSchedule;
        }

        private static string FormatDateTime(DateTime dateTime)
        {
            // The Kind is logged as well, because Local, Utc and Unspecified values with the same
            // digits would otherwise look the same in the log.
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} ({1})", dateTime, dateTime.Kind);
        }
    }
}
