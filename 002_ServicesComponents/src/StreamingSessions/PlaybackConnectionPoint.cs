/*
 * Connection point for playback, carrying the playback configuration, a frame-rate limit and the
 * video frame rate. The configuration must not be null, while both rates are stored unchecked.
 */
namespace Services.Components.StreamingSessions {
	using System;
	using System.Globalization;
	using Telvonex.Core.Contracts;
	using Services.Components.MediaStreaming;

	public class PlaybackConnectionPoint : ConnectionPoint {
		public PlaybackConnectionPoint(MediaServerInformation mediaServerInformation, Guid identifier, Action<VideoInformation> videoInfoAction,
			PlaybackConfiguration playbackConfiguration, double frameRateLimit, double videoFrameRate)
			: base(mediaServerInformation, identifier, videoInfoAction) {
			Parameter.RequiresNotNull(playbackConfiguration);

			PlaybackConfiguration = playbackConfiguration;
			FrameRateLimit = frameRateLimit;
			VideoFrameRate = videoFrameRate;
		}

		public PlaybackConfiguration PlaybackConfiguration { get; private set; }
		/// <summary>
		/// This is the only property with a public setter, so the limit can change after
		/// construction while the others stay fixed.
		/// </summary>
		public double FrameRateLimit { get; set; }
		public double VideoFrameRate { get; private set; }

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "PlaybackConnectionPoint {0}", Identifier);
		}
	}
}
