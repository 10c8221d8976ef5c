namespace Tests.Services.Configuration
{
    using Autofac;

    using global::Services.Components.CameraCapabilities;
    using global::Services.Components.Configuration;
    using global::Services.Components.Configuration.Cameras;
    using global::Services.Components.EmailNotification;
    using global::Services.Components.EmailNotification.EmailTest;
    using global::Services.Components.MotionDetection.Vmd;
    using global::Services.Components.MotionDetection.Vmd2;
    using global::Services.Components.RecordConfiguration;
    using global::Services.Components.RecordSchedule;
    using global::Services.Components.StreamProfiles;

    using Xunit;

    public class CompositionTests
    {
        [Fact]
        public void TheConfigurationProfileCapabilityRecordingMotionAndEmailServicesCompose()
        {
            using (var container = Container.Build())
            {
                Assert.NotNull(container.Resolve<ICameraLimitService>());
                Assert.NotNull(container.Resolve<IConfigurationTaskBuilder>());
                Assert.NotNull(container.Resolve<IConfigurationErrorRepairer>());
                Assert.NotNull(container.Resolve<IVideoStreamOverlayService>());
                Assert.NotNull(container.Resolve<IStreamProfileService>());
                Assert.NotNull(container.Resolve<ICapabilitiesService>());
                Assert.NotNull(container.Resolve<IRecordConfigurationService>());
                Assert.NotNull(container.Resolve<IRecordScheduleService>());
                Assert.NotNull(container.Resolve<IMotionDetectionService>());
                Assert.NotNull(container.Resolve<IVmd2Service>());
                Assert.NotNull(container.Resolve<IEmailNotificationService>());
                Assert.NotNull(container.Resolve<IEmailTestService>());
            }
        }
    }
}
