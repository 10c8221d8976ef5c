namespace Services.Components.InternetAccess.OAuth
{
    using Core.Components.Settings;

    /// <summary>
    ///     The cloud sign-in token, encrypted; empty when none is stored.
    /// </summary>
    public interface ITokenCredentialsSetting : IReadWriteSetting<OAuthCredentials>
    {
    }

    internal class TokenCredentialsSetting : ApplicationSetting<OAuthCredentials>, ITokenCredentialsSetting
    {
        public TokenCredentialsSetting()
            : base(new OAuthCredentials())
        {
        }
    }
}
