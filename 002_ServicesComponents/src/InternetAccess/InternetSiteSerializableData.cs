namespace Services.Components.InternetAccess
{
    using System;

    /// <summary>
    ///     A site's cloud copy as written into that site's settings.
    /// </summary>
    public class InternetSiteSerializableData
    {
        public InternetSiteSerializableData(Guid siteId, InternetSiteSerializable internetSite)
        {
            this.SiteId = siteId;
            this.InternetSite = internetSite;
        }

        /// <summary>Gets the id of the local site, whose settings group it is written into.</summary>
        public Guid SiteId { get; private set; }

        public InternetSiteSerializable InternetSite { get; private set; }
    }
}
