namespace Services.Components.MediaStreaming
{
    using System;

    using Telvonex.MediaStreaming;
    using Telvonex.MediaStreaming.DataStreaming;
    using StreamingSessions;

    /// <summary>
    /// Configures how to stream video together with metadata.
    /// </summary>
    public interface IFilterThreadProvider
    {
        /// <summary>
        /// Creates a filter thread for when streaming live video.
        /// </summary>
        /// <param name="serverInformation">The device information.</param>
        /// <param name="liveMediaConfiguration">Additional configuration on how to stream video.</param>
        /// <param name="dataChannel">Extended RTSP interleaved data channel.</param>
        /// <param name="receiverStopped">Callback when a connection is stopped.</param>
        /// <param name="updateDataRateAction">Callback for continuous update of the data rate.</param>
        /// <param name="videoInfoAction">Callback for video information events.</param>
        /// <returns>A decorated <see cref="IFilterThread"/>.</returns>
        IFilterThread CreateLiveThread(
            MediaServerInformation serverInformation,
            ILiveMediaConfiguration liveMediaConfiguration,
            IExtendedDataChannel dataChannel,
            Action receiverStopped,
            Action<DataRate> updateDataRateAction,
            Action<VideoInformation> videoInfoAction);

        /// <summary>
        /// Create a filter thread for playing back recorded video.
        /// </summary>
        /// <param name="serverInformation">The device information.</param>
        /// <param name="startTime">The time to begin playback from.</param>
        /// <param name="playbackConfiguration">Additional configuration on how play back video.</param>
        /// <param name="dataChannel">Extended RTSP interleaved data channel.</param>
        /// <param name="receiverStopped">Callback when a connection is stopped.</param>
        /// <param name="videoInfoAction">Callback for video information events.</param>
        /// <param name="frameRateLimit">Actual frame rate limit.</param>
        /// <param name="frameRate">The recording frame rate.</param>
        /// <returns>A decorated <see cref="IFilterThread"/>.</returns>
        IFilterThread CreatePlaybackThread(
            MediaServerInformation serverInformation,
            PlaybackConfiguration playbackConfiguration,
            DateTime? startTime,
            IExtendedDataChannel dataChannel,
            Action receiverStopped,
            Action<VideoInformation> videoInfoAction,
            double frameRateLimit,
            double frameRate);

        /// <summary>
        /// Creates a filter thread when streaming to file.
        /// </summary>
        /// <param name="serverInformation">The device information.</param>
        /// <param name="recordingIdentifier">The id of the recording to stream.</param>
        /// <param name="startTime">The time to start retrieving the stream.</param>
        /// <param name="stopTime">The time to stop retrieving the stream.</param>
        /// <param name="outputFilter">The filter retrieved frames are passed to.</param>
        /// <param name="threadType">The type of thread, identifying the task being performed.</param>
        /// <param name="frameRate">The recording frame rate.</param>
        /// <param name="discardAudio">If audio should be discarded.</param>
        /// <returns>The filter thread.</returns>
        IFilterThread
            CreateRecordingOutputThread(
            MediaServerInformation serverInformation,
            string recordingIdentifier,
            DateTime startTime,
            DateTime stopTime,
            IMediaFrameWriteFilter outputFilter,
            string threadType,
            double frameRate = 30.0,
            bool discardAudio = false);
    }
}
