/*
 * Orders clips by start time and picks, from a group of clips, the clips for three roles. Clips
 * with equal start times are ordered by an ordinal comparison of recording ids. The picks are the
 * clips whose recordings RecordingComparer ranks as highest quality, lowest quality and highest
 * priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telvonex.Core.Contracts;

using Services.Components.Recordings;

namespace Services.Components.Playback.Scheduling
{
    public class RecordingClipComparer : IRecordingClipComparer, IComparer<RecordingClip>
    {
        public int Compare(RecordingClip x, RecordingClip y)
        {
            Parameter.RequiresNotNull(x, "x");
            Parameter.RequiresNotNull(y, "y");

            int result = x.ClipStartTime.CompareTo(y.ClipStartTime);

            if (result != 0) return result;

            // Two clips with the same start and the same recording id compare as 0, so a SortedSet
            // using this comparer keeps only the first one added.
            result = String.Compare(x.Recording.RecordingId, y.Recording.RecordingId, StringComparison.Ordinal);

            return result;
        }

        public static ClipsToBeScheduled GetClipsToBeScheduled(IEnumerable<RecordingClip> clips)
        {
            Parameter.RequiresNotNull(clips);
            Parameter.Requires(clips.Any());

            var recordings = clips.Select(clip => clip.Recording).ToList();

            Recording highestQualityRecording = RecordingComparer.GetHighestQualityRecording(recordings);
            Recording lowestQualityRecording = RecordingComparer.GetLowestQualityRecording(recordings);
            Recording highestPriorityRecording = RecordingComparer.GetHighestPriorityRecording(recordings);

            // Each First takes the earliest clip in enumeration order whose recording matches with
            // ==. One clip can fill more than one of the three slots.
            return new ClipsToBeScheduled(clips.First(clip => clip.Recording == highestQualityRecording),
                                          clips.First(clip => clip.Recording == lowestQualityRecording),
                                          clips.First(clip => clip.Recording == highestPriorityRecording));
        }
    }
}
