namespace Services.Components.MediaStreaming.Private
{
    using Telvonex.MediaStreaming;

    /// <summary>
    /// Interface for filter which is used for limiting streams frame rate.
    /// </summary>
    internal interface ILimitFrameRateFilter : IMediaFrameWriteFilter
    {
        /// <summary>
        /// Gets or sets the filter this filter is connected to.
        /// </summary>
        IMediaFrameWriteFilter Output { get; set; }
    }
}
