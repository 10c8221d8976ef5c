// Stand-in for the maker's cloud: accounts held in memory, each with its token pair, its sites and
// the cameras registered with its dynamic DNS, served at the hosts that tests and the example add.
// The clients in Telvonex.Web.* work on it; unknown hosts, tokens and items are refused.
namespace Telvonex.Web
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Telvonex.Web.Firmware;
    using Telvonex.Web.OAuth;
    using Telvonex.Web.Sites;
    using Telvonex.Web.WebService;

    /// <summary>
    ///     One signed-up user of the cloud.
    /// </summary>
    public class CloudAccount
    {
        internal CloudAccount(string email, string firstName, string lastName)
        {
            this.Email = email;
            this.FirstName = firstName;
            this.LastName = lastName;
            this.Token = Guid.NewGuid().ToString("N");
            this.Secret = Guid.NewGuid().ToString("N");
            this.Sites = new List<Site>();
            this.DnsHostNames = new Dictionary<string, string>();
        }

        public string Email { get; private set; }

        public string FirstName { get; private set; }

        public string LastName { get; private set; }

        internal string Token { get; private set; }

        internal string Secret { get; private set; }

        /// <summary>The account's sites; lock the account to use them.</summary>
        internal List<Site> Sites { get; private set; }

        /// <summary>The host name of each camera registered with the dynamic DNS, by serial number.</summary>
        internal Dictionary<string, string> DnsHostNames { get; private set; }

        /// <summary>The data the account keeps in the remote storage, and its version (null before the first save).</summary>
        internal string StoredData { get; set; }

        internal long? StoredDataVersion { get; set; }

        /// <summary>The token pair the device user service gave each camera, by serial number.</summary>
        internal Dictionary<string, TokenCredentials> DeviceUsers { get; } = new Dictionary<string, TokenCredentials>();

        /// <summary>Gives the token pair the user signs in with.</summary>
        public TokenCredentials SignIn()
        {
            return new TokenCredentials(this.Token, this.Secret, new ClientCredentialsService().GetClientCredentials());
        }
    }

    /// <summary>
    ///     The cloud at one host.
    /// </summary>
    public class SimulatedCloud
    {
        internal const string ClientKey = "client";
        internal const string ClientSecret = "client-secret";

        private static readonly Dictionary<string, SimulatedCloud> Clouds = new Dictionary<string, SimulatedCloud>(StringComparer.OrdinalIgnoreCase);

        private readonly List<CloudAccount> accounts = new List<CloudAccount>();

        /// <summary>The firmware the cloud offers for download.</summary>
        private readonly List<FirmwareImage> firmware = new List<FirmwareImage>();

        /// <summary>Starts an empty cloud at the host, replacing any cloud there.</summary>
        public static SimulatedCloud Add(Uri host)
        {
            var cloud = new SimulatedCloud();
            lock (Clouds)
            {
                Clouds[host.GetLeftPart(UriPartial.Authority)] = cloud;
            }

            return cloud;
        }

        public static void Remove(Uri host)
        {
            lock (Clouds)
            {
                Clouds.Remove(host.GetLeftPart(UriPartial.Authority));
            }
        }

        /// <summary>Signs a user up.</summary>
        public CloudAccount AddAccount(string email, string firstName, string lastName)
        {
            var account = new CloudAccount(email, firstName, lastName);
            lock (this.accounts)
            {
                this.accounts.Add(account);
            }

            return account;
        }

        /// <summary>Releases a firmware image of a product model in the catalogue.</summary>
        public void AddFirmware(string product, string version, byte[] image)
        {
            lock (this.firmware)
            {
                this.firmware.Add(new FirmwareImage(product, version, image));
            }
        }

        /// <summary>
        ///     Gives the firmware released by the cloud that knows the token, or throws as
        ///     <see cref="Connect" /> does.
        /// </summary>
        internal static IList<FirmwareImage> ConnectFirmware(ITelvonexWebServiceHostsService hosts, TokenCredentials credentials)
        {
            var account = Connect(hosts, credentials);
            SimulatedCloud cloud;
            lock (Clouds)
            {
                cloud = Clouds.Values.First(c => c.HasAccount(account));
            }

            lock (cloud.firmware)
            {
                return cloud.firmware.ToList();
            }
        }

        private bool HasAccount(CloudAccount account)
        {
            lock (this.accounts)
            {
                return this.accounts.Contains(account);
            }
        }

        /// <summary>
        ///     Gives the account of the token at the first host that has a cloud, or throws the
        ///     no-contact or invalid-credentials exception.
        /// </summary>
        internal static CloudAccount Connect(ITelvonexWebServiceHostsService hosts, TokenCredentials credentials)
        {
            SimulatedCloud cloud;
            lock (Clouds)
            {
                cloud = hosts.GetTelvonexWebServiceHosts().Select(host => Clouds.ContainsKey(host.GetLeftPart(UriPartial.Authority)) ? Clouds[host.GetLeftPart(UriPartial.Authority)] : null).FirstOrDefault(c => c != null);
            }

            if (cloud == null)
            {
                throw new NoContactWebException("No cloud at " + string.Join(", ", hosts.GetTelvonexWebServiceHosts()));
            }

            lock (cloud.accounts)
            {
                var account = credentials == null || credentials.Client == null || credentials.Client.Key != ClientKey
                    ? null
                    : cloud.accounts.FirstOrDefault(a => a.Token == credentials.Token && a.Secret == credentials.Secret);
                if (account == null)
                {
                    throw new InvalidCredentialsWebException("Unknown token");
                }

                return account;
            }
        }
    }
}
