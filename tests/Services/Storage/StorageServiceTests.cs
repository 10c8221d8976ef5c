/*
 * Covers storage at two levels. IStorageConfigurationService creates and updates a network share
 * configuration. IStorageService runs the step-by-step calls directly: connect, bind, mount,
 * unmount, format, cleanup, unbind and test. IPrepareStorageService replaces a bound share and
 * refuses a card that no longer matches. Each test uses its own camera port, so the tests do not
 * share camera state.
 */
namespace Tests.Services.Storage
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.Storage;

    using Tests.Core.NetworkAttachedStorage;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Disks;

    using Xunit;

    public class StorageServiceTests
    {
        /// <summary>
        /// The camera and the network share host both use loopback, so the share's host is the same
        /// address as the camera's.
        /// </summary>
        private const string Address = "127.0.0.1";
        private static readonly NetworkCredential Root = new NetworkCredential("root", "pass");

        [Fact]
        public void ANewNetworkShareIsBoundAndMountedAndThenKeptWithItsOwnCleanupAge()
        {
            TestCameras.AddFactoryCamera(8901, "ACCC91");
            var camera = new Camera(CameraId.NewId(), "Gate", Address, 8901, "ACCC91", Root, 0);
            // FakeQnap lives for the whole block and is disposed after the container, since
            // stacked usings dispose in reverse order.
            using (new FakeQnap())
            using (var container = Container.Build())
            {
                var service = container.Resolve<IStorageConfigurationService>();
                // A new share given with credentials comes back as a network share that is
                // auto-configurable and already mounted.
                var created = service.SetStorageConfigurationAsync(new StorageConfiguration(new NetworkShareInfo("NAS", Address, "recordings", "cam", "pw")), camera).Result;
                Assert.True(created.IsNetworkShare && created.IsAutoConfigurable);
                Assert.Equal(DiskConnectionStatus.Mounted, created.Disk.Status);

                var offered = service.RetrieveStorageConfigurationsAsync(camera, CancellationToken.None).Result.Single(c => c.IsNetworkShare);
                // The share starts with a cleanup age of 30, whereas the SD card in the other
                // storage test gets 7.
                Assert.Equal(30, offered.CleanUpMaxAgeForDisk);
                // Only the age is changed and the configuration applied again; the returned share
                // name shows it is the same share, and the next line reads 5 back.
                offered.CleanUpMaxAgeForDisk = 5;
                Assert.Equal("recordings", service.SetStorageConfigurationAsync(offered, camera).Result.NetworkShareInfo.ShareName);
                Assert.Equal(5, service.RetrieveStorageConfigurationsAsync(camera, CancellationToken.None).Result.Single(c => c.IsNetworkShare).CleanUpMaxAgeForDisk);
            }
        }

        [Fact]
        public void DisksAndSharesAreListedMountedFormattedBoundAndCleanedUp()
        {
            var simulated = TestCameras.AddFactoryCamera(8902, "ACCC92");
            using (var container = Container.Build())
            {
                var storage = container.Resolve<IStorageService>();
                // Order matters: connecting returns a share id, binding that id returns the disk
                // id, and that disk id is what gets mounted.
                var shareId = storage.ConnectNetworkShareAsync(Address, 8902, Root, new NetworkShareInfo("NAS", Address, "recordings")).Result;
                var diskId = storage.BindNetworkShareAsync(Address, 8902, Root, shareId).Result;
                storage.MountDiskAsync(Address, 8902, Root, diskId).Wait();
                // The factory camera already has a mounted SD_DISK, which is listed ahead of the
                // newly mounted share.
                Assert.Equal(new[] { "SD_DISK Mounted", "NetworkShare Mounted" }, storage.GetConfigurableDisksAsync(Address, 8902, Root).Result.Select(d => d.Id + " " + d.Status));

                // The card is unmounted before it is formatted as Vfat.
                storage.UnmountDiskAsync(Address, 8902, Root, "SD_DISK").Wait();
                storage.FormatDiskAsync(Address, 8902, Root, "SD_DISK", DiskFileSystem.Vfat).Wait();
                // No age is passed, and the read at the end returns 7, so leaving the age out
                // gives 7; S0 is the group id that goes with SD_DISK.
                storage.SetAutomaticDiskCleanupAsync(Address, 8902, Root, "S0").Wait();
                storage.UnbindNetworkShareAsync(Address, 8902, Root, shareId).Wait();

                // After unbinding, the camera's disk list holds only the card, now Vfat.
                Assert.Equal(DiskFileSystem.Vfat, simulated.GetDisks().Single().FileSystem);
                Assert.Equal(7, storage.GetAutomaticDiskCleanupMaxAgeAsync(Address, 8902, Root, "S0").Result);
                // Unbinding keeps the share listed, only no longer bound.
                Assert.False(storage.ListNetworkSharesAsync(Address, 8902, Root, CancellationToken.None).Result.Single().IsBound);
                // No FakeQnap runs in this test, and testing the share reports failure.
                Assert.False(storage.TestNetworkShareAsync(Address, 8902, Root, new NetworkShareInfo("NAS", Address, "recordings"), CancellationToken.None).Result.IsSuccessful);
                // An age of 7001 is refused; ThrowsAnyAsync also accepts types derived from
                // ArgumentException, and Wait surfaces a failed assertion.
                Assert.ThrowsAnyAsync<ArgumentException>(() => storage.SetAutomaticDiskCleanupAsync(Address, 8902, Root, "S0", 7001)).Wait();
            }
        }

        [Fact]
        public void ANewShareReplacesTheBoundOneAndASwappedSdCardIsNotTouched()
        {
            var simulated = TestCameras.AddFactoryCamera(8903, "ACCC93");
            using (var container = Container.Build())
            {
                var prepare = container.Resolve<IPrepareStorageService>();
                // Preparing a second share, here with an extra argument of 3, leaves the first
                // share listed but unbound and only the second bound.
                prepare.PrepareNewNetworkShareAsync(Address, 8903, Root, new NetworkShareInfo("First", Address, "one")).Wait();
                prepare.PrepareNewNetworkShareAsync(Address, 8903, Root, new NetworkShareInfo("Second", Address, "two"), 3).Wait();
                Assert.Equal(new[] { "First False", "Second True" }, simulated.GetShares().Select(s => s.NiceName + " " + s.IsBound));

                var camera = new Camera(CameraId.NewId(), "Gate", Address, 8903, "ACCC93", Root, 0);
                // A hand-built configuration claims the card is Vfat while the camera's card is
                // Ext4.
                var vfatCard = new StorageConfiguration(new Disk("SD_DISK", "S0", true, DiskConnectionStatus.Mounted, DiskFileSystem.Vfat));
                // Wait wraps the failure in AggregateException, whose inner
                // StorageConfigurationException in turn wraps the PrepareStorageException.
                var refused = Assert.Throws<AggregateException>(() => container.Resolve<IStorageConfigurationService>().SetStorageConfigurationAsync(vfatCard, camera).Wait());
                Assert.IsType<PrepareStorageException>(Assert.IsType<StorageConfigurationException>(refused.InnerException).InnerException);
                // The refused preparation leaves the card's file system as it was.
                Assert.Equal(DiskFileSystem.Ext4, simulated.GetDisks().First().FileSystem);
            }
        }
    }
}
