namespace Tests.Services.InternetAccess
{
    using System.Threading;

    using Autofac;

    using global::Services.Components.InternetAccess.OAuth;
    using global::Services.Components.InternetAccess.User;

    using Telvonex.Web.OAuth;

    using Xunit;

    public class UserServiceTests
    {
        [Fact]
        public void TheSignedInUsersEmailAndNamesAreGivenAndNothingForAnUnknownToken()
        {
            using (var container = Container.BuildWithoutSettings())
            {
                var token = Cloud.SignIn(container);
                var users = container.Resolve<IUserService>();

                var info = users.GetUserAccountInfoAsync(CancellationToken.None).Result;

                Assert.Equal(new[] { "ann@example.com", "Ann", "Lee" }, new[] { info.Email, info.FirstName, info.LastName });
                container.Resolve<ITokenCredentialsService>().StoreCredentials(new TokenCredentials("unknown", token.Secret, token.Client));
                Assert.Null(users.GetUserAccountInfoAsync(CancellationToken.None).Result.Email);
            }
        }
    }
}
