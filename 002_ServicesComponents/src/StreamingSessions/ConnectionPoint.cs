/*
 * Base data for a streaming connection. The constructor requires server information and a
 * video-info callback, then exposes them with an identifier as properties that only the
 * constructor sets.
 */
namespace Services.Components.StreamingSessions {
	using System;
	using Telvonex.Core.Contracts;
	using Services.Components.MediaStreaming;

	public abstract class ConnectionPoint {
		protected ConnectionPoint(MediaServerInformation mediaServerInformation, Guid identifier, Action<VideoInformation> videoInfoAction) {
			Parameter.RequiresNotNull(mediaServerInformation, "mediaServerInformation");
			Parameter.RequiresNotNull(videoInfoAction);

			Identifier = identifier;
			VideoInfoAction = videoInfoAction;
			MediaServerInformation = mediaServerInformation;
		}

		public Guid Identifier { get; private set; }
		public Action<VideoInformation> VideoInfoAction { get; private set; }
		public MediaServerInformation MediaServerInformation { get; private set; }
	}
}
