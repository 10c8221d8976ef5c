/*
 * Connection point for a live stream. It adds a live media configuration, which must not be null,
 * and a data-rate callback stored without a null check.
 */
namespace Services.Components.StreamingSessions {
	using System;
	using System.Globalization;
	using Telvonex.Core.Contracts;
	using Services.Components.MediaStreaming;

	public class LiveConnectionPoint : ConnectionPoint {
		public LiveConnectionPoint( MediaServerInformation mediaServerInformation, Guid identifier, Action<VideoInformation> videoInfoAction, Action<DataRate> updateDataRateAction, ILiveMediaConfiguration liveMediaConfiguration)
			: base(mediaServerInformation, identifier, videoInfoAction) {
			Parameter.RequiresNotNull(liveMediaConfiguration);

			UpdateDataRateAction = updateDataRateAction;
			LiveMediaConfiguration = liveMediaConfiguration;
		}

		public ILiveMediaConfiguration LiveMediaConfiguration { get; private set; }
		public Action<DataRate> UpdateDataRateAction { get; private set; }

		public override string ToString() {
			// Renders the type name followed by the identifier Guid, formatted with the invariant
			// culture.
			return string.Format(CultureInfo.InvariantCulture, "LiveConnectionPoint {0}", Identifier);
		}
	}
}
