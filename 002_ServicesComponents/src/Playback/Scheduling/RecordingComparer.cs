/*
 * Ranks recordings by picture quality and by category priority. Quality is compared by pixel area
 * first and then by frame rate. When two recordings tie on quality, the selectors fall back to
 * category priority, where the smaller number wins. The public selectors fold a sequence pairwise
 * with Aggregate, so an empty sequence throws InvalidOperationException, and on a full tie the
 * earlier element is kept.
 */
using Telvonex.Core.Contracts;
using Services.Components.Recordings;
using System.Collections.Generic;
using System.Linq;

namespace Services.Components.Playback.Scheduling
{
    public static class RecordingComparer
    {
        public static bool AreRecordingsOfEqualQuality(Recording x, Recording y)
        {
            return CompareQuality(x, y) == 0;
        }

        public static Recording GetHighestQualityRecording(IEnumerable<Recording> recordings)
        {
            // Aggregate carries the winner of each pair forward, and a single recording is
            // returned as is without being compared.
            return recordings.Aggregate(GetHighestQualityRecording);
        }

        public static Recording GetLowestQualityRecording(IEnumerable<Recording> recordings)
        {
            return recordings.Aggregate(GetLowestQualityRecording);
        }

        public static Recording GetHighestPriorityRecording(IEnumerable<Recording> recordings)
        {
            return recordings.Aggregate(GetHighestPriorityRecording);
        }

        private static Recording GetHighestQualityRecording(Recording x, Recording y)
        {
            Parameter.RequiresNotNull(x);
            Parameter.RequiresNotNull(y);

            int result = CompareQuality(x, y);
            // Equal quality, such as two 1280x720 recordings at the same frame rate, is settled by
            // category rather than by argument order.
            if (result == 0) return GetHighestPriorityRecording(x, y);
            return result >= 0 ? x : y;
        }

        private static Recording GetLowestQualityRecording(Recording x, Recording y)
        {
            Parameter.RequiresNotNull(x);
            Parameter.RequiresNotNull(y);

            int result = CompareQuality(x, y);
            if (result == 0) return GetHighestPriorityRecording(x, y);
            return result <= 0 ? x : y;
        }

        private static Recording GetHighestPriorityRecording(Recording x, Recording y)
        {
            // The smaller priority number wins and ties keep x, so Motion (1) beats Continuous
            // (2), which beats Low (3).
            return ComparePriority(x, y) <= 0 ? x : y;
        }

        private static int CompareQuality(Recording x, Recording y)
        {
            Parameter.RequiresNotNull(x);
            Parameter.RequiresNotNull(y);

            // Example: 1920x1080 gives 2073600 and 1280x720 gives 921600, so the first ranks
            // higher whatever the frame rates are.
            int size1 = x.Height * x.Width;
            int size2 = y.Height * y.Width;
            if (size1 == size2) return x.FrameRate.CompareTo(y.FrameRate);
            return size1.CompareTo(size2);
        }

        private static int ComparePriority(Recording x, Recording y)
        {
            Parameter.RequiresNotNull(x);
            Parameter.RequiresNotNull(y);

            return GetPriority(x).CompareTo(GetPriority(y));
        }

        private static int GetPriority(Recording recording)
        {
            switch (recording.RecordingCategory)
            {
                case RecordingCategory.Motion:
                    return 1;
                case RecordingCategory.Continuous:
                    return 2;
                case RecordingCategory.Low:
                    return 3;
                default:
                    // Any other category gets 0 and so wins every priority comparison.
                    return 0;
            }
        }
    }
}
