/*
 * Checks NAS setup against fake QNAP and Buffalo devices. A configuration is built for a list of
 * cameras and then applied. Each camera gets a NAS user named acc plus its lower-case serial, with
 * a password and a quota. Existing users keep their passwords, cameras set up by hand are refused,
 * and admin credentials are checked. It also checks how the admin page address is formed from SSDP
 * device data.
 */
namespace Tests.Services.NetworkAttachedStorage
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Core.Components.SsdpDiscovery;
    using global::Services.Components.NetworkAttachedStorage;
    using global::Services.Components.NetworkShares;

    using Tests.Core.NetworkAttachedStorage;

    using Xunit;

    public class NasServiceTests
    {
        private const string Host = "127.0.0.1";
        /// <summary>
        /// None is a short form of CancellationToken.None, passed to every call here.
        /// </summary>
        private static readonly CancellationToken None = CancellationToken.None;
        private static readonly NetworkCredential Admin = new NetworkCredential("admin", "secret");

        [Fact]
        public void ANasIsPreparedWithAUserPerCameraAndACameraFolderIsRemoved()
        {
            using (var qnap = new FakeQnap())
            using (var container = Container.Build())
            {
                var nas = container.Resolve<INasService>();
                Assert.True(nas.IsAutoConfigurableNasAsync(Host, None).Result);
                var cameras = new[] { new CameraNasInfo("ACCC01", true), new CameraNasInfo("ACCC02", true) };

                // The configuration is built first and then applied, with both tasks blocked on by
                // Result.
                var result = nas.ConfigureNasAsync(nas.BuildNasConfigurationAsync(Host, Admin, "recordings", cameras, None).Result, None).Result;

                Assert.Equal(NasCommunicationResult.Ok, result.NasCommunicationResult);
                // ACCC01 becomes user accaccc01 and ACCC02 becomes accaccc02, both with the status
                // Added.
                Assert.Equal(new[] { "accaccc01 Added", "accaccc02 Added" }, result.CameraNasUsers.Select(u => u.UserName + " " + u.UserConfigurationStatus));
                // The password reported for the first user is the one the fake NAS stored.
                Assert.Equal(result.CameraNasUsers.First().Password, qnap.Passwords["accaccc01"]);
                // With two cameras, the second camera's quota is half of the fake's free space.
                Assert.Equal(FakeNas.FreeMb / 2, qnap.QuotasMb["accaccc02"]);
                // Setup turns quota on and turns the recycle bin and media library off.
                Assert.True(qnap.Quota && !qnap.RecycleBin && !qnap.MediaLibrary);

                qnap.Folders.Add("/recordings/ACCC01");
                // The camera's folder under the recordings share is deleted, and only
                // /recordings/cam1 remains.
                Assert.True(nas.DeleteCameraFromNasAsync(new CameraNasInfo("ACCC01", Admin, "recordings", Host), None).Result);
                Assert.Equal(new[] { "/recordings/cam1" }, qnap.Folders);
            }
        }

        [Fact]
        public void ACameraKeepsItsPasswordAManuallySetCameraIsRefusedAndCredentialsAreChecked()
        {
            using (var buffalo = new FakeBuffalo())
            using (var container = Container.Build())
            {
                var nas = container.Resolve<INasService>();
                // An account for ACCC01 already exists on the NAS with the password old and a 1024
                // MB quota.
                buffalo.Passwords["accaccc01"] = "old";
                buffalo.QuotasMb["accaccc01"] = 1024;
                var recording = new CameraNasInfo("ACCC01", new NetworkCredential("accaccc01", "old"), "recordings", Host);

                // ACCC01 is passed with its existing NAS credentials, so the build lists it among
                // the existing users.
                var configuration = nas.BuildNasConfigurationAsync(Host, Admin, "recordings", new[] { recording, new CameraNasInfo("ACCC02", true) }, None).Result;
                var result = nas.ConfigureNasAsync(configuration, None).Result;

                Assert.Equal(new[] { "ACCC01" }, configuration.CameraSerialsWithExistingNasUsers);
                Assert.Equal(new[] { "accaccc01 Modified", "accaccc02 Added" }, result.CameraNasUsers.Select(u => u.UserName + " " + u.UserConfigurationStatus));
                // The existing user is modified but keeps its old password.
                Assert.Equal("old", buffalo.Passwords["accaccc01"]);

                var manual = new CameraNasInfo("ACCC03", new NetworkCredential("someone", "pw"), "recordings", Host);
                // The user name someone does not follow the per-camera naming, and a list holding
                // it is refused.
                Assert.Equal(NasCommunicationResult.ContainsManualConfiguredCameras, nas.BuildNasConfigurationAsync(Host, Admin, "recordings", new[] { manual }, None).Result.NasCommunicationResult);
                Assert.Equal(NasCommunicationResult.AuthenticationError, nas.ValidateCredentialsAsync(new NetworkCredential("admin", "wrong"), Host, None).Result);
                Assert.Equal(NasCommunicationResult.Ok, nas.ValidateCredentialsAsync(Admin, Host, None).Result);
            }

            using (var container = Container.Build())
            {
                // The fake NAS has been disposed, so nothing answers at Host and the check gives
                // CommunicationError.
                Assert.Equal(NasCommunicationResult.CommunicationError, container.Resolve<INasService>().ValidateCredentialsAsync(Admin, Host, None).Result);
            }
        }

        [Fact]
        public void TheAdminPageIsTheNasAddressOrElseItsHost()
        {
            using (var container = Container.Build())
            {
                var helper = container.Resolve<IAdminPageHelper>();
                var description = new Uri("http://192.0.2.7:5000/description.xml");

                // A full URL with a port is used as it stands, ending in a slash.
                Assert.Equal("http://192.0.2.7:8080/", helper.GetAdminPage(new SsdpDevice("NAS", "Maker", "http://192.0.2.7:8080", "nas", description, "M", "uuid:1", null, "S1")));
                Assert.Equal("http://192.0.2.7", helper.GetAdminPage(new SsdpDevice("NAS", "Maker", "192.0.2.7", "nas", description, "M", "uuid:1", "nas.local", "S1")));
            }
        }
    }
}
