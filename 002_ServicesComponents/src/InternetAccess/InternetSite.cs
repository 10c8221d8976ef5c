namespace Services.Components.InternetAccess
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    ///     A site as the cloud keeps it, with its cameras; the local version counts local changes
    ///     not yet synchronised.
    /// </summary>
    public class InternetSite
    {
        public InternetSite(string id, int version, int localVersion, string name, IEnumerable<InternetCamera> cameras)
        {
            this.Id = id;
            this.Version = version;
            this.LocalVersion = localVersion;
            this.Name = name;
            this.Cameras = cameras.ToList();
        }

        public string Id { get; private set; }

        public int Version { get; private set; }

        public int LocalVersion { get; set; }

        public string Name { get; private set; }

        public IEnumerable<InternetCamera> Cameras { get; private set; }
    }
}
