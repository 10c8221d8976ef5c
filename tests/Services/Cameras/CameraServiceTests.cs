/*
 * Checks ICameraService together with the saved camera list and the CameraChanged events, and the
 * composer that turns a stored camera into one with credentials. The event handlers record each
 * event as text in arrival order, so the final list shows both which events fired and in what
 * sequence.
 */
namespace Tests.Services.Cameras
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.Sites;

    using Xunit;

    public class CameraServiceTests
    {
        [Fact]
        public void AddedCamerasReachBothListsAndEveryChangeIsTold()
        {
            using (var container = Container.BuildWithoutSettings())
            {
                var siteService = container.Resolve<ISiteService>();
                siteService.CurrentSite = siteService.AddNewSite("Harbour");
                var told = new List<string>();
                var changed = container.Resolve<CameraChanged>();
                // Each event is written as its action and count or as its first camera's name,
                // which makes the expected sequence a plain list of strings.
                changed.CollectionChanged += (s, e) => told.Add(e.Action + " " + e.Cameras.Count);
                changed.CamerasChanged += (s, e) => told.Add("Changed " + e.Cameras[0].Name);
                changed.CamerasReordered += (s, e) => told.Add("Reordered " + e.Cameras[0].Name);

                var credentials = new NetworkCredential("root", "secret");
                var entrance = new AddableCamera(CameraId.NewId(), "Entrance", "203.0.113.5", 80, "ACCC01", credentials, 0, "127.0.0.1");
                var yard = new AddableCamera(CameraId.NewId(), "Yard", "127.0.0.1", 8082, "ACCC02", credentials, 0, null);
                container.Resolve<IAddCameraService>().AddCameras(new[] { entrance, yard });

                var cameraService = container.Resolve<ICameraService>();
                Assert.Equal("127.0.0.1", container.Resolve<ICameraListSettingService>().Cameras[0].Address);
                Assert.Equal("203.0.113.5", cameraService.TryGetCamera(entrance.Id).Address);
                cameraService.ChangeName(yard.Id, "Back yard");
                cameraService.ChangePassword(entrance.Id, "new");
                // Reversing puts Back yard first, the first camera named in the Reordered event.
                cameraService.ReorderCameras(cameraService.Cameras.Reverse().ToList());
                cameraService.Remove(entrance.Id);

                Assert.Equal(new[] { "Back yard" }, cameraService.Cameras.Select(c => c.Name));
                Assert.Null(cameraService.TryGetCamera(entrance.Id));
                // One Add event covers both cameras, the rename and the password change each raise
                // a Changed event, then come one Reordered and one Remove event.
                Assert.Equal(new[] { "Add 2", "Changed Back yard", "Changed Entrance", "Reordered Back yard", "Remove 1" }, told);
            }
        }

        [Fact]
        public void TheComposerGivesSavedCamerasTheLoggedInCredentials()
        {
            using (var container = Container.BuildWithoutSettings())
            {
                // The password and an Operator user are set before composing, since the composer
                // takes the credentials from them.
                container.Resolve<global::Services.Components.Password.IPasswordService>().SetPassword("secret", false);
                container.Resolve<global::Services.Components.UserAccess.ICurrentUserService>().SetCurrentUser(global::Services.Components.UserAccess.UserAccessLevel.Operator);
                var composer = container.Resolve<ICameraListComposer>();
                var stored = new StoredCamera(CameraId.NewId(), "Gate", "127.0.0.1", 8083, "ACCC03", 1);

                var camera = composer.ComposeCamera(stored);

                // The user name is the operator level in lower case, the password comes from the
                // password service and the port is copied from the stored camera.
                Assert.Equal("operator", camera.Credentials.UserName);
                Assert.Equal("secret", camera.Credentials.Password);
                Assert.Equal(8083, camera.Port);
                // Decomposing the composed camera gives back the stored camera's id.
                Assert.Equal(stored.Id, composer.DecomposeCamera(camera).Id);
            }
        }
    }
}
