namespace Services.Components.LogInLogOut
{
    using System;

    using Sites;

    /// <summary>
    /// Service logging out.
    /// </summary>
    public interface ILogOutService
    {
        /// <summary>
        /// Event raised just before logging out.
        /// </summary>
        event EventHandler LoggingOut;

        /// <summary>
        /// Gets a value indicating whether at least one logout has occurred.
        /// </summary>
        bool HasLoggedOutAtLeastOnce { get; }

        /// <summary>
        /// Gets or sets the site we are about to log in at. This is optional and not always relevant, as we switch site to where a recording is prior to playback.
        /// </summary>
        Site SwitchingToSite { get; set; }

        /// <summary>
        /// Logs the user out.
        /// </summary>
        /// <param name="switchingToSite">The site we are immediately about to log in at. May be null.</param>
        void LogOut(Site switchingToSite = null);
    }
}
