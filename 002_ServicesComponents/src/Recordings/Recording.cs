/*
 * Defines the value types of a recording search: what made a recording, the outcome of searching
 * one camera, a recording as an immutable value compared by all its fields, and a time interval
 * closed at both ends.
 */
namespace Services.Components.Recordings
{
    using System;

    using Telvonex.Vapix.Recordings;

    /// <summary>
    /// What made a recording, by the rule that recorded it.
    /// </summary>
    public enum RecordingCategory
    {
        Unknown,
        Continuous,
        Motion,
        Low
    }

    /// <summary>
    /// The outcome of searching one camera's recordings.
    /// </summary>
    public enum SearchResultType
    {
        None,
        Ok,
        NoContact,
        InvalidCredentials,
        VapixError,
        Canceled,
        Incapable
    }

    /// <summary>
    /// One recording found on a camera; equal when all values are equal.
    /// </summary>
    public class Recording : IEquatable<Recording>
    {
        /// <summary>
        /// Stores the values as given, with no checks, so a stop time before the start time or a
        /// null id is accepted.
        /// </summary>
        public Recording(string recordingId, string diskId, int width, int height, float frameRate, DateTime startTime, DateTime stopTime, RecordingCategory recordingCategory, RecordingStatus status, bool locked)
        {
            this.RecordingId = recordingId;
            this.DiskId = diskId;
            this.Width = width;
            this.Height = height;
            this.FrameRate = frameRate;
            this.StartTime = startTime;
            this.StopTime = stopTime;
            this.RecordingCategory = recordingCategory;
            this.Status = status;
            this.Locked = locked;
        }

        public string RecordingId { get; private set; }

        public string DiskId { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public float FrameRate { get; private set; }

        public DateTime StartTime { get; private set; }

        public DateTime StopTime { get; private set; }

        public RecordingCategory RecordingCategory { get; private set; }

        public RecordingStatus Status { get; private set; }

        public bool Locked { get; private set; }

        /// <summary>
        /// A copy that stops at the given time.
        /// </summary>
        public Recording WithStopTime(DateTime stopTime)
        {
            // Every other value is kept, so the copy equals the original only when the new stop
            // time matches the old one.
            return new Recording(this.RecordingId, this.DiskId, this.Width, this.Height, this.FrameRate, this.StartTime, stopTime, this.RecordingCategory, this.Status, this.Locked);
        }

        public bool Equals(Recording other)
        {
            // FrameRate is compared with float.Equals rather than ==, so two recordings whose rate
            // is NaN still count as equal.
            return other != null && other.RecordingId == this.RecordingId && other.DiskId == this.DiskId && other.Width == this.Width && other.Height == this.Height
                   && other.FrameRate.Equals(this.FrameRate) && other.StartTime == this.StartTime && other.StopTime == this.StopTime
                   && other.RecordingCategory == this.RecordingCategory && other.Status == this.Status && other.Locked == this.Locked;
        }

        /// <summary>
        /// The as cast gives null for any object that is not a Recording, and Equals(Recording)
        /// returns false for null.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as Recording);
        }

        public override int GetHashCode()
        {
            // Only the id, start and stop feed the hash. Each of them is also compared in Equals,
            // so equal recordings always hash alike. A null id hashes as the empty string.
            return (this.RecordingId ?? string.Empty).GetHashCode() ^ this.StartTime.GetHashCode() ^ this.StopTime.GetHashCode();
        }
    }

    /// <summary>
    /// A time interval from Start to End, both included.
    /// </summary>
    public class DateTimeInterval
    {
        public DateTimeInterval(DateTime start, DateTime end)
        {
            // start equal to end is allowed, which gives a single-instant interval. A reversed
            // pair fails the contract.
            Telvonex.Core.Contracts.Parameter.Requires(start <= end, "The interval must not end before it starts");
            this.Start = start;
            this.End = end;
        }

        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }

        public bool Contains(DateTime time)
        {
            // Both ends count. For 10:00 to 11:00, both 10:00 and 11:00 are contained, and
            // 11:00:01 is not.
            return time >= this.Start && time <= this.End;
        }

        public override string ToString()
        {
            // The round-trip "o" format keeps ticks and Kind, so the text shows exactly which
            // instants bound the interval.
            return this.Start.ToString("o") + " - " + this.End.ToString("o");
        }
    }
}
