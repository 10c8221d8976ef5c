// Stand-in for the camera API's snapshot client (Telvonex.Vapix.Image): the simulated camera draws
// a JPEG image of the asked resolution.
namespace Telvonex.Vapix.Image
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     How a snapshot is taken.
    /// </summary>
    public class SnapshotOptions
    {
        public SnapshotOptions(string resolution, bool preview, bool includeRotated, bool picStreaming, bool btsCompression, bool useOverview)
        {
            this.Resolution = resolution;
            this.Preview = preview;
            this.IncludeRotated = includeRotated;
            this.PicStreaming = picStreaming;
            this.BtsCompression = btsCompression;
            this.UseOverview = useOverview;
        }

        /// <summary>Gets the resolution as "WxH", or null for the camera's default.</summary>
        public string Resolution { get; private set; }

        public bool Preview { get; private set; }

        public bool IncludeRotated { get; private set; }

        public bool PicStreaming { get; private set; }

        public bool BtsCompression { get; private set; }

        public bool UseOverview { get; private set; }
    }

    /// <summary>
    ///     Takes snapshots.
    /// </summary>
    public interface IImageClient
    {
        /// <summary>Gives a JPEG image of the video source.</summary>
        Task<byte[]> GetSnapshotAsync(VapixVideoSource videoSource, SnapshotOptions options, CancellationToken ct);
    }

    /// <summary>
    ///     The snapshot client over the simulated cameras.
    /// </summary>
    public class ImageClient : IImageClient
    {
        /// <summary>The resolution a camera gives when none is asked for.</summary>
        public const string DefaultResolution = "640x480";

        public Task<byte[]> GetSnapshotAsync(VapixVideoSource videoSource, SnapshotOptions options, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    var camera = SimulatedCameras.Connect(videoSource);
                    var size = (options.Resolution ?? DefaultResolution).Split('x');
                    using (var bitmap = new Bitmap(int.Parse(size[0], CultureInfo.InvariantCulture), int.Parse(size[1], CultureInfo.InvariantCulture)))
                    using (var graphics = Graphics.FromImage(bitmap))
                    using (var stream = new MemoryStream())
                    {
                        graphics.Clear(Color.FromArgb(camera.SerialNumber.GetHashCode() | unchecked((int)0xFF000000)));
                        bitmap.Save(stream, ImageFormat.Jpeg);
                        return stream.ToArray();
                    }
                },
                ct);
        }
    }
}
