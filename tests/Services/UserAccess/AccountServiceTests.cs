/*
 * Tests the account service against a simulated camera on port 8301 and tests the current-user
 * service. The operator and viewer accounts go from absent to added, updated and removed, and the
 * current user name follows the level that is set.
 */
namespace Tests.Services.UserAccess
{
    using System.Net;

    using Autofac;

    using global::Services.Components.UserAccess;

    using Telvonex.Vapix;

    using Xunit;

    public class AccountServiceTests
    {
        [Fact]
        public void TheOperatorAndViewerAccountsAreReadAddedUpdatedAndRemoved()
        {
            SimulatedCameras.Add("127.0.0.1", 8301, "ACCC31", "P1448", "admin-pw");
            var device = new VapixDevice("127.0.0.1", 8301, new NetworkCredential("root", "admin-pw"));
            using (var container = Container.Build())
            {
                var service = container.Resolve<IAccountService>();
                // The async calls are awaited with Result, which blocks until the camera answers.
                Assert.Equal(AccountExist.No, service.GetAccountStatesAsync(device).Result.OperatorAccount.AccountExist);

                Assert.True(service.AddOrUpdateOperatorAccountAsync(device, "operator-pw", true).Result);
                Assert.True(service.AddOrUpdateViewerAccountAsync(device, "pass", false).Result);
                // The second call updates the viewer that already exists, so the later state shows
                // CanUsePtz true.
                Assert.True(service.AddOrUpdateViewerAccountAsync(device, "pass", true).Result);
                var states = service.GetAccountStatesAsync(device).Result;
                Assert.True(states.OperatorAccount.HasPassword);
                Assert.True(states.OperatorAccount.CanUsePtz);
                Assert.False(states.ViewerAccount.HasPassword);
                Assert.True(states.ViewerAccount.CanUsePtz);

                Assert.True(service.RemoveViewerAccountAsync(device).Result);
                // The viewer is already gone, so a second removal reports false.
                Assert.False(service.RemoveViewerAccountAsync(device).Result);
                // No camera listens on port 8302, so the state comes back marked as a failure
                // instead of throwing.
                Assert.True(service.GetAccountStatesAsync(new VapixDevice("127.0.0.1", 8302, device.Credentials)).Result.IsFailure);
            }
        }

        [Fact]
        public void TheCurrentUserNameFollowsTheLevel()
        {
            using (var container = Container.Build())
            {
                var service = container.Resolve<ICurrentUserService>();
                // The name is null until a level has been set.
                Assert.Null(service.CurrentUserName);
                service.SetCurrentUser(UserAccessLevel.Administrator);
                Assert.Equal("admin", service.CurrentUserName);
            }
        }
    }
}
