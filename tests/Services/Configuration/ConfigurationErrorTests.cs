/*
 * Tests how configuration errors are found and repaired on cameras from the test container. One
 * test asks the validator which stream profile names count as valid for a camera, and whether its
 * default profiles are missing. The other breaks an installed camera's recording rules and
 * profiles through the action rule and stream profile services. It then checks that the repairer
 * brings the configuration back to a working state that the builder reads as Ok.
 */
namespace Tests.Services.Configuration
{
    using System.Linq;
    using System.Threading;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.Configuration.Cameras;
    using global::Services.Components.RecordConfiguration;
    using global::Services.Components.StreamProfiles;

    using Xunit;

    public class ConfigurationErrorTests
    {
        [Fact]
        public void OnlyTheSourcesDefaultProfileNamesAreValidAndBothMustBeThere()
        {
            using (var container = Container.Build())
            {
                var validator = container.Resolve<IConfigurationErrorValidator>();
                var camera = new VapixCamera("S", "127.0.0.1", 80, null, 1, true, false);
                var high = container.Resolve<IStreamProfileSettingsService>().GetDefaultHighStreamProfile(camera);

                // For this camera the suffixed name is accepted and the plain name is rejected.
                Assert.True(validator.IsValidStreamProfile(camera, "ACC_Low2"));
                Assert.False(validator.IsValidStreamProfile(camera, "ACC_Low"));
                // Only the high default profile is passed, so the low one counts as missing and
                // the check returns true.
                Assert.True(validator.IsDefaultStreamProfilesMissing(camera, new[] { high }));
            }
        }

        [Fact]
        public void ABrokenRecordingSetupIsRepaired()
        {
            using (var container = Container.Build())
            {
                var camera = InstalledCameras.Add(container, 8815, "ACCE55");
                var vapixCamera = InstalledCameras.ToVapixCamera(camera);
                var actionRules = container.Resolve<IActionRuleService>();
                var profiles = container.Resolve<IStreamProfileService>();
                // The damage takes three steps. The motion rule is removed, the continuous rule is
                // pointed at another profile, and the low profile is deleted. The builder reads
                // the result as a configuration error.
                var rules = actionRules.ListAllRecordingActionRulesOnDeviceAsync(vapixCamera, CancellationToken.None).Result.ToList();
                var continuous = rules.Single(r => r.Name == "ACC_ContinuousRecording");
                actionRules.RemoveActionRulesAsync(vapixCamera, rules.Where(r => r.Name == "ACC_MotionRecording"), CancellationToken.None).Wait();
                actionRules.UpdateActionRulesAsync(vapixCamera, new[] { actionRules.TryUpdateActionRuleWithStreamProfile(vapixCamera, continuous, "Quality") }, CancellationToken.None).Wait();
                profiles.RemoveStreamProfilesAsync(vapixCamera, profiles.GetStreamProfilesAsync(vapixCamera, new[] { "ACC_Low" }, CancellationToken.None).Result).Wait();
                var builder = container.Resolve<IConfigurationTaskBuilder>();
                // Read before the repair so the two statuses can be compared.
                var broken = builder.GetCameraConfigurationAsync(camera).Result;

                container.Resolve<IConfigurationErrorRepairer>().RepairConfigurationErrorAsync(vapixCamera).Wait();

                var repaired = builder.GetCameraConfigurationAsync(camera).Result;
                Assert.Equal(ConfigurationStatus.ConfigurationError, broken.Status);
                Assert.Equal(ConfigurationStatus.Ok, repaired.Status);
                // After the repair, continuous recording is back on the low profile and motion
                // recording on the high one, which undoes each step of the damage.
                Assert.Equal("ACC_Low", repaired.ContinuousRecordConfiguration.StreamProfile.Name);
                Assert.Equal("ACC_High", repaired.MotionRecordConfiguration.StreamProfile.Name);
            }
        }
    }
}
