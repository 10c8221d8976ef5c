namespace Tests.Services.InstallCameras
{
    using Autofac;

    using global::Services.Components.AudioConfiguration;
    using global::Services.Components.ImageConfiguration;
    using global::Services.Components.InstallCameras;
    using global::Services.Components.LightControl;
    using global::Services.Components.Time;

    using Xunit;

    public class CompositionTests
    {
        [Fact]
        public void TheInstallationTimeImageAudioAndLightServicesCompose()
        {
            using (var container = Container.Build())
            {
                Assert.NotNull(container.Resolve<IInstallService>());
                Assert.NotNull(container.Resolve<ITimeSyncService>());
                Assert.NotNull(container.Resolve<IDeviceNtpService>());
                Assert.NotNull(container.Resolve<IPosixTimeConverter>());
                Assert.NotNull(container.Resolve<ICaptureFrequencyService>());
                Assert.NotNull(container.Resolve<IAudioConfigurationService>());
                Assert.NotNull(container.Resolve<ILightControlService>());
            }
        }
    }
}
