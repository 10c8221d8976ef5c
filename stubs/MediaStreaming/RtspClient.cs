// Stand-in for the media streaming SDK's RTSP client tunnelled over HTTP
// (Telvonex.MediaStreaming.RtspClient, .RtspClient.HttpConnection, .Protocols.Rtsp): instead of
// an RTSP session with a camera it takes the frames a simulated camera makes (see
// SimulatedCamera.Media.cs) for the media URL (camera=, resolution=, fps=, recordingid=) and the
// range asked, and writes them to its filter chain: a live stream in real time until interrupted,
// a recording as fast as the chain takes it.
namespace Telvonex.MediaStreaming.Protocols.Rtsp
{
    using System;
    using System.Globalization;

    /// <summary>
    ///     An RTSP absolute-time range, "clock=start-[stop]".
    /// </summary>
    public class RangeHeader
    {
        private const string TimeFormat = "yyyyMMdd'T'HHmmss'.'fffffff'Z'";

        public RangeHeader(DateTime start, DateTime? stop = null)
        {
            this.Start = start;
            this.Stop = stop;
        }

        public DateTime Start { get; private set; }

        public DateTime? Stop { get; private set; }

        public static RangeHeader Parse(string text)
        {
            var times = text.Substring("clock=".Length).Split('-');
            return new RangeHeader(ParseTime(times[0]), times[1].Length == 0 ? (DateTime?)null : ParseTime(times[1]));
        }

        public override string ToString()
        {
            return "clock=" + this.Start.ToString(TimeFormat, CultureInfo.InvariantCulture) + "-" + (this.Stop.HasValue ? this.Stop.Value.ToString(TimeFormat, CultureInfo.InvariantCulture) : string.Empty);
        }

        private static DateTime ParseTime(string text)
        {
            return DateTime.ParseExact(text, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }
}

namespace Telvonex.MediaStreaming.RtspClient.HttpConnection
{
    using System;
    using System.Net;

    /// <summary>
    ///     The HTTP connection the RTSP session is tunnelled through (the simulated cameras answer
    ///     at once, so the timeouts are not waited for).
    /// </summary>
    public class HttpConnectionConfiguration
    {
        public HttpConnectionConfiguration(Uri uri, NetworkCredential credentials, TimeSpan connectTimeout, TimeSpan keepConnectionTimeout, string userAgent)
        {
            this.Uri = uri;
            this.Credentials = credentials;
        }

        public Uri Uri { get; private set; }

        public NetworkCredential Credentials { get; private set; }
    }
}

namespace Telvonex.MediaStreaming.RtspClient
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    using Telvonex.MediaStreaming.Protocols.Rtsp;
    using Telvonex.MediaStreaming.RtspClient.HttpConnection;
    using Telvonex.Vapix;

    /// <summary>
    ///     The RTSP session: the media URL, the user agent and the range to play.
    /// </summary>
    public class RtspClientSessionParameters
    {
        public RtspClientSessionParameters(Uri rtspUrl, string userAgent, string rangeHeader = null)
        {
            this.RtspUrl = rtspUrl;
            this.RangeHeader = rangeHeader;
        }

        public Uri RtspUrl { get; private set; }

        public string RangeHeader { get; private set; }
    }

    /// <summary>
    ///     Whether frame times are corrected for the drift between camera and client clocks.
    /// </summary>
    public class ClockDriftSettings
    {
        public static readonly ClockDriftSettings Inactive = new ClockDriftSettings();

        private ClockDriftSettings()
        {
        }
    }

    /// <summary>
    ///     All a client needs; the frame rate is the one used when the server tells none. The
    ///     simulated cameras send their clock, have no RTP sequence and no drift, so the stream
    ///     start time, the sequence gap and the drift settings change nothing here.
    /// </summary>
    public class HttpRtspClientConfiguration
    {
        public HttpRtspClientConfiguration(RtspClientSessionParameters sessionParameters, HttpConnectionConfiguration httpConnectionConfiguration, ClockDriftSettings clockDriftSettings, int maxRtpSequenceNumberGap, DateTime? streamStartTime, double defaultFrameRate = 30)
        {
            this.SessionParameters = sessionParameters;
            this.HttpConnectionConfiguration = httpConnectionConfiguration;
            this.DefaultFrameRate = defaultFrameRate;
        }

        public RtspClientSessionParameters SessionParameters { get; private set; }

        public HttpConnectionConfiguration HttpConnectionConfiguration { get; private set; }

        public double DefaultFrameRate { get; private set; }
    }

    /// <summary>
    ///     Puts an RTSP client at the head of a filter thread.
    /// </summary>
    public static class HttpRtspClientInitializer
    {
        public static void InitializeHttpRtspClient(ByteFilterThread filterThread, IMediaFrameWriteFilter output, HttpRtspClientConfiguration configuration)
        {
            filterThread.Client = new HttpRtspClient(configuration, output);
        }
    }

    /// <summary>
    ///     The client: connects to the simulated camera and writes its frames to the chain.
    /// </summary>
    internal class HttpRtspClient
    {
        private readonly HttpRtspClientConfiguration configuration;
        private readonly IMediaFrameWriteFilter output;

        public HttpRtspClient(HttpRtspClientConfiguration configuration, IMediaFrameWriteFilter output)
        {
            this.configuration = configuration;
            this.output = output;
        }

        public void Run(WaitHandle interrupted, CancellationToken ct)
        {
            var query = this.configuration.SessionParameters.RtspUrl.Query.TrimStart('?').Split('&')
                .Select(part => part.Split('=')).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : string.Empty);
            var isLive = !query.ContainsKey("recordingid");

            this.output.Start();
            try
            {
                var frames = this.Connect(query, isLive);
                var waitHandles = new[] { interrupted, ct.WaitHandle };
                foreach (var frame in frames)
                {
                    var delay = isLive ? frame.StartTime - DateTime.UtcNow : TimeSpan.Zero;
                    if (WaitHandle.WaitAny(waitHandles, delay > TimeSpan.Zero ? delay : TimeSpan.Zero) != WaitHandle.WaitTimeout)
                    {
                        break;
                    }

                    this.output.Write(frame);
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                this.TryStop();
                throw;
            }
            this.output.Stop();
            ct.ThrowIfCancellationRequested();
        }

        private IEnumerable<MediaFrame> Connect(IDictionary<string, string> query, bool isLive)
        {
            var server = this.configuration.HttpConnectionConfiguration.Uri;
            try
            {
                var camera = SimulatedCameras.Connect(new VapixDevice(server.Host, server.Port, this.configuration.HttpConnectionConfiguration.Credentials));
                if (isLive)
                {
                    string resolution, frameRate;
                    query.TryGetValue("resolution", out resolution);
                    var fps = query.TryGetValue("fps", out frameRate) ? double.Parse(frameRate, CultureInfo.InvariantCulture) : this.configuration.DefaultFrameRate;
                    return camera.StreamLive(int.Parse(query["camera"], CultureInfo.InvariantCulture) - 1, resolution, fps);
                }

                var range = this.configuration.SessionParameters.RangeHeader == null ? null : RangeHeader.Parse(this.configuration.SessionParameters.RangeHeader);
                return camera.StreamRecording(query["recordingid"], range?.Start, range?.Stop, this.configuration.DefaultFrameRate);
            }
            catch (Vapix.NoContactException e)
            {
                throw new MediaStreaming.DataStreaming.NoContactException(e.Message, e);
            }
            catch (InvalidCredentialsException e)
            {
                throw new UnauthorizedMediaAccessException(e.Message, e);
            }
            catch (VapixException e)
            {
                throw new MediaException(e.Message, e);
            }
        }

        private void TryStop()
        {
            try
            {
                this.output.Stop();
            }
            catch (Exception)
            {
                // The error that stopped the stream is the one that counts.
            }
        }
    }
}
