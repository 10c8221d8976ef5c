/*
 * Builds the full container and resolves ten storage, NAS, recording, playback, export, snapshot
 * and camera-removal services. The test fails if any of them cannot be composed.
 */
namespace Tests.Services.Storage
{
    using Autofac;

    using global::Services.Components.Cameras.Remove;
    using global::Services.Components.NetworkAttachedStorage;
    using global::Services.Components.NetworkShares;
    using global::Services.Components.Playback;
    using global::Services.Components.RecordingExport;
    using global::Services.Components.Recordings;
    using global::Services.Components.Snapshot;
    using global::Services.Components.Storage;

    using Xunit;

    public class CompositionTests
    {
        [Fact]
        public void TheStorageRecordingPlaybackExportSnapshotAndRemovalServicesCompose()
        {
            using (var container = Container.Build())
            {
                // Autofac's Resolve throws when a service is unregistered or one of its
                // dependencies cannot be built, so a broken registration fails on the Resolve call
                // before the null check runs.
                Assert.NotNull(container.Resolve<IStorageConfigurationService>());
                Assert.NotNull(container.Resolve<IPrepareStorageService>());
                Assert.NotNull(container.Resolve<INasService>());
                Assert.NotNull(container.Resolve<IAdminPageHelper>());
                Assert.NotNull(container.Resolve<IRecordingService>());
                Assert.NotNull(container.Resolve<IPlaybackService>());
                Assert.NotNull(container.Resolve<IRecordingClipService>());
                Assert.NotNull(container.Resolve<IFilePlayerExporter>());
                Assert.NotNull(container.Resolve<ISnapshotService>());
                Assert.NotNull(container.Resolve<IRemoveCameraService>());
            }
        }
    }
}
