namespace Services.Components.MediaStreaming.Private
{
    using Telvonex.MediaStreaming;

    /// <summary>
    /// Interface for filter which can be used to measure streams rate.
    /// </summary>
    internal interface IDataRateFilter : IMediaFrameWriteFilter
    {
        /// <summary>
        /// Gets or sets the filter this filter is connected to.
        /// </summary>
        IMediaFrameWriteFilter Output { get; set; }
    }
}
