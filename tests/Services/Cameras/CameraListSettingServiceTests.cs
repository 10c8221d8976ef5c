/*
 * Saves cameras through ICameraListSettingService while a newly added site is current, then reads
 * them back from a second container to show that the list was persisted.
 */
namespace Tests.Services.Cameras
{
    using System.Linq;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.Sites;

    using Xunit;

    public class CameraListSettingServiceTests
    {
        [Fact]
        public void TheSavedListSkipsDuplicatesAndSurvivesANewContainer()
        {
            var entrance = new StoredCamera(CameraId.NewId(), "Entrance", "127.0.0.1", 8081, "ACCC01", 0);
            var yard = new StoredCamera(CameraId.NewId(), "Yard", "127.0.0.1", 8082, "ACCC02", 0);
            var gate = new StoredCamera(CameraId.NewId(), "Gate", "127.0.0.1", 8083, "ACCC03", 0);
            using (var container = Container.BuildWithoutSettings())
            {
                var siteService = container.Resolve<ISiteService>();
                // The cameras are saved while Harbour is the current site.
                siteService.CurrentSite = siteService.AddNewSite("Harbour");
                var service = container.Resolve<ICameraListSettingService>();

                service.AddRange(new[] { entrance, yard });
                // This camera repeats the entrance's serial number and port, so AddRange skips it
                // and returns only the gate as added.
                var sameSerial = new StoredCamera(CameraId.NewId(), "Again", "127.0.0.1", 8081, "ACCC01", 0);
                Assert.Equal(new[] { gate.Id }, service.AddRange(new[] { sameSerial, gate }).Select(c => c.Id));

                Assert.Equal("Main entrance", service.RenameCamera(entrance, "Main entrance").Name);
                Assert.True(service.RemoveCamera(yard.Id));
                // Removing the same id a second time returns false, since nothing is left to
                // remove.
                Assert.False(service.RemoveCamera(yard.Id));
                // Reversing entrance then gate puts the gate first, the order checked in the new
                // container.
                service.ReorderCameras(service.Cameras.Reverse().ToList());
            }

            using (var container = Container.Build())
            {
                var cameras = container.Resolve<ICameraListSettingService>().Cameras;
                // The yard is gone, and the entrance keeps both its new name and its id.
                Assert.Equal(new[] { "Gate", "Main entrance" }, cameras.Select(c => c.Name));
                Assert.Equal(entrance.Id, cameras[1].Id);
            }
        }
    }
}
