namespace Services.Components.LiveView
{
    using System;

    /// <summary>
    /// Interface for thumbnail display service
    /// </summary>
    public interface IThumbnailDisplayService
    {
        /// <summary>
        /// Event to notify <see cref="VideoInThumbnailsChanged"/> listeners that the <see cref="ShowVideoInThumbnails"/> property has changed.
        /// Both from user interaction or programmatic changes.
        /// </summary>
        event EventHandler<VideoInThumbnailsEventArgs> VideoInThumbnailsChanged;

        /// <summary>
        /// Gets or sets a value indicating whether to show video in thumbnails
        /// </summary>
        bool ShowVideoInThumbnails { get; set; }
    }
}
