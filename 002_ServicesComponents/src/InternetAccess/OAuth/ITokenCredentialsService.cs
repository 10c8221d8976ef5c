namespace Services.Components.InternetAccess.OAuth
{
    using Telvonex.Web.OAuth;

    /// <summary>
    ///     The cloud sign-in token: one kept encrypted for this computer in the settings, and one
    ///     kept only while the program runs.
    /// </summary>
    public interface ITokenCredentialsService
    {
        /// <summary>Gets whether a readable token is stored; an unreadable one is removed.</summary>
        bool HasCredentials { get; }

        /// <summary>Gets whether a runtime token is kept.</summary>
        bool HasRuntimeCredentials { get; }

        /// <summary>Gives the stored token, or null.</summary>
        TokenCredentials GetCredentials();

        /// <summary>Gives the runtime token, or null.</summary>
        TokenCredentials GetRuntimeCredentials();

        /// <summary>Stores the token encrypted for this computer.</summary>
        void StoreCredentials(TokenCredentials tokenCredentials);

        /// <summary>Keeps the token until the program ends or it is removed.</summary>
        void StoreRuntimeCredentials(TokenCredentials tokenCredentials);

        void RemoveCredentials();

        void RemoveRuntimeCredentials();
    }
}
