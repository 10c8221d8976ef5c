/*
 * Checks a full log-in through the stored camera list of the current site. A wrong password gives
 * InvalidCredentials. A right one gives Ok and updates the camera service, the current user level,
 * the password service and the connection info, and it keeps the stored camera's Id. Once the
 * camera is gone, the same password gives NoContact.
 */
namespace Tests.Services.LogInLogOut
{
    using System.Linq;
    using System.Threading;

    using Autofac;

    using global::Core.Components.Settings;
    using global::Services.Components.Cameras;
    using global::Services.Components.DeviceConnection;
    using global::Services.Components.LogInLogOut;
    using global::Services.Components.Password;
    using global::Services.Components.Sites;
    using global::Services.Components.UserAccess;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Users;

    using Tests.Core.Discovery;

    using Xunit;

    public class LogInServiceTests
    {
        /// <summary>
        ///     A log-in also searches the LAN, so the test runs in a network namespace of its own.
        /// </summary>
        [Fact]
        public void ThePasswordLogsInWithItsLevelAndAWrongOneOrAnAbsentCameraDoesNot()
        {
            // Outside the namespace, the test starts a second run of itself inside and returns, so
            // the steps below only run inside.
            if (!NetworkNamespace.IsInside)
            {
                NetworkNamespace.RunInside(GetType());
                return;
            }

            var camera = SimulatedCameras.Add("127.0.0.1", 8401, "ACCC41", "P1448", "admin-pw");
            camera.SetUser(new User("operator", UserGroup.Viewer, password: "operator-pw"), false);
            using (var container = Container.BuildWithoutSettings())
            {
                // The discovery timeout is set to zero so that the LAN search each log-in makes
                // does not add waiting.
                container.Resolve<IApplicationSettingsRepository>().WriteSetting("DiscoveryTimeoutSetting", 0);
                var siteService = container.Resolve<ISiteService>();
                siteService.CurrentSite = siteService.AddNewSite("Harbour");
                // The stored camera points at the simulated camera's address, port 8401 and serial
                // ACCC41, which is how the log-in reaches it.
                var stored = new StoredCamera(CameraId.NewId(), "Entrance", "127.0.0.1", 8401, "ACCC41", 0);
                container.Resolve<ICameraListSettingService>().AddRange(new[] { stored });
                var logIn = container.Resolve<ILogInService>();

                Assert.Equal(LogInResult.InvalidCredentials, logIn.LogInAsync("wrong", false, CancellationToken.None).Result);
                // The operator account is matched from its password alone. Its user name then
                // shows up on the logged-in camera's credentials.
                Assert.Equal(LogInResult.Ok, logIn.LogInAsync("operator-pw", true, CancellationToken.None).Result);

                Assert.True(container.Resolve<ICameraService>().IsLoggedIn);
                Assert.Equal(UserAccessLevel.Operator, container.Resolve<ICurrentUserService>().CurrentUserAccessLevel);
                Assert.Equal("operator-pw", container.Resolve<IPasswordService>().Password);
                Assert.Equal(8401, container.Resolve<IConnectionInfoService>().GetConnectionInfo("ACCC41").Port);
                var loggedIn = container.Resolve<ICameraService>().Cameras.Single();
                // The logged-in camera keeps the Id of the stored entry instead of getting a new
                // one.
                Assert.Equal(stored.Id, loggedIn.Id);
                Assert.Equal("operator", loggedIn.Credentials.UserName);

                SimulatedCameras.Remove("127.0.0.1", 8401);
                // The camera list still holds the entry, but nothing answers at port 8401 any
                // more.
                Assert.Equal(LogInResult.NoContact, logIn.LogInAsync("operator-pw", false, CancellationToken.None).Result);
            }
        }
    }
}
