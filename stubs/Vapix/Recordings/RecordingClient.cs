// Stand-in for the camera API's recording list (Telvonex.Vapix.Recordings), over the simulated
// cameras' recordings.
namespace Telvonex.Vapix.Recordings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>State of a recording.</summary>
    public enum RecordingStatus
    {
        Unknown,
        Recording,
        Completed
    }

    /// <summary>
    ///     The video of a recording: size and frame rate as "numerator:denominator".
    /// </summary>
    public class VideoInfo
    {
        public VideoInfo(int width, int height, string frameRate)
        {
            this.Width = width;
            this.Height = height;
            this.FrameRate = frameRate;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public string FrameRate { get; private set; }
    }

    /// <summary>
    ///     One recording on a camera disk.
    /// </summary>
    public class VapixRecording
    {
        public VapixRecording(string recordingId, string diskId, string eventId, int videoSourceIndex, DateTime? startTime, DateTimeOffset? startTimeLocal, DateTime? stopTime, RecordingStatus status, bool locked, VideoInfo videoInfo)
        {
            this.RecordingId = recordingId;
            this.DiskId = diskId;
            this.EventId = eventId;
            this.VideoSourceIndex = videoSourceIndex;
            this.StartTime = startTime;
            this.StartTimeLocal = startTimeLocal;
            this.StopTime = stopTime;
            this.Status = status;
            this.Locked = locked;
            this.VideoInfo = videoInfo;
        }

        public string RecordingId { get; private set; }

        public string DiskId { get; private set; }

        /// <summary>Gets the name of the rule that recorded it.</summary>
        public string EventId { get; private set; }

        public int VideoSourceIndex { get; private set; }

        public DateTime? StartTime { get; private set; }

        public DateTimeOffset? StartTimeLocal { get; private set; }

        /// <summary>Gets the stop time, null while recording.</summary>
        public DateTime? StopTime { get; private set; }

        public RecordingStatus Status { get; private set; }

        public bool Locked { get; private set; }

        public VideoInfo VideoInfo { get; private set; }
    }

    /// <summary>
    ///     What a recording search asks for.
    /// </summary>
    public class SearchOptions
    {
        public SearchOptions(DateTime? startTime, DateTime? stopTime, string diskId = null, int? maxNumberOfResults = null, string eventId = null, bool sortAscending = false)
        {
            this.StartTime = startTime;
            this.StopTime = stopTime;
            this.DiskId = diskId;
            this.MaxNumberOfResults = maxNumberOfResults;
            this.EventId = eventId;
            this.SortAscending = sortAscending;
        }

        public DateTime? StartTime { get; private set; }

        public DateTime? StopTime { get; private set; }

        public string DiskId { get; private set; }

        public int? MaxNumberOfResults { get; private set; }

        public string EventId { get; private set; }

        /// <summary>Gets whether the oldest come first (else the newest).</summary>
        public bool SortAscending { get; private set; }
    }

    /// <summary>
    ///     Searches a camera's recordings.
    /// </summary>
    public interface IRecordingClient
    {
        /// <summary>Lists the video source's recordings that overlap the options' interval.</summary>
        Task<IEnumerable<VapixRecording>> ListRecordingsAsync(VapixVideoSource videoSource, SearchOptions options, CancellationToken ct);
    }

    /// <summary>
    ///     The recording search over the simulated cameras.
    /// </summary>
    public class RecordingClient : IRecordingClient
    {
        public Task<IEnumerable<VapixRecording>> ListRecordingsAsync(VapixVideoSource videoSource, SearchOptions options, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var found = SimulatedCameras.Connect(videoSource).GetRecordings()
                        .Where(r => r.VideoSourceIndex == videoSource.VideoSourceIndex)
                        .Where(r => options.DiskId == null || r.DiskId == options.DiskId)
                        .Where(r => options.EventId == null || r.EventId == options.EventId)
                        .Where(r => options.StopTime == null || r.StartTime < options.StopTime)
                        .Where(r => options.StartTime == null || r.StopTime == null || r.StopTime > options.StartTime);
                    found = options.SortAscending ? found.OrderBy(r => r.StartTime) : found.OrderByDescending(r => r.StartTime);
                    return (options.MaxNumberOfResults.HasValue ? found.Take(options.MaxNumberOfResults.Value) : found).ToList().AsEnumerable();
                },
                ct);
        }
    }
}
