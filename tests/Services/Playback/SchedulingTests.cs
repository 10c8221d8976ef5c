/*
 * Tests how recording searches become playback schedules. The first test feeds IScheduleAggregator
 * a pending search and then a finished one, and waits until both report Completed. It then checks
 * the merged timeline, the high-quality clips within a window, and the current clips after moving
 * to a position. The second test calls RecordingSplitter.TrimOverlappingRecordings directly on
 * recordings of two categories. Times are written as minutes after Ten, both when building
 * recordings and when formatting clips.
 */
namespace Tests.Services.Playback
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.Playback;
    using global::Services.Components.Playback.Scheduling;
    using global::Services.Components.Recordings;

    using Telvonex.Vapix.Recordings;

    using Xunit;

    public class SchedulingTests
    {
        /// <summary>
        /// A fixed UTC base, so every expected clip can be written as minutes from it.
        /// </summary>
        private static readonly DateTime Ten = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void OverlappingRecordingsBecomeClipsOfBestQualityLowestQualityAndHighestPriority()
        {
            var cameraId = CameraId.NewId();
            var interval = new DateTimeInterval(Ten.AddHours(-1), Ten.AddHours(1));
            // A is 1920-wide continuous over 0-30, B is 640-wide motion over 20-40, and C is a
            // 3-second 1920-wide continuous recording at 40.
            var recordings = new List<Recording>
            {
                Recording("A", 0, 30, 1920, RecordingCategory.Continuous),
                Recording("B", 20, 40, 640, RecordingCategory.Motion),
                Recording("C", 40, 40.05, 1920, RecordingCategory.Continuous)
            };
            var staleId = CameraId.NewId();
            var stale = new TaskCompletionSource<RecordingSearchResult>();
            using (var container = Container.Build())
            {
                var aggregator = container.Resolve<IScheduleAggregator>();
                var completed = 0;
                aggregator.SearchStatusUpdated += (s, e) => { if (e.SearchStatus == SearchStatus.Completed) Interlocked.Increment(ref completed); };

                // A search still running when the next one starts leaves the new schedules alone.
                aggregator.AddSearchTasks(new Dictionary<CameraId, Task<RecordingSearchResult>> { { staleId, stale.Task } }, interval);
                aggregator.AddSearchTasks(new Dictionary<CameraId, Task<RecordingSearchResult>> { { cameraId, Task.FromResult(new RecordingSearchResult(cameraId, interval, recordings)) } }, interval);
                stale.SetResult(new RecordingSearchResult(staleId, interval, recordings));

                // Both the stale and the fresh search must report Completed, yet only the fresh
                // one leaves a schedule.
                Assert.True(SpinWait.SpinUntil(() => completed == 2, 10000));
                Assert.Null(aggregator.TryGetSchedule(staleId));
                var schedule = aggregator.TryGetSchedule(cameraId);
                // On the timeline B takes over from 20 although it is lower quality, and C gives
                // no clip of its own.
                Assert.Equal(new[] { "A 0-20", "B 20-40" }, schedule.TimelineClips.Select(Format));
                // For 25-35 the 1920-wide A serves until it ends at 30, and the 640-wide B fills
                // the rest.
                Assert.Equal(new[] { "A 25-30", "B 30-35" }, schedule.GetHighRecordingsWithinInterval(new DateTimeInterval(Ten.AddMinutes(25), Ten.AddMinutes(35))).Select(Format));
                schedule.MoveToPosition(Ten.AddMinutes(25));
                // At minute 25 the current clip is A and the low-quality clip is B, both cut to
                // 20-30.
                Assert.Equal(new[] { "A 20-30", "B 20-30" }, new[] { Format(schedule.CurrentRecordingClip), Format(schedule.CurrentLowQualityClip) });
                schedule.MoveNext();
                // One step on from there is already the end.
                Assert.True(schedule.IsAtEnd);
            }
        }

        [Fact]
        public void RecordingsOfOneKindAreTrimmedWhereTheNextStartsAndNearDuplicatesDropped()
        {
            var trimmed = RecordingSplitter.TrimOverlappingRecordings(new[]
            {
                Recording("A", 0, 30, 1920, RecordingCategory.Continuous),
                Recording("A again", 0.001, 30.001, 1920, RecordingCategory.Continuous),
                Recording("B", 20, 40, 1920, RecordingCategory.Continuous),
                Recording("M", 25, 35, 1920, RecordingCategory.Motion)
            });

            // "A again" starts 0.06 seconds after A and is dropped, B cuts A off at 20, and the
            // motion recording M keeps its full span.
            Assert.Equal(new[] { "A 0-20", "B 20-40", "M 25-35" }, trimmed.Select(r => Format(new RecordingClip(r, r.StartTime, r.StopTime))));
        }

        private static Recording Recording(string id, double startMinute, double stopMinute, int width, RecordingCategory category)
        {
            // Height is width * 9 / 16, so 1920 gives 1080 and 640 gives 360.
            return new Recording(id, "SD_DISK", width, width * 9 / 16, 30, Ten.AddMinutes(startMinute), Ten.AddMinutes(stopMinute), category, RecordingStatus.Completed, false);
        }

        private static string Format(RecordingClip clip)
        {
            // For A over 0-20 this gives "A 0-20"; fractional minutes print with decimals.
            return clip.RecordingId + " " + (clip.ClipStartTime - Ten).TotalMinutes + "-" + (clip.ClipStopTime - Ten).TotalMinutes;
        }
    }
}
