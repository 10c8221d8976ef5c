namespace Services.Components.MediaStreaming.Private.Vapix
{
    /// <summary>
    /// Class holding various vapix media constants.
    /// </summary>
    internal static class MediaUrlDefinitions
    {
        #region Constants

    /// <summary>
    /// Media rtsp URL format
    /// </summary>
        internal const string MediaRtspUrlFormat = "rtsp://{0}:{1}/telvonex-media/media.amp?{2}";

        #region Url parameter names
        /// <summary>
        /// Camera parameter name.
        /// </summary>
        internal const string CameraParameter = "camera";

        /// <summary>
        /// Pull parameter name.
        /// </summary>
        internal const string PullParameter = "pull";

        /// <summary>
        /// Recording id parameter name.
        /// </summary>
        internal const string RecordingIdParameter = "recordingid";

        /// <summary>
        /// Frame rate parameter name.
        /// </summary>
        internal const string FrameRateParameter = "fps";

        /// <summary>
        /// Resolution parameter.
        /// </summary>
        internal const string ResolutionParameter = "resolution";

        /// <summary>
        /// Compression parameter.
        /// </summary>
        internal const string CompressionParameter = "compression";

        /// <summary>
        /// Rotation parameter.
        /// </summary>
        internal const string RotationParameter = "rotation";

        /// <summary>
        /// Overview parameter.
        /// </summary>
        internal const string OverviewParameter = "overview";

        /// <summary>
        /// Show clock parameter.
        /// </summary>
        internal const string ShowClockParameter = "clock";

        /// <summary>
        /// Show date parameter.
        /// </summary>
        internal const string ShowDateParameter = "date";

        /// <summary>
        /// Show text parameter.
        /// </summary>
        internal const string ShowTextParameter = "text";

        /// <summary>
        /// Show overlay image parameter name.
        /// </summary>
        internal const string ShowOverlayImageParameter = "overlayimage";

        /// <summary>
        /// Video codec parameter.
        /// </summary>
        internal const string VideoCodecParameter = "videocodec";

        /// <summary>
        /// Stream profile parameter name.
        /// </summary>
        internal const string StreamProfileParameter = "streamprofile";

        /// <summary>
        /// Video codec value for MJPEG.
        /// </summary>
        internal const string MjpegVideoCodecValue = "jpeg";

        /// <summary>
        /// Video codec value for MPEG-4.
        /// </summary>
        internal const string Mpeg4VideoCodecValue = "mpeg4";

        /// <summary>
        /// Video codec value for H.264.
        /// </summary>
        internal const string H264VideoCodecValue = "h264";

        /// <summary>
        /// Video key frame interval parameter.
        /// </summary>
        internal const string VideoKeyFrameIntervalParameter = "videokeyframeinterval";

        /// <summary>
        /// Has audio parameter.
        /// </summary>
        internal const string HasAudioParameter = "audio";

        /// <summary>
        /// Analytics parameter.
        /// </summary>
        internal const string AnalyticsParameter = "analytics";

        /// <summary>
        /// Bounding box value.
        /// </summary>
        internal const string BoundingBoxValue = "box";

        /// <summary>
        /// Polygon value.
        /// </summary>
        internal const string PolygonValue = "polygon";

        /// <summary>
        /// Disabled value.
        /// </summary>
        internal const string DisabledValue = "0";

        /// <summary>
        /// Enabled value.
        /// </summary>
        internal const string EnabledValue = "1";

        #endregion
        #endregion
    }
}
