namespace Services.Components.InternetAccess
{
    using System;
    using System.Collections.Generic;

    using Telvonex.Core.Contracts;

    /// <summary>
    ///     A site's cloud copy, with the id of the local site it belongs to.
    /// </summary>
    public class StoredInternetSite
    {
        public StoredInternetSite(Guid siteId, InternetSite internetSite)
        {
            Parameter.RequiresNotNull(internetSite, "internetSite");
            this.SiteId = siteId;
            this.Id = internetSite.Id;
            this.Name = internetSite.Name;
            this.Version = internetSite.Version;
            this.LocalVersion = internetSite.LocalVersion;
            this.Cameras = internetSite.Cameras;
        }

        /// <summary>Gets the id of the local site.</summary>
        public Guid SiteId { get; private set; }

        /// <summary>Gets the id of the cloud site.</summary>
        public string Id { get; private set; }

        public string Name { get; private set; }

        public int Version { get; private set; }

        public int LocalVersion { get; private set; }

        public IEnumerable<InternetCamera> Cameras { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} ({1}, version {2}) of site {3}", this.Name, this.Id, this.Version, this.SiteId);
        }
    }
}
