namespace Services.Components.MediaStreaming
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface to configure live media.
    /// </summary>
    public interface ILiveMediaConfiguration
    {
        /// <summary>
        /// Gets the live url parameters.
        /// </summary>
        /// <returns>
        /// The url parameters for live video.
        /// </returns>
        IDictionary<string, string> GetUrlStreamParameters();
    }
}
