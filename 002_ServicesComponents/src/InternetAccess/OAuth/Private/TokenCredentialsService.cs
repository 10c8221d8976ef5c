/*
 * Manages two OAuth credential stores. The persisted one keeps the token and secret protected with
 * the local computer in a setting, and reading it decrypts them each time. The runtime one is a
 * static field shared by every instance for the life of the process. A persisted value that fails
 * to decrypt is logged and cleared, so it then counts as absent. The two stores are independent:
 * clearing one leaves the other unchanged.
 */
namespace Services.Components.InternetAccess.OAuth.Private
{
    using System;
    using System.Security.Cryptography;

    using Telvonex.Core.Logging;
    using Telvonex.Web.OAuth;

    using Services.Components.Password;

    using OAuthCredentials = Services.Components.InternetAccess.OAuth.OAuthCredentials;

    internal class TokenCredentialsService : ITokenCredentialsService
    {
        /// <summary>
        /// Static, so credentials stored through one instance are seen by all other instances.
        /// </summary>
        private static TokenCredentials runtimeCredentials;

        private readonly ITokenCredentialsSetting tokenCredentialsSetting;

        private readonly IStringProtector stringProtector;

        private readonly IClientCredentialsService clientCredentialsService;

        public TokenCredentialsService(
            ITokenCredentialsSetting tokenCredentialsSetting,
            IStringProtector stringProtector,
            IClientCredentialsService clientCredentialsService)
        {
            this.tokenCredentialsSetting = tokenCredentialsSetting;
            this.stringProtector = stringProtector;
            this.clientCredentialsService = clientCredentialsService;
        }

        public bool HasCredentials
        {
            get
            {
                // Both values are decrypted on each read; if either decryption fails, the
                // persisted credentials are cleared and this returns false.
                return !string.IsNullOrEmpty(this.GetUnprotectedString(this.tokenCredentialsSetting.Value.Token)) && !string.IsNullOrEmpty(this.GetUnprotectedString(this.tokenCredentialsSetting.Value.TokenSecret));
            }
        }

        public bool HasRuntimeCredentials
        {
            get { return runtimeCredentials != null; }
        }

        public TokenCredentials GetCredentials()
        {
            // Returns null rather than throwing when nothing usable is stored; the token and
            // secret are decrypted again below.
            if (!this.HasCredentials)
            {
                return null;
            }

            OAuthCredentials credentials = this.tokenCredentialsSetting.Value;

            string token = this.GetUnprotectedString(credentials.Token);
            string tokenSecret = this.GetUnprotectedString(credentials.TokenSecret);

            // Combines the stored user token with the client credentials fetched on each call.
            return new TokenCredentials(token, tokenSecret, this.clientCredentialsService.GetClientCredentials());
        }

        public TokenCredentials GetRuntimeCredentials()
        {
            return runtimeCredentials;
        }

        public void StoreCredentials(TokenCredentials tokenCredentials)
        {
            // Only the protected strings reach the setting; GetUnprotectedString reverses this on
            // read.
            string protectedToken = this.stringProtector.ProtectWithLocalComputer(tokenCredentials.Token);
            string protectedTokenSecret = this.stringProtector.ProtectWithLocalComputer(tokenCredentials.Secret);

            this.tokenCredentialsSetting.Value = new OAuthCredentials(protectedToken, protectedTokenSecret);
        }

        public void StoreRuntimeCredentials(TokenCredentials tokenCredentials)
        {
            runtimeCredentials = tokenCredentials;
        }

        public void RemoveCredentials()
        {
            this.tokenCredentialsSetting.Value = new OAuthCredentials();
        }

        public void RemoveRuntimeCredentials()
        {
            runtimeCredentials = null;
        }

        /// <summary>
        /// Only format and cryptographic errors are caught; any other exception from the protector
        /// reaches the caller. On either caught error the persisted credentials are replaced with
        /// an empty instance and null is returned, while runtime credentials are left as they are.
        /// </summary>
        private string GetUnprotectedString(string protectedString)
        {
            try
            {
                return this.stringProtector.UnprotectWithLocalComputer(protectedString);
            }
            catch (FormatException e)
            {
                Log.Info("Error with stored token. {0}", e);
            }
            catch (CryptographicException e)
            {
                Log.Info("Error with stored token. {0}", e);
            }

            this.RemoveCredentials();

            return null;
        }
    }
}
