/*
 * Asks the transcode service for JPEG images of a recording between one and two seconds after its
 * start. It checks frame timestamps, image size and the progress values the service reports. An
 * unknown recording id fails with TranscodeStreamException.
 */
namespace Tests.Services.StreamTranscoding
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.StreamTranscoding;

    using Tests.Services.MediaStreaming;

    using Xunit;

    public class StreamTranscodeServiceTests
    {
        [Fact]
        public async Task TheRecordedIntervalComesAsJpegImagesWithItsProgress()
        {
            RecordingCamera.Add(9121, "ACCC00009121");
            using (var container = Container.Build())
            {
                var service = container.Resolve<IStreamTranscodeService>();
                var camera = new Camera(CameraId.NewId(), "Lobby", "127.0.0.1", 9121, "ACCC00009121", RecordingCamera.Credentials, 0);
                var progress = new List<double>();

                // The progress callback appends each reported value to the list checked below.
                var frames = await service.GetImagesAsync(camera, RecordingCamera.RecordingId, RecordingCamera.Start.AddSeconds(1), RecordingCamera.Start.AddSeconds(2), new Telvonex.Core.Threading.Progress<double>(progress.Add));

                // Range(10, 10) gives 10 to 19, so the frames are expected at 1.0, 1.1 … 1.9
                // seconds; the frame at the 2-second end is not included.
                Assert.Equal(Enumerable.Range(10, 10).Select(i => RecordingCamera.Start.AddSeconds(i / 10.0)), frames.Select(f => f.Timestamp));
                // Every frame's data decodes as a 160x90 image.
                Assert.All(frames, f => { using (var image = Image.FromStream(new MemoryStream(f.Data))) Assert.Equal(new Size(160, 90), image.Size); });
                // Progress is reported exactly twice, 0.5 and then 0.9.
                Assert.Equal(new[] { 0.5, 0.9 }, progress);
                // This call passes no progress argument.
                await Assert.ThrowsAsync<TranscodeStreamException>(() => service.GetImagesAsync(camera, "Missing", RecordingCamera.Start, RecordingCamera.Start.AddSeconds(1)));
            }
        }
    }
}
