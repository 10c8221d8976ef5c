/*
 * Holds two fixed live-stream choices and turns them into URL query parameters.
 * RtspUrlBuilder.CreateLiveUrl appends each pair after its own videocodec parameter.
 */
namespace Services.Components.MediaStreaming {
	using System.Collections.Generic;
	using Telvonex.Core.Contracts;

	public class LiveMediaConfiguration : ILiveMediaConfiguration {
		private readonly bool useOverview;
		private readonly string cameraStreamProfileName;

		public LiveMediaConfiguration(bool useOverview, string cameraStreamProfileName) {
			Parameter.RequiresNotNull(cameraStreamProfileName);

			this.useOverview = useOverview;
			this.cameraStreamProfileName = cameraStreamProfileName;
		}

		public IDictionary<string, string> GetUrlStreamParameters() {
			var parameters = new Dictionary<string, string>();

			// The overview key is added only when enabled, so false yields just the streamprofile
			// entry.
			if (useOverview) {
				parameters.Add("overview", "1");
			}

			parameters.Add("streamprofile", cameraStreamProfileName);

			return parameters;
		}
	}
}
