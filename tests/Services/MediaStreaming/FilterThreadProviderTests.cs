/*
 * Reads a recorded interval through filter threads made by the provider and run by a resolved
 * runner factory. Collecting filters check the video timestamps, the audio frames, the progress
 * and the media type frame, with audio kept and with audio discarded. A second test checks the
 * RTSP URLs built for live and playback media.
 */
namespace Tests.Services.MediaStreaming
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.MediaStreaming;
    using global::Services.Components.MediaStreaming.Private;

    using Telvonex.MediaStreaming;

    using Xunit;

    public class FilterThreadProviderTests
    {
        [Fact]
        public async Task ARecordingOutputThreadGivesTheIntervalWithItsAudioOrWithoutAndItsProgress()
        {
            // The camera's audio parameter is switched on so that the recording output carries
            // audio.
            RecordingCamera.Add(9111, "ACCC00009111").SetParameters(new Dictionary<string, string> { { "Audio.A0.Enabled", "yes" } });
            using (var container = Container.Build())
            {
                var provider = container.Resolve<IFilterThreadProvider>();
                var runner = container.Resolve<Func<IFilterThread, IFilterChainRunner>>();
                var server = new MediaServerInformation("127.0.0.1", 9111, RecordingCamera.Credentials, 0);
                var progress = new List<TimeSpan>();
                var withAudio = new FrameCollector();
                var withoutAudio = new FrameCollector();
                // The progress filter sits in front of the collector. It reports into the list
                // with a 0.5 second setting and passes every frame on to withAudio.
                var progressFilter = new ProgressReportFilter(TimeSpan.FromSeconds(0.5), new Telvonex.Core.Threading.Progress<TimeSpan>(progress.Add)) { Output = withAudio };

                // The interval runs from 0.5 s to 1.5 s after the recording's start.
                await runner(provider.CreateRecordingOutputThread(server, RecordingCamera.RecordingId, RecordingCamera.Start.AddSeconds(0.5), RecordingCamera.Start.AddSeconds(1.5), progressFilter, "Export")).ExecuteAsync(CancellationToken.None);
                await runner(provider.CreateRecordingOutputThread(server, RecordingCamera.RecordingId, RecordingCamera.Start.AddSeconds(0.5), RecordingCamera.Start.AddSeconds(1.5), withoutAudio, "Export", discardAudio: true)).ExecuteAsync(CancellationToken.None);

                // Range(5, 10) gives 5 to 14, so the video frames are expected at 0.5, 0.6 … 1.4
                // s. That is ten frames at the recording's 10 fps, and nothing at the 1.5 s end.
                var expectedVideo = Enumerable.Range(5, 10).Select(i => RecordingCamera.Start.AddSeconds(i / 10.0));
                Assert.Equal(expectedVideo, withAudio.Frames.Where(f => f.MajorFormat == MajorFormat.Video).Select(f => f.StartTime));
                Assert.Equal(16, withAudio.Frames.Count(f => f.MajorFormat == MajorFormat.Audio));
                // The reported TimeSpans are summed, so each report is an increment. Together they
                // must come to 960 ms.
                Assert.Equal(TimeSpan.FromMilliseconds(15 * 64), progress.Aggregate((a, b) => a + b));
                // Exactly one media type frame must exist, and it lists JPEG video and AAC audio.
                Assert.Equal(new[] { "video/jpeg", "audio/aac" }, MediaTypes(withAudio));

                Assert.Equal(expectedVideo, withoutAudio.Frames.Where(f => f.MajorFormat == MajorFormat.Video).Select(f => f.StartTime));
                Assert.DoesNotContain(withoutAudio.Frames, f => f.MajorFormat == MajorFormat.Audio);
                // With discardAudio, the video frames match, and the media type frame describes
                // the video alone.
                Assert.Equal(new[] { "video/jpeg" }, MediaTypes(withoutAudio));
            }
        }

        [Fact]
        public void TheMediaUrlNamesTheOneBasedCameraOrTheRecording()
        {
            using (var container = Container.Build())
            {
                var builder = container.Resolve<IRtspUrlBuilder>();
                // Camera index 1 appears as camera=2, and the profile name appears as
                // streamprofile.
                Assert.Equal("rtsp://cam:8080/telvonex-media/media.amp?camera=2&videocodec=h264&overview=1&streamprofile=Quality", builder.CreateLiveUrl("cam", 8080, 1, new LiveMediaConfiguration(true, "Quality")).OriginalString);
                // The recording id goes into recordingid, and this URL carries pull=1.
                Assert.Equal("rtsp://cam:80/telvonex-media/media.amp?recordingid=R1&pull=1", builder.CreatePlaybackUrl("cam", 80, "R1", true).OriginalString);
            }
        }

        /// <summary>
        /// Single throws unless exactly one media type frame was collected. The frame's data is
        /// parsed and each type is turned into a string.
        /// </summary>
        private static IEnumerable<string> MediaTypes(FrameCollector collector)
        {
            return TelvonexMediaTypeArray.Parse(collector.Frames.Single(f => f.MajorFormat == MajorFormat.MediaType).GetData()).MediaTypes.Select(t => t.ToString());
        }

        /// <summary>
        /// The end of the filter chain. It keeps every written frame in arrival order, and its
        /// Start and Stop do nothing.
        /// </summary>
        private class FrameCollector : IMediaFrameWriteFilter
        {
            public List<MediaFrame> Frames { get; } = new List<MediaFrame>();

            public void Start()
            {
            }

            public void Stop()
            {
            }

            public void Write(MediaFrame mediaFrame)
            {
                this.Frames.Add(mediaFrame);
            }
        }
    }
}
