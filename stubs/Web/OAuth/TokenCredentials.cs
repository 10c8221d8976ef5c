// Stand-in for the cloud SDK's OAuth types (Telvonex.Web.OAuth): the user's token pair and the
// application's client identity that go with every cloud call.
namespace Telvonex.Web.OAuth
{
    /// <summary>
    ///     The application's identity towards the cloud.
    /// </summary>
    public class ClientCredentials
    {
        public ClientCredentials(string key, string secret)
        {
            this.Key = key;
            this.Secret = secret;
        }

        public string Key { get; private set; }

        public string Secret { get; private set; }
    }

    /// <summary>
    ///     A signed-in user's token pair, with the application's identity.
    /// </summary>
    public class TokenCredentials
    {
        public TokenCredentials(string token, string secret, ClientCredentials client)
        {
            this.Token = token;
            this.Secret = secret;
            this.Client = client;
        }

        public string Token { get; private set; }

        public string Secret { get; private set; }

        public ClientCredentials Client { get; private set; }
    }

    /// <summary>
    ///     Gives the application's identity towards the cloud.
    /// </summary>
    public interface IClientCredentialsService
    {
        /// <summary>Gives the application's client credentials.</summary>
        ClientCredentials GetClientCredentials();
    }

    /// <summary>
    ///     The identity the simulated cloud knows this application by.
    /// </summary>
    public class ClientCredentialsService : IClientCredentialsService
    {
        public ClientCredentials GetClientCredentials()
        {
            return new ClientCredentials(SimulatedCloud.ClientKey, SimulatedCloud.ClientSecret);
        }
    }
}
