/*
 * Checks that a log-out raises LoggingOut while the session is still active, then clears it:
 * logged-in state, password and current user name. It also records the site being switched to and
 * marks that a log-out has happened.
 */
namespace Tests.Services.LogInLogOut
{
    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.LogInLogOut;
    using global::Services.Components.Password;
    using global::Services.Components.Sites;
    using global::Services.Components.UserAccess;

    using Xunit;

    public class LogOutServiceTests
    {
        [Fact]
        public void LoggingOutIsToldAndForgetsTheSession()
        {
            using (var container = Container.BuildWithoutSettings())
            {
                var cameraService = container.Resolve<ICameraService>();
                var currentUser = container.Resolve<ICurrentUserService>();
                // These three calls stand in for a completed log-in, so there is a session for the
                // log-out to clear.
                container.Resolve<IPasswordService>().SetPassword("secret", false);
                currentUser.SetCurrentUser(UserAccessLevel.Operator);
                cameraService.IsLoggedIn = true;
                var logOut = container.Resolve<ILogOutService>();
                var loggedInWhenTold = false;
                // The handler records IsLoggedIn at the moment of the notice. True below shows
                // that the event fires before the session is torn down.
                logOut.LoggingOut += (s, e) => loggedInWhenTold = cameraService.IsLoggedIn;
                var depot = new Site("Depot", System.Guid.NewGuid());

                // The site is kept by reference, as Assert.Same checks.
                logOut.LogOut(depot);

                Assert.True(loggedInWhenTold);
                Assert.True(logOut.HasLoggedOutAtLeastOnce);
                Assert.Same(depot, logOut.SwitchingToSite);
                Assert.False(cameraService.IsLoggedIn);
                Assert.Equal(string.Empty, container.Resolve<IPasswordService>().Password);
                Assert.Null(currentUser.CurrentUserName);
            }
        }
    }
}
