/*
 * Tests how the token credentials service stores tokens. The stored token is kept in a setting in
 * a different form, read back by a second container, and removed. A stored value that cannot be
 * decoded is dropped.
 */
namespace Tests.Services.InternetAccess
{
    using Autofac;

    using global::Services.Components.InternetAccess.OAuth;

    using Telvonex.Web.OAuth;

    using Xunit;

    public class TokenCredentialsServiceTests
    {
        [Fact]
        public void TheTokenIsStoredEncryptedReadBackByANewContainerAndRemoved()
        {
            var token = new TokenCredentials("token-1", "secret-1", new ClientCredentialsService().GetClientCredentials());
            using (var container = Container.BuildWithoutSettings())
            {
                var tokens = container.Resolve<ITokenCredentialsService>();
                Assert.False(tokens.HasCredentials);
                tokens.StoreCredentials(token);
                // Runtime credentials are kept too, and they are read back by the second container
                // as well.
                tokens.StoreRuntimeCredentials(new TokenCredentials("runtime", "runtime-secret", token.Client));

                // The setting does not hold the token in plain form.
                Assert.NotEqual("token-1", container.Resolve<ITokenCredentialsSetting>().Value.Token);
            }

            // This container reads back what the first one stored.
            using (var container = Container.Build())
            {
                var tokens = container.Resolve<ITokenCredentialsService>();
                Assert.Equal("token-1", tokens.GetCredentials().Token);
                Assert.Equal("secret-1", tokens.GetCredentials().Secret);
                Assert.Equal("runtime", tokens.GetRuntimeCredentials().Token);

                tokens.RemoveCredentials();
                tokens.RemoveRuntimeCredentials();

                Assert.Null(tokens.GetCredentials());
                Assert.False(tokens.HasRuntimeCredentials);
            }
        }

        [Fact]
        public void AnUnreadableStoredTokenIsRemoved()
        {
            using (var container = Container.BuildWithoutSettings())
            {
                var setting = container.Resolve<ITokenCredentialsSetting>();
                // Neither value is valid Base64, so the service cannot read it.
                setting.Value = new OAuthCredentials("not base64!", "not base64!");

                Assert.False(container.Resolve<ITokenCredentialsService>().HasCredentials);
                // Reading HasCredentials cleared the unreadable value from the setting.
                Assert.Null(setting.Value.Token);
            }
        }
    }
}
