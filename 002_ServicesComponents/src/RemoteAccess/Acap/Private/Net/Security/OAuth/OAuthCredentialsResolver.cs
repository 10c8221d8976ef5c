/*
 * Gets a camera its own token and secret by asking the device user client to create a user. The
 * request is authorized with the signed-in user's stored credentials and passes the client
 * certificate along. The sign-in check comes before any request, so a missing sign-in never
 * reaches the network and stays distinguishable from a refusal. Web errors from the client are
 * logged and rethrown as RemoteAccessSetupException with the original as inner exception; other
 * exceptions pass through unchanged. OAuthCredentials only carries the resulting pair.
 */
namespace Services.Components.RemoteAccess.Acap.Private.Net.Security.OAuth
{
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Web;
    using Telvonex.Web.Unil;

    using Services.Components.InternetAccess.OAuth;
    using Services.Components.RemoteAccess.Private;

    /// <summary>
    ///     A camera's own token pair.
    /// </summary>
    internal class OAuthCredentials
    {
        /// <summary>
        /// Both values are stored as given, with no null check.
        /// </summary>
        public OAuthCredentials(string token, string secret)
        {
            this.Token = token;
            this.Secret = secret;
        }

        public string Token { get; private set; }

        public string Secret { get; private set; }
    }

    /// <summary>
    ///     Gets a camera its token pair from the cloud.
    /// </summary>
    internal interface IOAuthCredentialsResolver
    {
        /// <summary>Gives the camera's token pair in the signed-in user's account.</summary>
        Task<OAuthCredentials> GetOAuthCredentialsAsync(CreateUserParameters parameters, X509Certificate2 clientCertificate, CancellationToken ct);
    }

    /// <summary>
    ///     Creates the camera's cloud user with the signed-in user's token; a missing sign-in is a
    ///     <see cref="MissingCredentialsException" />, a refusal a <see cref="RemoteAccessSetupException" />.
    /// </summary>
    internal class OAuthCredentialsResolver : IOAuthCredentialsResolver
    {
        #region Dependencies

        private readonly IDeviceUserClient deviceUserClient;
        private readonly ITokenCredentialsService tokenCredentialsService;

        #endregion

        public OAuthCredentialsResolver(IDeviceUserClient deviceUserClient, ITokenCredentialsService tokenCredentialsService)
        {
            this.deviceUserClient = deviceUserClient;
            this.tokenCredentialsService = tokenCredentialsService;
        }

        public async Task<OAuthCredentials> GetOAuthCredentialsAsync(CreateUserParameters parameters, X509Certificate2 clientCertificate, CancellationToken ct)
        {
            Parameter.RequiresNotNull(parameters, nameof(parameters));

            // This check runs first so a caller can catch MissingCredentialsException separately
            // and ask for a sign-in, rather than treating it as a setup failure.
            if (!this.tokenCredentialsService.HasCredentials)
            {
                throw new MissingCredentialsException("Credentials could not be found");
            }

            try
            {
                // The signed-in user's credentials are fetched at call time, just after the check.
                // The client certificate is passed on without a null check.
                var credentials = await this.deviceUserClient.CreateUserAsync(parameters, clientCertificate, this.tokenCredentialsService.GetCredentials(), ct);
                return new OAuthCredentials(credentials.Token, credentials.Secret);
            }
            catch (TelvonexWebException e)
            {
                Log.Warn("Could not get the camera's token credentials. {0}", e);
                // The original TelvonexWebException is kept as the inner exception, so its detail
                // survives the rewrap.
                throw new RemoteAccessSetupException("Could not get the camera's token credentials", e);
            }
        }
    }
}
