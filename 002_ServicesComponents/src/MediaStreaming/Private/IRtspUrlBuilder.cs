namespace Services.Components.MediaStreaming.Private
{
    using System;

    /// <summary>
    /// Interface for the service building an RTSP url in string format.
    /// </summary>
    internal interface IRtspUrlBuilder
    {
        /// <summary>
        /// Builds an RTSP url used for live video.
        /// </summary>
        /// <param name="address">The device address.</param>
        /// <param name="httpPort">The device http port.</param>
        /// <param name="videoSourceIndex">The video source index.</param>
        /// <param name="liveMediaConfiguration">Configuration for how to retrieve live video.</param>
        /// <returns>The RTSP url.</returns>
        Uri CreateLiveUrl(string address, int httpPort, int videoSourceIndex, ILiveMediaConfiguration liveMediaConfiguration);

        /// <summary>
        /// Builds an RTSP url used for playback of a recording.
        /// </summary>
        /// <param name="address">The device address.</param>
        /// <param name="httpPort">The device http port.</param>
        /// <param name="recordingIdentifier">The id of the recording.</param>
        /// <param name="pull">If the device should do pull negotiation or push</param>
        /// <returns>The RTSP url.</returns>
        Uri CreatePlaybackUrl(string address, int httpPort, string recordingIdentifier, bool pull = false);
    }
}
