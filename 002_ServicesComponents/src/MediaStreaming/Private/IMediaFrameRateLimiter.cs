namespace Services.Components.MediaStreaming.Private
{
    using System;

    /// <summary>
    /// Provides frame rate limit check.
    /// </summary>
    /// <remarks>
    /// The interface can work in two different ways. In the statistics measuring mode,
    /// the calculator provides frame rate statistics and selected frame rate limit window.
    /// The statistics mode does not check against the frame rate limit.  The ShouldInclude
    /// method must not be used in this mode.
    /// In the filter mode, the calculator provides a simple limit check through
    /// ShouldInclude method.  In this mode, the statistics properties must not be used and
    /// an exception is thrown if this is attempted.
    /// </remarks>
    internal interface IMediaFrameRateLimiter
    {
        /// <summary>
        /// Gets or sets the limit.
        /// </summary>
        double Limit { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is frame rate limited.
        /// </summary>
        bool IsFrameRateLimited { get; }

        /// <summary>
        /// Signals a unconditionally accepted frame.
        /// </summary>
        /// <param name="timestamp">
        /// The timestamp.
        /// </param>
        /// <param name="isSyncPoint">
        /// Is a sync point. It is possible to include non-sync-point frames
        /// (typically if sync-point-only distortion is applied to the frame
        /// rate limit).
        /// </param>
        /// <remarks>
        /// Statistics or filter states are updated as appropriate.  The frame
        /// may be included by overriding the limiting window.  However, a
        /// non-sync-point must be ruled out unless the previous frame was 
        /// a stream included explicitly (either by Include or inclusion due
        /// to limit check).  This ensures that non-sync-point frames cannot 
        /// impact frame rate statistics.
        /// </remarks>
        void Include(DateTime timestamp, bool isSyncPoint);

        /// <summary>
        /// Signals a unconditionally rejected frame.
        /// </summary>
        /// <param name="timestamp">
        /// The timestamp.
        /// </param>
        /// <param name="isSyncPoint">
        /// Is a sync point.  Provided for consistency, not used at the moment.
        /// Reserved for possible internal extensions.
        /// </param>
        void Exclude(DateTime timestamp, bool isSyncPoint);

        /// <summary>
        /// Checks if a frame should be included.
        /// </summary>
        /// <param name="timestamp">
        /// The timestamp.
        /// </param>
        /// <param name="isSyncPoint">
        /// Is a sync point. It is possible to include non-sync-point frames
        /// (typically if sync-point-only distortion is applied to the frame
        /// rate limit).
        /// </param>
        /// <returns>
        /// Returns true if the frame is accepted (i.e. including the frame results
        /// in a frame rate below the limit).  A return value of false means that
        /// the limit is exceeded.
        /// </returns>
        bool ShouldInclude(DateTime timestamp, bool isSyncPoint);

        /// <summary>
        /// Resets the instance so that it appears to be in "new life / cold boot" state.
        /// </summary>
        void Reset();
    }
}
