// Stand-in for the media streaming SDK's frame filters (Telvonex.MediaStreaming): the links of a
// filter chain, each passing frames on to its Output, doing on the simulated cameras' frames what
// the SDK's filters do.
namespace Telvonex.MediaStreaming
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing.Drawing2D;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    ///     A link of a filter chain that frames are written to.
    /// </summary>
    public interface IMediaFrameWriteFilter
    {
        void Start();

        void Stop();

        void Write(MediaFrame mediaFrame);
    }

    /// <summary>
    ///     A filter with one output, set once before the chain starts.
    /// </summary>
    public abstract class MediaFrameFilter : IMediaFrameWriteFilter
    {
        private IMediaFrameWriteFilter output;

        public IMediaFrameWriteFilter Output
        {
            get
            {
                return this.output;
            }

            set
            {
                if (this.output != null)
                {
                    throw new InvalidOperationException("Output filter already set.");
                }

                this.output = value;
            }
        }

        public virtual void Start()
        {
            if (this.output == null)
            {
                throw new InvalidOperationException("Missing output filter.");
            }

            this.output.Start();
        }

        public virtual void Stop()
        {
            this.output.Stop();
        }

        public abstract void Write(MediaFrame mediaFrame);
    }

    /// <summary>
    ///     Takes the video information frames out of the stream and tells of each.
    /// </summary>
    public class VideoInfoDiscardWriter : MediaFrameFilter
    {
        public event EventHandler<VideoInfoEventArgs> VideoInfoDiscarded;

        public override void Write(MediaFrame mediaFrame)
        {
            if (mediaFrame.MajorFormat != MajorFormat.VideoInfo)
            {
                this.Output.Write(mediaFrame);
                return;
            }

            var data = mediaFrame.GetData();
            var e = Enumerable.Range(0, 6).Select(i => BitConverter.ToSingle(data, i * 4)).ToArray();
            this.VideoInfoDiscarded?.Invoke(this, new VideoInfoEventArgs(new VideoInfo(new Matrix(e[0], e[1], e[2], e[3], e[4], e[5]))));
        }
    }

    /// <summary>
    ///     Ends the stream with an end-of-stream frame when the chain stops.
    /// </summary>
    public class EndOfStreamFrameWriter : MediaFrameFilter
    {
        private DateTime latestTime;

        public override void Write(MediaFrame mediaFrame)
        {
            this.latestTime = mediaFrame.StartTime;
            this.Output.Write(mediaFrame);
        }

        public override void Stop()
        {
            this.Output.Write(new MediaFrame(MajorFormat.EndOfStream, this.latestTime, true, new byte[0]));
            base.Stop();
        }
    }

    /// <summary>
    ///     Puts a stream information frame before the first frame: the duration, the position it
    ///     starts at, the rate and the buffer a player should keep, as "name=ticks;..." text. A
    ///     live stream has no duration or position.
    /// </summary>
    public class StreamInfoWriter : MediaFrameFilter
    {
        private readonly string info;
        private bool written;

        public StreamInfoWriter()
            : this(TimeSpan.Zero, TimeSpan.Zero, 1, TimeSpan.Zero)
        {
        }

        public StreamInfoWriter(TimeSpan duration, TimeSpan initialPosition, double rate, TimeSpan bufferSize)
        {
            this.info = string.Format(CultureInfo.InvariantCulture, "duration={0};position={1};rate={2};buffer={3}", duration.Ticks, initialPosition.Ticks, rate, bufferSize.Ticks);
        }

        public override void Start()
        {
            this.written = false;
            base.Start();
        }

        public override void Write(MediaFrame mediaFrame)
        {
            if (!this.written)
            {
                this.written = true;
                this.Output.Write(new MediaFrame(MajorFormat.StreamInfo, mediaFrame.StartTime, true, Encoding.ASCII.GetBytes(this.info)));
            }

            this.Output.Write(mediaFrame);
        }
    }

    /// <summary>
    ///     Hands the frames on from a thread of its own, holding at most the given number; one more
    ///     is an overrun.
    /// </summary>
    public class AsynchronousFrameBuffer : MediaFrameFilter
    {
        private readonly int maxNumberOfFrames;
        private BlockingCollection<MediaFrame> frames;
        private Task writer;

        public AsynchronousFrameBuffer(int maxNumberOfFrames)
        {
            this.maxNumberOfFrames = maxNumberOfFrames;
        }

        public override void Start()
        {
            base.Start();
            this.frames = new BlockingCollection<MediaFrame>(this.maxNumberOfFrames);
            this.writer = Task.Factory.StartNew(
                () =>
                {
                    foreach (var frame in this.frames.GetConsumingEnumerable())
                    {
                        this.Output.Write(frame);
                    }
                },
                TaskCreationOptions.LongRunning);
        }

        public override void Write(MediaFrame mediaFrame)
        {
            if (this.writer.IsFaulted)
            {
                throw this.writer.Exception.InnerException;
            }

            if (!this.frames.TryAdd(mediaFrame))
            {
                throw new MediaException("Frame buffer overrun: {0} frames waiting.", this.maxNumberOfFrames);
            }
        }

        public override void Stop()
        {
            this.frames.CompleteAdding();
            try
            {
                this.writer.Wait();
            }
            catch (AggregateException e)
            {
                base.Stop();
                throw e.InnerException;
            }

            base.Stop();
        }
    }

    /// <summary>
    ///     Marks the frames before the asked start time as pre-roll: decoded, not shown.
    /// </summary>
    public class FramePreRoller : MediaFrameFilter
    {
        private readonly DateTime startTime;

        public FramePreRoller(DateTime startTime)
        {
            this.startTime = startTime;
        }

        public override void Write(MediaFrame mediaFrame)
        {
            var isContent = mediaFrame.MajorFormat == MajorFormat.Video || mediaFrame.MajorFormat == MajorFormat.Audio;
            mediaFrame.IsPreroll = isContent && mediaFrame.StartTime < this.startTime;
            this.Output.Write(mediaFrame);
        }
    }

    /// <summary>
    ///     Warns when the first video frame lies further than the threshold from the asked start.
    /// </summary>
    public class MediaStartTimeVerifier : MediaFrameFilter
    {
        private readonly DateTime startTime;
        private readonly TimeSpan warnThreshold;
        private bool verified;

        public MediaStartTimeVerifier(DateTime startTime, TimeSpan warnThreshold)
        {
            this.startTime = startTime;
            this.warnThreshold = warnThreshold;
        }

        public override void Start()
        {
            this.verified = false;
            base.Start();
        }

        public override void Write(MediaFrame mediaFrame)
        {
            if (!this.verified && mediaFrame.MajorFormat == MajorFormat.Video)
            {
                this.verified = true;
                if ((mediaFrame.StartTime - this.startTime).Duration() > this.warnThreshold)
                {
                    Trace.TraceWarning("First frame at {0:O}, asked start {1:O}.", mediaFrame.StartTime, this.startTime);
                }
            }

            this.Output.Write(mediaFrame);
        }
    }

    /// <summary>
    ///     Orders the video and audio frames by time when the stream has both; a queue longer than
    ///     the maximum is handed on unordered.
    /// </summary>
    public class VideoAudioInterleaver : MediaFrameFilter
    {
        private readonly int maxQueueLength;
        private readonly Queue<MediaFrame> video = new Queue<MediaFrame>();
        private readonly Queue<MediaFrame> audio = new Queue<MediaFrame>();
        private bool hasVideoAndAudio;

        public VideoAudioInterleaver(int maxQueueLength)
        {
            this.maxQueueLength = maxQueueLength;
        }

        public override void Write(MediaFrame mediaFrame)
        {
            if (mediaFrame.MajorFormat == MajorFormat.MediaType)
            {
                var types = TelvonexMediaTypeArray.Parse(mediaFrame.GetData());
                this.hasVideoAndAudio = types.VideoMediaType != null && types.AudioMediaType != null;
            }

            var queue = mediaFrame.MajorFormat == MajorFormat.Video ? this.video : mediaFrame.MajorFormat == MajorFormat.Audio ? this.audio : null;
            if (!this.hasVideoAndAudio || queue == null)
            {
                this.Output.Write(mediaFrame);
                return;
            }

            queue.Enqueue(mediaFrame);
            while ((this.video.Any() && this.audio.Any()) || this.video.Count > this.maxQueueLength || this.audio.Count > this.maxQueueLength)
            {
                this.Output.Write(this.Next());
            }
        }

        public override void Stop()
        {
            while (this.video.Any() || this.audio.Any())
            {
                this.Output.Write(this.Next());
            }

            base.Stop();
        }

        private MediaFrame Next()
        {
            if (!this.audio.Any() || (this.video.Any() && this.video.Peek().StartTime <= this.audio.Peek().StartTime))
            {
                return this.video.Dequeue();
            }

            return this.audio.Dequeue();
        }
    }

    /// <summary>
    ///     Decodes the video and gives each picture as a JPEG image frame.
    /// </summary>
    public interface IMediaFrameTranscodeFilter : IMediaFrameWriteFilter
    {
        IMediaFrameWriteFilter Output { get; set; }
    }

    /// <summary>
    ///     The transcoder for the video the simulated cameras make, which is JPEG already: each
    ///     picture goes on as it is; other video has no decoder here. Frames that are not pictures
    ///     end here.
    /// </summary>
    public class JpegTranscodeFilter : MediaFrameFilter, IMediaFrameTranscodeFilter
    {
        private string videoSubtype;

        public override void Write(MediaFrame mediaFrame)
        {
            if (mediaFrame.MajorFormat == MajorFormat.MediaType)
            {
                this.videoSubtype = TelvonexMediaTypeArray.Parse(mediaFrame.GetData()).VideoMediaType?.Subtype;
            }
            else if (mediaFrame.MajorFormat == MajorFormat.Video)
            {
                if (this.videoSubtype != "jpeg")
                {
                    throw new MediaException("No decoder for video/" + this.videoSubtype);
                }

                this.Output.Write(mediaFrame);
            }
        }
    }
}
