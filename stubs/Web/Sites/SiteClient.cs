// Stand-in for the cloud SDK's site client (Telvonex.Web.Sites), over the simulated cloud.
namespace Telvonex.Web.Sites
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Web.DynamicDns;
    using Telvonex.Web.OAuth;
    using Telvonex.Web.WebService;

    /// <summary>
    ///     A camera of a cloud site: what the user entered, and where the dynamic DNS finds it.
    /// </summary>
    public class Camera
    {
        public Camera(string serialNumber, string name, int videoSource, string address, int port)
        {
            this.SerialNumber = serialNumber;
            this.Name = name;
            this.VideoSource = videoSource;
            this.ManualAddress = address;
            this.ManualPort = port;
        }

        public string SerialNumber { get; private set; }

        public string Name { get; private set; }

        public int VideoSource { get; private set; }

        public string ManualAddress { get; private set; }

        public int ManualPort { get; private set; }

        public string HostName { get; internal set; }

        public IPAddress LocalAddress { get; internal set; }

        public int? LocalPort { get; internal set; }

        public IPAddress ExternalAddress { get; internal set; }

        public int? ExternalPort { get; internal set; }
    }

    /// <summary>
    ///     A cloud site; each change gives it a new version.
    /// </summary>
    public class Site
    {
        public Site(string id, int version, string name, IEnumerable<Camera> cameras)
        {
            this.Id = id;
            this.Version = version;
            this.Name = name;
            this.Cameras = cameras.ToList();
        }

        public string Id { get; private set; }

        public int Version { get; private set; }

        public string Name { get; private set; }

        public IEnumerable<Camera> Cameras { get; private set; }
    }

    /// <summary>
    ///     Lists, adds, replaces, removes and reads the user's cloud sites.
    /// </summary>
    public interface ISiteClient
    {
        Task<IEnumerable<Site>> ListSitesAsync(TokenCredentials credentials, CancellationToken ct);

        /// <summary>Adds a site at version 1 and gives it.</summary>
        Task<Site> AddSiteAsync(string name, IEnumerable<Camera> cameras, TokenCredentials credentials, CancellationToken ct);

        /// <summary>Replaces the site of the same id and version, and gives its new version.</summary>
        Task<int> ReplaceSiteAsync(Site site, TokenCredentials credentials, CancellationToken ct);

        /// <summary>Removes the site of the id and version.</summary>
        Task RemoveSiteAsync(string id, int version, TokenCredentials credentials, CancellationToken ct);

        /// <summary>Gives the site with its cameras' dynamic DNS data.</summary>
        Task<Site> GetSiteAsync(string id, TokenCredentials credentials, CancellationToken ct);
    }

    /// <summary>
    ///     The site client over the simulated cloud.
    /// </summary>
    public class SiteClient : ISiteClient
    {
        private readonly ITelvonexWebServiceHostsService hosts;

        public SiteClient(ITelvonexWebServiceHostsService hosts)
        {
            this.hosts = hosts;
        }

        public Task<IEnumerable<Site>> ListSitesAsync(TokenCredentials credentials, CancellationToken ct)
        {
            return this.Run(credentials, ct, account => (IEnumerable<Site>)account.Sites.Select(s => new Site(s.Id, s.Version, s.Name, new Camera[0])).ToList());
        }

        public Task<Site> AddSiteAsync(string name, IEnumerable<Camera> cameras, TokenCredentials credentials, CancellationToken ct)
        {
            return this.Run(
                credentials,
                ct,
                account =>
                {
                    var site = new Site(Guid.NewGuid().ToString("N"), 1, name, cameras);
                    account.Sites.Add(site);
                    return site;
                });
        }

        public Task<int> ReplaceSiteAsync(Site site, TokenCredentials credentials, CancellationToken ct)
        {
            return this.Run(
                credentials,
                ct,
                account =>
                {
                    var index = account.Sites.IndexOf(Find(account, site.Id, site.Version));
                    account.Sites[index] = new Site(site.Id, site.Version + 1, site.Name, site.Cameras.Select(c => new Camera(c.SerialNumber, c.Name, c.VideoSource, c.ManualAddress, c.ManualPort)));
                    return site.Version + 1;
                });
        }

        public Task RemoveSiteAsync(string id, int version, TokenCredentials credentials, CancellationToken ct)
        {
            return this.Run(credentials, ct, account => account.Sites.Remove(Find(account, id, version)));
        }

        public Task<Site> GetSiteAsync(string id, TokenCredentials credentials, CancellationToken ct)
        {
            return this.Run(
                credentials,
                ct,
                account =>
                {
                    var site = Find(account, id, null);
                    return new Site(site.Id, site.Version, site.Name, site.Cameras.Select(c => WithDns(account, c)));
                });
        }

        private static Site Find(CloudAccount account, string id, int? version)
        {
            var site = account.Sites.FirstOrDefault(s => s.Id == id);
            if (site == null || (version.HasValue && version != site.Version))
            {
                throw new TelvonexWebProtocolException(site == null ? "No site " + id : "Stale version of site " + id);
            }

            return site;
        }

        private static Camera WithDns(CloudAccount account, Camera camera)
        {
            var result = new Camera(camera.SerialNumber, camera.Name, camera.VideoSource, camera.ManualAddress, camera.ManualPort);
            var dns = DynamicDnsClient.Resolve(account, camera.SerialNumber);
            if (dns != null)
            {
                result.HostName = dns.HostName;
                result.LocalAddress = dns.LocalIp;
                result.LocalPort = dns.LocalPort;
                result.ExternalAddress = dns.ExternalIp;
                result.ExternalPort = dns.ExternalPort;
            }

            return result;
        }

        private Task<T> Run<T>(TokenCredentials credentials, CancellationToken ct, Func<CloudAccount, T> call)
        {
            return Task.Run(
                () =>
                {
                    var account = SimulatedCloud.Connect(this.hosts, credentials);
                    lock (account)
                    {
                        return call(account);
                    }
                },
                ct);
        }
    }
}
