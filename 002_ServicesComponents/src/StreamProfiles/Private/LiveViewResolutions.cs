/*
 * Holds the main and optional low live-view resolutions as strings, fixed at construction.
 */
namespace Services.Components.StreamProfiles.Private
{
    internal class LiveViewResolutions
    {
        private readonly string mainVideoResolution;
        private readonly string lowResolution;

        /// <summary>
        /// Leaves LowResolution null, so readers of that property must allow for a missing low
        /// resolution.
        /// </summary>
        public LiveViewResolutions(string mainVideoResolution)
            : this(mainVideoResolution, null)
        { }

        public LiveViewResolutions(string mainVideoResolution, string lowResolution)
        {
            this.mainVideoResolution = mainVideoResolution;
            this.lowResolution = lowResolution;
        }

        public string MainVideoResolution { get { return mainVideoResolution; } }
        public string LowResolution { get { return lowResolution; } }
    }
}
