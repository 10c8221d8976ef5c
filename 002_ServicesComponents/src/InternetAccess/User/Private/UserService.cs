/*
 * Fetches the current user's email and first and last names through the user client, using
 * credentials from the token credentials service. When there are no credentials, or the client
 * throws UserAccountWebException, it returns an empty UserAccountInfo instead of failing.
 */
namespace Services.Components.InternetAccess.User.Private
{
    using Telvonex.Core.Logging;
    using Telvonex.Web.Account;
    using OAuth;
    using System.Threading.Tasks;

    internal class UserService : IUserService
    {
        private readonly IUserClient userClient;
        private readonly ITokenCredentialsService tokenCredentialsService;

        public UserService(IUserClient userClient, ITokenCredentialsService tokenCredentialsService)
        {
            this.userClient = userClient;
            this.tokenCredentialsService = tokenCredentialsService;
        }

        public async Task<UserAccountInfo> GetUserAccountInfoAsync(System.Threading.CancellationToken ct)
        {
            Log.Info("Get user account info");

            // Without stored credentials there is nothing to send, so the client is never called.
            if (!tokenCredentialsService.HasCredentials)
                return new UserAccountInfo();

            try
            {
                var userInfo = await userClient.GetUserInfoAsync(tokenCredentialsService.GetCredentials(), ct);

                return new UserAccountInfo(userInfo.Email, userInfo.FirstName, userInfo.LastName);
            }
            catch (UserAccountWebException ex)
            {
                Log.Info("Could not get user info. {0}", ex);
            }

            // Reached only after a caught UserAccountWebException; any other exception, including
            // cancellation, still propagates to the caller.
            return new UserAccountInfo();
        }
    }
}
