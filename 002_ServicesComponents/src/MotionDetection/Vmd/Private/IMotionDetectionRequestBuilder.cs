namespace Services.Components.MotionDetection.Vmd.Private
{
    using System.Collections.Specialized;

    /// <summary>
    /// Interface for the service building VAPIX call data/parameter collections regarding MotionDetection, see also <see cref="VapixParameters"/>.
    /// </summary>
    internal interface IMotionDetectionRequestBuilder
    {
        /// <summary>
        /// Makes the request to set the data/parameters of the motion window
        /// </summary>
        /// <param name="motionDetectionWindow">The motion window to set</param>
        /// <returns>The name/value collection</returns>
        NameValueCollection MakeSetMotionDetectionWindowRequest(MotionDetectionWindow motionDetectionWindow);

        /// <summary>
        /// Makes the request to add a motion detection window.
        /// </summary>
        /// <param name="window">The motion window</param>
        /// <returns>The request.</returns>
        NameValueCollection MakeAddMotionDetectionWindowParametersRequest(MotionDetectionWindow window);
    }
}
