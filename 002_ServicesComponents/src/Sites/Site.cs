/*
 * Holds a site's name, id and optional internet id and version. The name is checked at
 * construction, and only the internet fields stay writable afterwards; IsInternetSite is derived
 * from the internet id.
 */
using System;
using Telvonex.Core.Contracts;

namespace Services.Components.Sites
{
    public class Site
    {
        public Site(string name, Guid id, string internetId = null, int? internetVersion = null)
        {
            name.RequiresNotNull(nameof(name));

            Name = name;
            Id = id;
            InternetId = internetId;
            InternetVersion = internetVersion;
        }

        public Guid Id { get; private set; }

        public string InternetId { get; set; }

        public string Name { get; private set; }

        public int? InternetVersion { get; set; }

        public bool IsInternetSite
        {
            // An id that is null, empty or whitespace-only, such as " ", makes this false.
            get { return !string.IsNullOrWhiteSpace(InternetId); }
        }

        public override string ToString()
        {
            return $"{Name} id: {Id}, InternetId: {InternetId}, InternetVersion: {InternetVersion}";
        }
    }
}
