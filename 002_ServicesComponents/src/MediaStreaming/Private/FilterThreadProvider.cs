namespace Services.Components.MediaStreaming.Private {
	using System;
	using System.Globalization;
	using System.Net;
	using Telvonex.Core.Contracts;
	using Telvonex.MediaStreaming;
	using Telvonex.MediaStreaming.DataStreaming;
	using Telvonex.MediaStreaming.Protocols.Rtsp;
	using Telvonex.MediaStreaming.RtspClient;
	using Telvonex.MediaStreaming.RtspClient.HttpConnection;
	using Telvonex.MediaStreaming.ServerClientConnection;
	using Core.Components.Settings;
	using Services.Components.StreamingSessions;

	internal class FilterThreadProvider : IFilterThreadProvider {
		private static readonly DateTime PlaybackStartTimestamp = DateTime.MinValue;

		// Should be long enough for other components to be able to start consuming frames to avoid buffer overrun.
		private static readonly TimeSpan PlaybackBufferSize = TimeSpan.FromSeconds(4);

		// The maximum time difference between the first received media frame and the expected start time (of the filter)
		// before a warning is issued.
		// This values corresponds to the maximum gop length in the firmware.
		// This means that we should only warn when there is a "real" and/or unexpected time difference
		private static readonly TimeSpan StartTimeWarnThreshold = TimeSpan.FromSeconds(33);

		private const int MediaDataBufferSize = 8192;

		private const int DefaultHttpPort = 80;

		// Queue length for audio/video interleaver is set excessive high as we momentarily can get queues of over 16K items.
		// The issue is related to older Telvonex cameras with poor A/V synchronism. Since interleaver queue memory usage is
		// small and has no influence on a memory watchlog it's fine to keep the length high.
		private const int VideoAudioInterleaverMaxQueueLength = 32 * 1024;

		private readonly Core.Components.Settings.IProductNameSetting productName;
		private readonly IMediaStreamingConfigurationSetting mediaStreamingConfigurationSetting;
		private readonly IRtspUrlBuilder rtspUrlBuilder;
		private readonly int maxNumberBufferedFrames;

		public FilterThreadProvider(IProductNameSetting productName, IMediaStreamingConfigurationSetting mediaStreamingConfigurationSetting, Func<IRtspUrlBuilder> rtspUrlBuilderProvider) {
			Parameter.RequiresNotNull(mediaStreamingConfigurationSetting);
			Parameter.RequiresNotNull(rtspUrlBuilderProvider);

			this.productName = productName;
			this.mediaStreamingConfigurationSetting = mediaStreamingConfigurationSetting;

			MediaStreamingConfiguration configuration = mediaStreamingConfigurationSetting.Value;
			maxNumberBufferedFrames = configuration.MaxNumberBufferedFrames;

			rtspUrlBuilder = rtspUrlBuilderProvider();
		}

		public IFilterThread CreateLiveThread(MediaServerInformation serverInformation, ILiveMediaConfiguration liveMediaConfiguration, IExtendedDataChannel dataChannel,
			Action receiverStopped, Action<DataRate> updateDataRateAction, Action<VideoInformation> videoInfoAction) {
			Parameter.RequiresNotNull(serverInformation);
			Parameter.RequiresNotNull(liveMediaConfiguration);
			Parameter.RequiresNotNull(dataChannel);
			Parameter.RequiresNotNull(receiverStopped);

			// The chain is built from the sink backwards: each filter's Output must already exist
			// when it is created, so frames flow from the RTSP client through the data rate filter
			// down to the data channel.
			DataChannelWriter dataChannelWriter = new DataChannelWriter(dataChannel, receiverStopped);

			MediaFrameSerializer mediaFrameSerializer = new MediaFrameSerializer {
				Output = dataChannelWriter
			};

			EndOfStreamFrameWriter endOfStreamFrameWriter = new EndOfStreamFrameWriter {
				Output = mediaFrameSerializer
			};

			VideoInfoDiscardWriter videoInfoDiscardWriter = new VideoInfoDiscardWriter {
				Output = endOfStreamFrameWriter
			};

			// The handler unsubscribes itself after the first discarded video info, so
			// videoInfoAction runs at most once per live thread.
			videoInfoDiscardWriter.VideoInfoDiscarded += OneTimeEventHandlerWhenDiscardedOccurs(videoInfoAction, videoInfoDiscardWriter);

			StreamInfoWriter streamInfoWriter = new StreamInfoWriter {
				Output = videoInfoDiscardWriter
			};

			// Buffers up to the configured number of frames between the network thread and the
			// writers below, so a slow consumer does not block reception.
			AsynchronousFrameBuffer asynchronousFrameBuffer = new AsynchronousFrameBuffer(maxNumberBufferedFrames) {
				Output = streamInfoWriter
			};

			DataRateFilter dataRateFilter = new DataRateFilter(new DataRateCalculator(), updateDataRateAction) {
				Output = asynchronousFrameBuffer
			};

			ByteFilterThread filterThread = new ByteFilterThread(System.Threading.ThreadPriority.Normal, MediaDataBufferSize) {
				ThreadName = GetFilterThreadName(serverInformation, "LiveView")
			};

			// Live streams carry no start time, so no Range header or stream start timestamp is
			// passed to the RTSP client.
			Uri rtspUrl = rtspUrlBuilder.CreateLiveUrl(serverInformation.Address,
				serverInformation.HttpPort, serverInformation.VideoSourceIndex, liveMediaConfiguration);

			RtspClientSessionParameters sessionParameters = new RtspClientSessionParameters(rtspUrl, productName.Value);

			BuildRtspClientFilters(filterThread, rtspUrl, dataRateFilter, serverInformation.Credentials,
				sessionParameters, ClockDriftSettings.Inactive);

			return filterThread;
		}

		public IFilterThread CreatePlaybackThread(MediaServerInformation serverInformation, PlaybackConfiguration playbackConfiguration, DateTime? startTime,
			IExtendedDataChannel dataChannel, Action receiverStopped, Action<VideoInformation> videoInfoAction, double frameRateLimit, double frameRate) {
			Parameter.RequiresNotNull(serverInformation);
			Parameter.RequiresNotNull(playbackConfiguration);
			Parameter.RequiresNotNull(dataChannel);
			Parameter.RequiresNotNull(receiverStopped);
			// Both rates must be positive; the limit drives LimitFrameRateFilter and the frame
			// rate becomes the client's default frame rate.
			Parameter.Requires(frameRateLimit > 0, "Frame rate limit must be greater than 0");
			Parameter.Requires(frameRate > 0, "Frame rate can not be less or equal to 0");


			Uri rtspUrl = rtspUrlBuilder.CreatePlaybackUrl(serverInformation.Address, serverInformation.HttpPort, playbackConfiguration.RecordingIdentifier, true);

			ByteFilterThread filterThread = new ByteFilterThread(System.Threading.ThreadPriority.AboveNormal, MediaDataBufferSize) {
				ThreadName = GetFilterThreadName(serverInformation, "Playback")
			};

			DataChannelWriter dataChannelWriter = new DataChannelWriter(dataChannel, receiverStopped);

			MediaFrameSerializer mediaFrameSerializer = new MediaFrameSerializer {
				Output = dataChannelWriter
			};

			EndOfStreamFrameWriter endOfStreamFrameWriter = new EndOfStreamFrameWriter {
				Output = mediaFrameSerializer
			};

			VideoInfoDiscardWriter videoInfoDiscardWriter = new VideoInfoDiscardWriter {
				Output = endOfStreamFrameWriter
			};

			videoInfoDiscardWriter.VideoInfoDiscarded += OneTimeEventHandlerWhenDiscardedOccurs(videoInfoAction, videoInfoDiscardWriter);

			// Passes the recording duration, initial position, 1 and the 4 second buffer size so
			// stream info reflects the playback window.
			StreamInfoWriter streamInfoWriter = new StreamInfoWriter(playbackConfiguration.Duration, playbackConfiguration.InitialPosition, 1, PlaybackBufferSize) {
				Output = videoInfoDiscardWriter
			};

			// Pre-roll and start time verification filter need to be before VideoAudioInterleaver as we need hte entire frame
			// when calculating timestamps.
			// Pre-roll and start time verification must also be located before LimitFrameRateFilter
			// otherwise they'll interpret pre-roll-ed data as videoframes and cause unreliable HasVideo estimation,
			// break start time verification logic and possibly other issues that been worked out.
			IMediaFrameWriteFilter startTimeFilter;

			// Without a start time playback begins where the server chooses, so no pre-roll or
			// start verification is inserted and frames go straight to the stream info writer.
			if (startTime.HasValue) {
				var preroller = new FramePreRoller(startTime.Value) {
						Output = streamInfoWriter
				};
				startTimeFilter = new MediaStartTimeVerifier(startTime.Value, StartTimeWarnThreshold) {
					Output = preroller
				};
			} else {
				startTimeFilter = streamInfoWriter;
			}

			// The limiter is given 0.03 and 0.3 as fixed tuning values; the frame rate limit comes
			// from the caller.
			LimitFrameRateFilter limitFrameRateFilter = new LimitFrameRateFilter(new MediaFrameRateLimiter(0.03, 0.3), frameRateLimit) {
					Output = startTimeFilter
			};

			// A video/audio interleaver has to be located close before the form render to guarantee the best quality
			VideoAudioInterleaver videoAudioInterleaver = new VideoAudioInterleaver(VideoAudioInterleaverMaxQueueLength) {
				Output = limitFrameRateFilter
			};

			// Frames enter at the interleaver, then pass the frame rate limiter, the start time
			// filters and stream info before being serialized.
			BuildLocalStorageRtspFilters(filterThread, rtspUrl, videoAudioInterleaver, serverInformation.Credentials, startTime, frameRate);

			return filterThread;
		}

		/// <summary>
		/// Create an exporter thread that fetches video and audio from a recording file.
		/// </summary>
		/// <param name="serverInformation">Server information.</param>
		/// <param name="recordingIdentifier">Unique recording identifier for the recording file.</param>
		/// <param name="startTime">Start time for exporting.</param>
		/// <param name="stopTime">Stop time for the exported recording stream.</param>
		/// <param name="outputFilter">Destination of the frame data; do not need to contain any the actual output streams and headers, but can be for example a discard filter</param>
		/// <param name="threadType">Type of the thread, used in the thread name.</param>
		/// <param name="frameRate">The capture frame rate.</param>
		/// <param name="discardAudio">Discard the audio in the stream, set to false to have audio.</param>
		/// <returns>A filter thread ready to output the recording data.</returns>
		public IFilterThread CreateRecordingOutputThread(MediaServerInformation serverInformation, string recordingIdentifier, DateTime startTime, DateTime stopTime, IMediaFrameWriteFilter outputFilter, string threadType,
			double frameRate = 30, bool discardAudio = false) {
			Parameter.RequiresNotNull(serverInformation);
			Parameter.RequiresNotNull(recordingIdentifier);
			Parameter.Requires(frameRate > 0, "The recording frame rate cannot be less or equal to zero");
			Parameter.RequiresNotNull(outputFilter);
			Parameter.RequiresNotNullOrWhiteSpace(threadType);

			// The exporter always requests pull mode and bounds the range with stopTime, so the
			// server sends only the requested interval.
			Uri rtspUrl = rtspUrlBuilder.CreatePlaybackUrl(serverInformation.Address, serverInformation.HttpPort, recordingIdentifier, true);

			ByteFilterThread filterThread = new ByteFilterThread(System.Threading.ThreadPriority.Normal, MediaDataBufferSize) {
				ThreadName = GetFilterThreadName(serverInformation, threadType)
			};

			VideoInfoDiscardWriter videoInfoDiscardWriter = new VideoInfoDiscardWriter {
				Output = outputFilter
			};

			VideoAudioInterleaver videoAudioInterleaver = new VideoAudioInterleaver(VideoAudioInterleaverMaxQueueLength) {
				Output = videoInfoDiscardWriter
			};

			// Built in every case but used as the entry filter only when discardAudio is true;
			// otherwise frames go straight to the interleaver.
			IMediaFrameWriteFilter audioDiscarder = new AudioDiscarder() {
				Output = videoAudioInterleaver
			};

			BuildLocalStorageRtspFilters(filterThread, rtspUrl, discardAudio ? audioDiscarder : videoAudioInterleaver, serverInformation.Credentials, startTime, frameRate, stopTime);

			return filterThread;
		}

		private void BuildLocalStorageRtspFilters(ByteFilterThread filterThread, Uri playbackUrl, IMediaFrameWriteFilter mediaFrameWriteFilter,
			NetworkCredential serverCredentials, DateTime? startTime, double frameRate, DateTime? stopTime = null) {
			RtspClientSessionParameters sessionParameters;

			// The Range header is sent only when a start time exists; stopTime alone is ignored.
			if (startTime.HasValue) {
				RangeHeader rangeHeader = new RangeHeader(startTime.Value, stopTime);

				sessionParameters = new RtspClientSessionParameters(playbackUrl, productName.Value, rangeHeader: rangeHeader.ToString());
			}
			else {
				sessionParameters = new RtspClientSessionParameters(playbackUrl, productName.Value);
			}


			// Recorded streams use DateTime.MinValue as the stream start timestamp and never clock
			// drift correction.
			BuildRtspClientFilters(filterThread, playbackUrl, mediaFrameWriteFilter, serverCredentials, sessionParameters, ClockDriftSettings.Inactive, PlaybackStartTimestamp, frameRate);
		}

		private void BuildRtspClientFilters(ByteFilterThread filterThread, Uri rtspUrl, IMediaFrameWriteFilter mediaFrameWriteFilter,
			NetworkCredential serverCredentials, RtspClientSessionParameters sessionParameters, ClockDriftSettings clockDriftSettings,
			DateTime? streamStartTime = null, double defaultFrameRate = 30) {

			// The RTSP session is tunnelled over HTTP: the connection targets the same host, port
			// and path with the http scheme, without the query and fragment, which travel in the
			// RTSP session parameters.
			UriBuilder requestBuilder = new UriBuilder(rtspUrl) {
				Scheme = "http",
				Query = string.Empty,
				Fragment = string.Empty
			};

			// Timeouts are read from the setting on every build, so a changed configuration
			// applies to the next thread created.
			HttpConnectionConfiguration httpConnectionConfiguration = new HttpConnectionConfiguration(requestBuilder.Uri,
				serverCredentials, mediaStreamingConfigurationSetting.Value.ConnectTimeout,
				mediaStreamingConfigurationSetting.Value.KeepConnectionTimeout, productName.Value);

			HttpRtspClientConfiguration httpRtspClientConfiguration = new HttpRtspClientConfiguration(sessionParameters, httpConnectionConfiguration, clockDriftSettings,
				mediaStreamingConfigurationSetting.Value.MaxRtpSequenceNumberGap, streamStartTime, defaultFrameRate: defaultFrameRate);

			HttpRtspClientInitializer.InitializeHttpRtspClient(filterThread, mediaFrameWriteFilter, httpRtspClientConfiguration);
		}

		/// <summary>
		/// The handler captures its own variable so it can remove itself; it must be assigned null
		/// first because a lambda cannot refer to itself in its declaration.
		/// </summary>
		private static EventHandler<VideoInfoEventArgs> OneTimeEventHandlerWhenDiscardedOccurs(Action<VideoInformation> videoInfoAction, VideoInfoDiscardWriter videoInfoDiscardWriter) {
			EventHandler<VideoInfoEventArgs> videoInfoDiscardedHandler = null;
			videoInfoDiscardedHandler = (s, e) => {
				videoInfoAction(new VideoInformation(e.VideoInfo.TransformationMatrix.Elements));
				videoInfoDiscardWriter.VideoInfoDiscarded -= videoInfoDiscardedHandler;
			};
			return videoInfoDiscardedHandler;
		}

		/// <summary>
		/// The port is left out when it is 80, for example "cam1/0_LiveView" versus
		/// "cam1:8080/0_LiveView".
		/// </summary>
		private static string GetFilterThreadName(MediaServerInformation serverInformation, string threadType) {
			if (serverInformation.HttpPort == DefaultHttpPort)
				return string.Format(CultureInfo.InvariantCulture, "{0}/{1}_{2}", serverInformation.Address, serverInformation.VideoSourceIndex, threadType);

			return string.Format(CultureInfo.InvariantCulture, "{0}:{1}/{2}_{3}", serverInformation.Address, serverInformation.HttpPort, serverInformation.VideoSourceIndex, threadType);
		}
	}
}
