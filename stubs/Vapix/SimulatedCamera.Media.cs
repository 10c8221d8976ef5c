// Stand-in state of a simulated camera (see SimulatedCameras.cs): the media streams it makes, live
// and from its recordings. Video is JPEG pictures drawn for each frame (every one a sync point), at
// the asked or recorded size and rate; when Audio.A0.Enabled is "yes", silent AAC audio frames go
// with it. A stream starts with its media types and video information.
namespace Telvonex.Vapix
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    using Telvonex.MediaStreaming;
    using Telvonex.Vapix.Image;

    public partial class SimulatedCamera
    {
        private static readonly TimeSpan AudioFrameDuration = TimeSpan.FromMilliseconds(64);

        /// <summary>
        ///     Gives the frames of a recording from the picture at or before the start up to the stop,
        ///     both within the recording; a recording without a frame rate is streamed at the default.
        /// </summary>
        public IEnumerable<MediaFrame> StreamRecording(string recordingId, DateTime? start, DateTime? stop, double defaultFrameRate)
        {
            var recording = this.GetRecordings().FirstOrDefault(r => r.RecordingId == recordingId);
            if (recording == null || !recording.StartTime.HasValue)
            {
                throw new VapixProtocolException("No recording " + recordingId);
            }

            var rate = recording.VideoInfo?.FrameRate?.Split(':').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).Aggregate((n, d) => n / d) ?? defaultFrameRate;
            var first = recording.StartTime.Value;
            if (start > first)
            {
                first += TimeSpan.FromSeconds(Math.Floor((start.Value - first).TotalSeconds * rate) / rate);
            }

            var end = recording.StopTime ?? DateTime.UtcNow;
            if (stop < end)
            {
                end = stop.Value;
            }

            var size = recording.VideoInfo == null ? ImageClient.DefaultResolution : recording.VideoInfo.Width + "x" + recording.VideoInfo.Height;
            return this.Stream(recording.VideoSourceIndex, size, rate, first, end);
        }

        /// <summary>Gives the live frames of a video source from now on, at the resolution asked or set.</summary>
        public IEnumerable<MediaFrame> StreamLive(int videoSourceIndex, string resolution, double frameRate)
        {
            lock (this.syncRoot)
            {
                string setResolution;
                this.parameters.TryGetValue("Image.I" + videoSourceIndex + ".Appearance.Resolution", out setResolution);
                return this.Stream(videoSourceIndex, resolution ?? setResolution ?? ImageClient.DefaultResolution, frameRate, DateTime.UtcNow, DateTime.MaxValue);
            }
        }

        private IEnumerable<MediaFrame> Stream(int videoSourceIndex, string resolution, double frameRate, DateTime first, DateTime end)
        {
            string audio, rotation;
            lock (this.syncRoot)
            {
                this.parameters.TryGetValue("Audio.A0.Enabled", out audio);
                this.parameters.TryGetValue("Image.I" + videoSourceIndex + ".Appearance.Rotation", out rotation);
            }

            var hasAudio = audio == "yes";
            var size = resolution.Split('x').Select(n => int.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            yield return new MediaTypeFrame(new TelvonexMediaTypeArray(new MediaType(MajorFormat.Video, "jpeg"), hasAudio ? new MediaType(MajorFormat.Audio, "aac") : null));
            var matrix = new Matrix();
            matrix.Rotate(float.Parse(rotation ?? "0", CultureInfo.InvariantCulture));
            yield return new VideoInfoFrame(new MediaStreaming.VideoInfo(matrix), first);

            var audioTime = first;
            for (var index = 0; ; index++)
            {
                var time = first + TimeSpan.FromTicks((long)(index * TimeSpan.TicksPerSecond / frameRate));
                for (; hasAudio && audioTime < time && audioTime < end; audioTime += AudioFrameDuration)
                {
                    yield return new MediaFrame(MajorFormat.Audio, audioTime, true, new byte[32]);
                }

                if (time >= end)
                {
                    yield break;
                }

                yield return new MediaFrame(MajorFormat.Video, time, true, this.DrawPicture(size[0], size[1], index));
            }
        }

        /// <summary>Draws the picture: the camera's colour with a bar that moves a step each frame.</summary>
        private byte[] DrawPicture(int width, int height, int index)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(this.SerialNumber.GetHashCode() | unchecked((int)0xFF000000)));
                graphics.FillRectangle(Brushes.White, (index * 8) % width, 0, 8, height);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
