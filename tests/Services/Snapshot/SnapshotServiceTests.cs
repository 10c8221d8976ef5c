/*
 * Asks the snapshot service for a frame from a factory camera at a wished 600x340. It checks that
 * the stream decodes as a JPEG of 640x360, the camera resolution the service picks for that wish.
 */
namespace Tests.Services.Snapshot
{
    using System.Drawing;
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Services.Components.Snapshot;
    using global::Services.Components.StreamProfiles;

    using Xunit;

    public class SnapshotServiceTests
    {
        [Fact]
        public void TheSnapshotIsAJpegOfTheCameraResolutionNearestTheWish()
        {
            TestCameras.AddFactoryCamera(8951, "ACCC51");
            // The usings dispose in reverse order: image, stream, then container, and .Result
            // blocks until the snapshot stream is ready.
            using (var container = Container.Build())
            using (var stream = container.Resolve<ISnapshotService>().GetSnapshotAsync("127.0.0.1", 8951, new NetworkCredential("root", "pass"), 0, false, CancellationToken.None, new Resolution(600, 340)).Result)
            using (var image = Image.FromStream(stream))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                Assert.Equal(new Size(640, 360), image.Size);
            }
        }
    }
}
