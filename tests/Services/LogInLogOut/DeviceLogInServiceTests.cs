/*
 * Checks device log-in against simulated cameras. One password picks one account: admin, operator
 * and viewer passwords map to their levels, and a wrong password gives InvalidCredentials with
 * level None. A remote log-in fails with NoContact, and a serial that differs from the camera's
 * throws WrongDeviceException.
 */
namespace Tests.Services.LogInLogOut
{
    using System.Threading;

    using Autofac;

    using global::Services.Components.DeviceConnection;
    using global::Services.Components.LogInLogOut;
    using global::Services.Components.UserAccess;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Users;

    using Xunit;

    public class DeviceLogInServiceTests
    {
        [Theory]
        [InlineData("admin-pw", LogInResultForDevice.Ok, UserAccessLevel.Administrator)]
        [InlineData("operator-pw", LogInResultForDevice.Ok, UserAccessLevel.Operator)]
        [InlineData("viewer-pw", LogInResultForDevice.Ok, UserAccessLevel.Viewer)]
        [InlineData("wrong", LogInResultForDevice.InvalidCredentials, UserAccessLevel.None)]
        public void ThePasswordGivesTheLevelOfItsAccount(string password, LogInResultForDevice result, UserAccessLevel level)
        {
            // Each theory case registers the camera on port 8201 under serial ACCC21. The log-in
            // below passes only a password and no user name, so the service itself must find the
            // account that the password matches.
            var camera = SimulatedCameras.Add("127.0.0.1", 8201, "ACCC21", "P1448", "admin-pw");
            camera.SetUser(new User("admin", UserGroup.Admin, password: "admin-pw"), false);
            // This account is put in UserGroup.Viewer, yet its password is expected to give the
            // Operator level, so the level cannot come from the group alone.
            camera.SetUser(new User("operator", UserGroup.Viewer, password: "operator-pw"), false);
            camera.SetUser(new User("viewer", UserGroup.Viewer, password: "viewer-pw"), false);
            using (var container = Container.Build())
            {
                // The connection info names the same serial, address and port as the simulated
                // camera. Result blocks until the log-in task ends.
                var logIn = container.Resolve<IDeviceLogInService>().TryLogInAsync(new DeviceConnectionInfo("ACCC21", "127.0.0.1", 8201), password, CancellationToken.None).Result;
                Assert.Equal(result, logIn.LogInResult);
                Assert.Equal(level, logIn.UserAccessLevel);
            }
        }

        [Fact]
        public void AnAbsentCameraGivesNoContactAndAnotherCameraIsTheWrongDevice()
        {
            SimulatedCameras.Add("127.0.0.1", 8202, "ACCC22", "P1448", "admin-pw").SetUser(new User("admin", UserGroup.Admin, password: "admin-pw"), false);
            using (var container = Container.Build())
            {
                var service = container.Resolve<IDeviceLogInService>();
                // The remote log-in is aimed at an address ending in the reserved .invalid domain,
                // which never resolves, so the result is NoContact even though the local camera is
                // running.
                var remote = service.TryRemoteLogInAsync(new DeviceConnectionInfo("ACCC22", "127.0.0.1", 8202), "admin-pw", CancellationToken.None).Result;
                Assert.Equal(LogInResultForDevice.NoContact, remote.LogInResult);
                Assert.EndsWith(".remote.telvonex.invalid", remote.DeviceConnectionInfo.Address);

                // The camera at 8202 reports serial ACCC22, not ACCC99. Result wraps the task's
                // fault in an AggregateException, so the test checks the InnerException.
                var wrong = Assert.Throws<System.AggregateException>(() => service.TryLogInAsync(new DeviceConnectionInfo("ACCC99", "127.0.0.1", 8202), "admin-pw", CancellationToken.None).Result);
                Assert.IsType<WrongDeviceException>(wrong.InnerException);
            }
        }
    }
}
