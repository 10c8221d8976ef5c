/*
 * Builds rtsp URLs for the media endpoint at a given address and port. Live URLs carry a one-based
 * camera number, the h264 codec and the live configuration's parameters. Playback URLs carry a
 * recording identifier and an optional pull flag. Both share one path and end in a single query
 * string.
 */
namespace Services.Components.MediaStreaming.Private.Vapix {
	using Telvonex.Core.Contracts;
	using System;
	using System.Globalization;

	internal class RtspUrlBuilder : IRtspUrlBuilder {
		public Uri CreateLiveUrl(string address, int httpPort, int videoSourceIndex, ILiveMediaConfiguration liveMediaConfiguration) {
			Parameter.RequiresNotNull(address);
			Parameter.RequiresNotNull(liveMediaConfiguration);

			UrlQueryParts queryParts = new UrlQueryParts();
			queryParts.Add("camera", videoSourceIndex + 1); // The camera parameter is one based, while the VideoSourceIndex is zero based
			AddVideoParameters(queryParts, liveMediaConfiguration);
			return GetTelvonexMediaUrl(address, httpPort, queryParts.ToString());
		}

		public Uri CreatePlaybackUrl(string address, int httpPort, string recordingIdentifier, bool pull = false) {
			Parameter.RequiresNotNull(address);
			Parameter.RequiresNotNull(recordingIdentifier);

			UrlQueryParts queryParts = new UrlQueryParts();
			queryParts.Add("recordingid", recordingIdentifier);

			if (pull) {
				queryParts.Add("pull", "1");
			}

			return GetTelvonexMediaUrl(address, httpPort, queryParts.ToString());
		}

		private static Uri GetTelvonexMediaUrl(string address, int httpPort, string queryString) {
			return new Uri(string.Format(CultureInfo.InvariantCulture, "rtsp://{0}:{1}/telvonex-media/media.amp?{2}",
				address, httpPort, queryString));
		}

		private static void AddVideoParameters(UrlQueryParts queryParts, ILiveMediaConfiguration liveMediaConfiguration) {
			// The codec is fixed at h264 and added first, ahead of the pairs from the
			// configuration.
			queryParts.Add("videocodec", "h264");

			foreach (var parameter in liveMediaConfiguration.GetUrlStreamParameters()) {
				queryParts.Add(parameter.Key, parameter.Value);
			}
		}
	}
}
