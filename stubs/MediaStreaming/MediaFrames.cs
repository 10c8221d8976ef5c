// Stand-in for the media streaming SDK's frames (Telvonex.MediaStreaming): what a filter chain
// carries, as the simulated cameras make it (see SimulatedCamera.Media.cs).
namespace Telvonex.MediaStreaming
{
    using System;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Text;

    /// <summary>
    ///     What a frame holds.
    /// </summary>
    public enum MajorFormat
    {
        Video,
        Audio,
        Metadata,
        MediaType,
        VideoInfo,
        StreamInfo,
        EndOfStream
    }

    /// <summary>
    ///     One frame of a stream: its format, the time it starts, whether it can be decoded on its
    ///     own, and its bytes.
    /// </summary>
    public class MediaFrame
    {
        private readonly byte[] data;

        public MediaFrame(MajorFormat majorFormat, DateTime startTime, bool isSyncPoint, byte[] data)
        {
            this.MajorFormat = majorFormat;
            this.StartTime = startTime;
            this.IsSyncPoint = isSyncPoint;
            this.data = data;
        }

        public MajorFormat MajorFormat { get; private set; }

        public DateTime StartTime { get; private set; }

        public bool IsSyncPoint { get; private set; }

        /// <summary>Gets or sets whether the frame comes before the asked start and is only decoded, not shown.</summary>
        public bool IsPreroll { get; set; }

        public byte[] GetData()
        {
            return this.data;
        }
    }

    /// <summary>
    ///     The format of one elementary stream, such as "video/jpeg" or "audio/aac".
    /// </summary>
    public class MediaType
    {
        public MediaType(MajorFormat majorFormat, string subtype)
        {
            this.MajorFormat = majorFormat;
            this.Subtype = subtype;
        }

        public MajorFormat MajorFormat { get; private set; }

        public string Subtype { get; private set; }

        public override string ToString()
        {
            return this.MajorFormat.ToString().ToLowerInvariant() + "/" + this.Subtype;
        }
    }

    /// <summary>
    ///     The media types of a stream, written as their names joined by ';'.
    /// </summary>
    public class TelvonexMediaTypeArray
    {
        public TelvonexMediaTypeArray(params MediaType[] mediaTypes)
        {
            this.MediaTypes = mediaTypes.Where(t => t != null).ToArray();
        }

        public MediaType[] MediaTypes { get; private set; }

        public MediaType VideoMediaType
        {
            get { return this.MediaTypes.FirstOrDefault(t => t.MajorFormat == MajorFormat.Video); }
        }

        public MediaType AudioMediaType
        {
            get { return this.MediaTypes.FirstOrDefault(t => t.MajorFormat == MajorFormat.Audio); }
        }

        public static TelvonexMediaTypeArray Parse(byte[] data)
        {
            var names = Encoding.ASCII.GetString(data).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            return new TelvonexMediaTypeArray(names.Select(ParseType).ToArray());
        }

        public byte[] ToByteArray()
        {
            return Encoding.ASCII.GetBytes(string.Join(";", this.MediaTypes.Select(t => t.ToString())));
        }

        private static MediaType ParseType(string name)
        {
            var parts = name.Split('/');
            MajorFormat majorFormat;
            if (parts.Length != 2 || !Enum.TryParse(parts[0], true, out majorFormat))
            {
                throw new MediaException("Invalid media type: " + name);
            }

            return new MediaType(majorFormat, parts[1]);
        }
    }

    /// <summary>
    ///     The frame that starts a stream and names its media types.
    /// </summary>
    public class MediaTypeFrame : MediaFrame
    {
        public MediaTypeFrame(TelvonexMediaTypeArray mediaTypes)
            : base(MajorFormat.MediaType, DateTime.MinValue, true, mediaTypes.ToByteArray())
        {
        }
    }

    /// <summary>
    ///     How the video is shown: the transformation from image to view coordinates.
    /// </summary>
    public class VideoInfo
    {
        public VideoInfo(Matrix transformationMatrix)
        {
            this.TransformationMatrix = transformationMatrix;
        }

        public Matrix TransformationMatrix { get; private set; }
    }

    /// <summary>
    ///     A frame that carries the video information; its bytes are the six matrix elements.
    /// </summary>
    public class VideoInfoFrame : MediaFrame
    {
        public VideoInfoFrame(VideoInfo videoInfo, DateTime startTime)
            : base(MajorFormat.VideoInfo, startTime, true, videoInfo.TransformationMatrix.Elements.SelectMany(BitConverter.GetBytes).ToArray())
        {
        }
    }

    /// <summary>
    ///     The video information a filter found.
    /// </summary>
    public class VideoInfoEventArgs : EventArgs
    {
        public VideoInfoEventArgs(VideoInfo videoInfo)
        {
            this.VideoInfo = videoInfo;
        }

        public VideoInfo VideoInfo { get; private set; }
    }

    /// <summary>
    ///     The media server refused the credentials.
    /// </summary>
    [Serializable]
    public class UnauthorizedMediaAccessException : MediaException
    {
        public UnauthorizedMediaAccessException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
