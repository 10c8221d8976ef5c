/*
 * Checks that the user service returns the signed-in cloud account's email and names. With an
 * unknown token it gives an info whose Email is null instead of failing.
 */
namespace Tests.Services.InternetAccess
{
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.InternetAccess.OAuth;
    using global::Services.Components.InternetAccess.User;

    using Telvonex.Web.OAuth;

    using Xunit;

    public class UserServiceTests
    {
        [Fact]
        public async Task TheSignedInUsersEmailAndNamesAreGivenAndNothingForAnUnknownToken()
        {
            using (var container = Container.BuildWithoutSettings())
            {
                var token = Cloud.SignIn(container);
                var users = container.Resolve<IUserService>();

                var info = await users.GetUserAccountInfoAsync(CancellationToken.None);

                Assert.Equal(new[] { "ann@example.com", "Ann", "Lee" }, new[] { info.Email, info.FirstName, info.LastName });
                // Swaps in a token string the cloud refuses, keeping the secret and client.
                container.Resolve<ITokenCredentialsService>().StoreCredentials(new TokenCredentials("unknown", token.Secret, token.Client));
                Assert.Null((await users.GetUserAccountInfoAsync(CancellationToken.None)).Email);
            }
        }
    }
}
