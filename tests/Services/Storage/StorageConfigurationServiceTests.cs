/*
 * A camera with a Vfat SD card inserted offers exactly one storage configuration, the SD card,
 * with no cleanup age. Applying that configuration leaves the disk as Ext4 and mounted. Reading
 * the configurations again then shows a cleanup age of 7.
 */
namespace Tests.Services.Storage
{
    using System.Linq;
    using System.Net;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.Storage;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Disks;

    using Xunit;

    public class StorageConfigurationServiceTests
    {
        [Fact]
        public void AVfatSdCardIsOfferedAndPreparedForRecording()
        {
            var simulated = TestCameras.AddFactoryCamera(8421, "ACCC61");
            // The card starts as Vfat, so the Ext4 assertion below shows that
            // SetStorageConfigurationAsync reformatted it.
            simulated.InsertSdCard(DiskFileSystem.Vfat, true);
            var camera = new Camera(CameraId.NewId(), "Yard", "127.0.0.1", 8421, "ACCC61", new NetworkCredential("root", "pass"), 0);
            using (var container = Container.Build())
            {
                var service = container.Resolve<IStorageConfigurationService>();
                // Single throws if zero or several configurations are offered, so this also checks
                // that the card is the only one.
                var offered = service.RetrieveStorageConfigurationsAsync(camera, default(System.Threading.CancellationToken)).Result.Single();
                Assert.True(offered.IsSDCard);
                Assert.Null(offered.CleanUpMaxAgeForDisk);

                var prepared = service.SetStorageConfigurationAsync(offered, camera).Result;

                Assert.Equal(DiskFileSystem.Ext4, prepared.Disk.FileSystem);
                Assert.Equal(DiskConnectionStatus.Mounted, prepared.Disk.Status);
                // The age is read from a fresh retrieval, not from the prepared result, so it
                // reflects the camera's state after preparation.
                Assert.Equal(7, service.RetrieveStorageConfigurationsAsync(camera, default(System.Threading.CancellationToken)).Result.Single().CleanUpMaxAgeForDisk);
            }
        }
    }
}
