using Telvonex.Core.Contracts;

namespace Services.Components.InternetAccess
{
    /// <summary>
    /// Class holding external identifier and new version of internet pages.
    /// </summary>
    public class AddedInternetSite
    {
        /// <summary>
        /// Constructs a new instance of the <see cref="AddedInternetSite"/> class.
        /// </summary>
        /// <param name="internetId">External identifier of internet pages.</param>
        /// <param name="internetVersion">New version of internet pages.</param>
        public AddedInternetSite(string internetId, int internetVersion)
        {
            // A null, empty or whitespace identifier is rejected.
            Parameter.RequiresNotNullOrWhiteSpace(internetId);
            // Versions start at 1; zero or negative values are rejected.
            Parameter.Requires(internetVersion >= 1);

            // Properties have private setters, so values checked here cannot change after
            // construction.
            this.InternetId = internetId;
            this.InternetVersion = internetVersion;
        }

        /// <summary>
        /// Gets the external identifier of internet pages.
        /// </summary>
        public string InternetId { get; private set; }

        /// <summary>
        /// Gets the new version of internet pages.
        /// </summary>
        public int InternetVersion { get; private set; }
    }
}
