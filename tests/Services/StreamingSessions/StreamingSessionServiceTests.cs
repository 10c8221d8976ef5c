/*
 * Drives the streaming session service over raw TCP. Connection points are registered, each gets a
 * GUID path, and a player requests it with a plain HTTP GET. The Get helper reads back the status
 * line and a binary frame stream. The tests cover recorded playback from a position, a live
 * stream, 400 and 404 answers, and an unreachable camera. An unreachable camera yields a 200 with
 * an immediate end of stream plus a NoContact error event.
 */
namespace Tests.Services.StreamingSessions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    using Autofac;

    using global::Services.Components.MediaStreaming;
    using global::Services.Components.StreamProfiles;
    using global::Services.Components.StreamingSessions;

    using Telvonex.MediaStreaming;

    using Tests.Services.MediaStreaming;

    using Xunit;

    public class StreamingSessionServiceTests
    {
        [Fact]
        public void APlayerGetsTheSerializedFramesOfARecordingFromItsPositionAtTheLimitedRateAndOfTheLiveStream()
        {
            RecordingCamera.Add(9101, "ACCC00009101");
            using (var container = Container.Build())
            {
                var service = container.Resolve<IStreamingSessionService>();
                var connected = new List<ConnectionPoint>();
                var videoInfo = new List<float[]>();
                double dataRate = 0;
                // Handlers are attached before Start so no connection or error event is missed.
                service.ClientConnected += (s, e) => connected.Add(e.ConnectionPoint);
                service.Start();
                var server = new MediaServerInformation("127.0.0.1", 9101, RecordingCamera.Credentials, 0);
                // Plays two seconds of the recording from its start; the first callback collects
                // the transformation matrix of each video info it receives.
                var playback = new PlaybackConnectionPoint(server, Guid.NewGuid(), v => videoInfo.Add(v.TransformationMatrixElements), new PlaybackConfiguration(RecordingCamera.RecordingId, RecordingCamera.Start, TimeSpan.FromSeconds(2), TimeSpan.Zero), 5, 10);
                // The live point asks for 160x90 at 10 and records the data rate it reports.
                var live = new LiveConnectionPoint(server, Guid.NewGuid(), v => { }, r => dataRate = r.BytesPerSecond, new CustomLiveMediaConfiguration(new Resolution(160, 90), 10));
                service.RegisterConnectionPoint(playback);
                service.RegisterConnectionPoint(live);

                string status;
                // The position travels as ticks: 1.05 s is 10,500,000.
                var frames = Get(service, "/" + playback.Identifier + "?position=" + TimeSpan.FromSeconds(1.05).Ticks, out status);
                Assert.Equal("HTTP/1.1 200 OK", status);
                Assert.Equal("StreamInfo MediaType", string.Join(" ", frames.Take(2).Select(f => f.Format)));
                var video = frames.Where(f => f.Format == MajorFormat.Video).ToList();
                // Range(5, 5) gives 5 to 9, so frames are at 1.0, 1.2, 1.4, 1.6 and 1.8 s: five
                // per second, the first at or before the requested 1.05 s, and none at the 2 s
                // end.
                Assert.Equal(Enumerable.Range(5, 5).Select(i => RecordingCamera.Start.AddSeconds(i / 5.0)), video.Select(f => f.Time));
                // The first video frame carries flags 3 and the following ones 1.
                Assert.Equal(new[] { 3, 1, 1 }, video.Take(3).Select(f => f.Flags));
                // Each video frame begins with FF D8, the JPEG start-of-image marker.
                Assert.All(video, f => Assert.Equal(new byte[] { 0xFF, 0xD8 }, f.Data.Take(2)));
                Assert.Equal(MajorFormat.EndOfStream, frames.Last().Format);
                // The video info callback runs exactly once, with the identity transform.
                Assert.Equal(new float[] { 1, 0, 0, 1, 0, 0 }, videoInfo.Single());

                // A live stream does not end, so reading stops after three video frames.
                var liveFrames = Get(service, "/" + live.Identifier, out status, 3);
                Assert.Equal("HTTP/1.1 200 OK", status);
                // Live frames carry the current UTC time, so each must be from the last five
                // seconds and hold more than 100 bytes.
                Assert.Equal(3, liveFrames.Count(f => f.Format == MajorFormat.Video && f.Data.Length > 100 && f.Time > DateTime.UtcNow.AddSeconds(-5)));
                Assert.True(dataRate > 0);
                // ClientConnected fires once per request, in the order the requests were made.
                Assert.Equal(new ConnectionPoint[] { playback, live }, connected);
            }
        }

        [Fact]
        public void AMalformedRequestGets400AnUnknownOne404AndAFailingStreamAnError()
        {
            using (var container = Container.Build())
            {
                var service = container.Resolve<IStreamingSessionService>();
                var errors = new List<StreamingSessionError>();
                service.SessionErrorOccurred += (s, e) => errors.Add(e.Error);
                service.Start();
                // No camera was added on port 9199 in this test.
                var unreachable = new LiveConnectionPoint(new MediaServerInformation("127.0.0.1", 9199, RecordingCamera.Credentials, 0), Guid.NewGuid(), v => { }, null, new LiveMediaConfiguration(false, "Quality"));
                service.RegisterConnectionPoint(unreachable);

                string status;
                // A well-formed GUID that was never registered gets 404, whereas a path that is
                // not a GUID, or no path at all, gets 400.
                Get(service, "/" + Guid.NewGuid(), out status);
                Assert.Equal("HTTP/1.1 404 Not Found", status);
                Get(service, "/not-a-guid", out status);
                Assert.Equal("HTTP/1.1 400 Bad Request", status);
                Get(service, "/", out status);
                Assert.Equal("HTTP/1.1 400 Bad Request", status);
                var frames = Get(service, "/" + unreachable.Identifier, out status);
                Assert.Equal("HTTP/1.1 200 OK", status);
                // The failure to reach the camera still gives 200, followed by a lone
                // end-of-stream frame.
                Assert.Equal(MajorFormat.EndOfStream, frames.Single().Format);
                // The error event is raised asynchronously, so the check waits up to five seconds
                // for it.
                Assert.True(SpinWait.SpinUntil(() => errors.Contains(StreamingSessionError.NoContact), 5000));

                // Once unregistered, the same identifier is answered with 404.
                service.UnregisterConnectionPoint(unreachable);
                Get(service, "/" + unreachable.Identifier, out status);
                Assert.Equal("HTTP/1.1 404 Not Found", status);
            }
        }

        /// <summary>
        ///     Sends the request and reads the status line; after a 200, reads the frames up to the
        ///     end of the stream or the given number of video frames; after any other status, checks
        ///     that the server closes the connection.
        /// </summary>
        private static List<Frame> Get(IStreamingSessionService service, string target, out string status, int videoFrames = int.MaxValue)
        {
            using (var client = new TcpClient())
            {
                // The endpoint is only asked for after Start has been called on the service.
                client.Connect(service.GetConnectionEndPoint());
                // A ten-second receive timeout makes a stalled server fail the test instead of
                // hanging it.
                client.ReceiveTimeout = 10000;
                var reader = new BinaryReader(client.GetStream());
                var request = Encoding.ASCII.GetBytes("GET " + target + " HTTP/1.1\r\nHost: player\r\n\r\n");
                client.GetStream().Write(request, 0, request.Length);
                // The head is built one byte at a time up to the blank line, so no byte of the
                // first frame is read as part of it.
                var head = string.Empty;
                while (!head.EndsWith("\r\n\r\n", StringComparison.Ordinal))
                {
                    head += (char)reader.ReadByte();
                }

                // Trim drops the final CRLFs; the callers compare this with a bare status line, so
                // the server's head must hold no other headers.
                status = head.Trim();
                if (!status.EndsWith("200 OK", StringComparison.Ordinal))
                {
                    // ReadByte returns -1 once the server has closed the connection.
                    Assert.Equal(-1, client.GetStream().ReadByte());
                }

                var frames = new List<Frame>();
                // Reading stops at an end-of-stream frame, once the requested number of video
                // frames has arrived, or at once for any status other than 200.
                while (status.EndsWith("200 OK", StringComparison.Ordinal) && frames.Count(f => f.Format == MajorFormat.Video) < videoFrames && frames.LastOrDefault()?.Format != MajorFormat.EndOfStream)
                {
                    // Each frame is one format byte, one flags byte, an Int64 tick count, an Int32
                    // length and that many data bytes; object initializers evaluate left to right,
                    // which keeps the reads in this order.
                    frames.Add(new Frame { Format = (MajorFormat)reader.ReadByte(), Flags = reader.ReadByte(), Time = new DateTime(reader.ReadInt64()), Data = reader.ReadBytes(reader.ReadInt32()) });
                }

                return frames;
            }
        }

        /// <summary>
        /// Holds one parsed frame of the wire format read by Get.
        /// </summary>
        private class Frame
        {
            public MajorFormat Format { get; set; }

            public int Flags { get; set; }

            public DateTime Time { get; set; }

            public byte[] Data { get; set; }
        }
    }
}
