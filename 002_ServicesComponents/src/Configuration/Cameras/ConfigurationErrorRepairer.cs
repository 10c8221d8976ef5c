/*
 * Repairs a camera's recording setup in two stages: it asks for the default stream profiles to be
 * created, then checks the continuous and motion recording action rules on the device. Each rule
 * is found by the exact name the name builder gives for the camera. A missing rule is installed
 * with a storage ID taken from another recording rule. A rule whose stream profile is not one of
 * the defaults is rewritten to use the default low profile (continuous) or high profile (motion).
 * A VapixException from any step is logged as a warning and not rethrown.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.ActionRules;
using Services.Components.Cameras;
using Services.Components.InstallCameras;
using Services.Components.RecordConfiguration;
using Services.Components.StreamProfiles;

namespace Services.Components.Configuration.Cameras
{
    public class ConfigurationErrorRepairer : IConfigurationErrorRepairer
    {
        private readonly IRecordActionRuleNameBuilder recordActionRuleNameBuilder;
        private readonly IStreamProfileService streamProfileService;
        private readonly IActionRuleService actionRuleService;
        private readonly IStreamProfileSettingsService streamProfileSettingsService;
        private readonly IConfigurationErrorValidator configurationErrorValidator;
        private readonly IStreamProfileActionRuleInstallation streamProfileActionRuleInstallation;
        private readonly IContinuousActionRuleNameSetting continuousActionRuleNameSetting;
        private readonly IMotionActionRuleNameSetting motionActionRuleNameSetting;

        public ConfigurationErrorRepairer(IRecordActionRuleNameBuilder recordActionRuleNameBuilder,
                                          IStreamProfileService streamProfileService,
                                          IActionRuleService actionRuleService,
                                          IStreamProfileSettingsService streamProfileSettingsService,
                                          IConfigurationErrorValidator configurationErrorValidator,
                                          IStreamProfileActionRuleInstallation streamProfileActionRuleInstallation,
                                          IContinuousActionRuleNameSetting continuousActionRuleNameSetting,
                                          IMotionActionRuleNameSetting motionActionRuleNameSetting)
        {
            this.recordActionRuleNameBuilder = recordActionRuleNameBuilder;
            this.streamProfileService = streamProfileService;
            this.actionRuleService = actionRuleService;
            this.streamProfileSettingsService = streamProfileSettingsService;
            this.configurationErrorValidator = configurationErrorValidator;
            this.streamProfileActionRuleInstallation = streamProfileActionRuleInstallation;
            this.continuousActionRuleNameSetting = continuousActionRuleNameSetting;
            this.motionActionRuleNameSetting = motionActionRuleNameSetting;
        }

        /// <summary>
        /// Rule repair runs only when the device already lists at least one recording action rule,
        /// because a new rule needs an existing one to supply its storage ID. With no rules, only
        /// the profile step runs.
        /// </summary>
        public async Task RepairConfigurationErrorAsync(VapixCamera camera)
        {
            Log.Info("Repairing configuration error on camera {0} video source {1}", camera, camera.VideoSourceIndex);
            try
            {
                // The profiles step comes first because the rules below are pointed at the default
                // profile names.
                await streamProfileService.CreateDefaultStreamProfilesAsync(camera, CancellationToken.None);

                var actionRules = await actionRuleService.ListAllRecordingActionRulesOnDeviceAsync(camera, CancellationToken.None);
                if (actionRules.Any())
                {
                    // Both repairs use the single list fetched above. A continuous rule created in
                    // the first step is not in that list when the motion step looks for a storage
                    // ID.
                    await RepairContinuousActionRuleAsync(camera, actionRules);
                    await RepairMotionActionRuleAsync(camera, actionRules);
                }

                Log.Info("Configuration error repaired for {0} video source {1}", camera, camera.VideoSourceIndex);
            }
            catch (VapixException e)
            {
                // Only VapixException is caught, and other exceptions reach the caller. This
                // includes the exceptions GetStorageId throws when no rule carries a usable
                // storage ID.
                Log.Warn("Failed to repair configuration error for camera {0}, video source {1}, {2}", camera, camera.VideoSourceIndex, e);
            }
        }

        /// <summary>
        /// Looks for a rule whose name equals the camera's continuous rule name, comparing
        /// case-sensitively. If none exists, it installs a default continuous configuration on the
        /// default low profile. If the rule exists and uses an accepted profile, it returns without
        /// changes. Otherwise it rewrites the rule.
        /// </summary>
        private async Task RepairContinuousActionRuleAsync(VapixCamera camera, System.Collections.Generic.IEnumerable<ActionRule> actionRules)
        {
            var continuousActionRule = actionRules.FirstOrDefault(rule => rule.Name.Equals(recordActionRuleNameBuilder.GetContinuousActionRuleName(camera)));
            if (continuousActionRule == null)
            {
                Log.Info("Creating continuous action rule for camera {0}, video source {1}", camera, camera.VideoSourceIndex);
                var storageId = GetStorageId(actionRules);
                var continuousProfileName = streamProfileSettingsService.GetDefaultLowProfileName(camera);
                await streamProfileActionRuleInstallation.CreateDefaultContinuousConfigurationAsync(camera, storageId, continuousProfileName);
                return;
            }

            // The validator accepts either default profile. A continuous rule already on the
            // default high profile is therefore left unchanged.
            if (configurationErrorValidator.IsUsingValidStreamProfile(camera, continuousActionRule)) return;

            Log.Info("Repairing continuous action rule for camera {0}, video source {1}", camera, camera.VideoSourceIndex);
            // Whatever TryUpdateActionRuleWithStreamProfile returns is written back to the device
            // as a one-element batch.
            var repairedContinuousActionRule = actionRuleService.TryUpdateActionRuleWithStreamProfile(camera, continuousActionRule, streamProfileSettingsService.GetDefaultLowProfileName(camera));
            await actionRuleService.UpdateActionRulesAsync(camera, new[] { repairedContinuousActionRule }, CancellationToken.None);
        }

        /// <summary>
        /// Follows the continuous repair, but uses the motion rule name and the default high
        /// profile. The literal false is passed straight through to the motion installer.
        /// </summary>
        private async Task RepairMotionActionRuleAsync(VapixCamera camera, System.Collections.Generic.IEnumerable<ActionRule> actionRules)
        {
            var motionActionRule = actionRules.FirstOrDefault(rule => rule.Name.Equals(recordActionRuleNameBuilder.GetMotionActionRuleName(camera)));
            if (motionActionRule == null)
            {
                Log.Info("Creating motion action rule for camera {0}, video source {1}", camera, camera.VideoSourceIndex);
                var storageId = GetStorageId(actionRules);
                var motionProfileName = streamProfileSettingsService.GetDefaultHighProfileName(camera);
                await streamProfileActionRuleInstallation.CreateDefaultMotionConfigurationAsync(camera, storageId, motionProfileName, false);
                return;
            }

            if (configurationErrorValidator.IsUsingValidStreamProfile(camera, motionActionRule)) return;

            Log.Info("Repairing motion action rule for camera {0}, video source {1}", camera, camera.VideoSourceIndex);
            var repairedMotionActionRule = actionRuleService.TryUpdateActionRuleWithStreamProfile(camera, motionActionRule, streamProfileSettingsService.GetDefaultHighProfileName(camera));
            await actionRuleService.UpdateActionRulesAsync(camera, new[] { repairedMotionActionRule }, CancellationToken.None);
        }

        /// <summary>
        /// Returns the storage ID of the first rule whose name starts with either configured
        /// prefix, using an ordinal, case-sensitive match. This lets a newly created rule record to
        /// the same storage as an existing one.
        /// </summary>
        private string GetStorageId(System.Collections.Generic.IEnumerable<ActionRule> actionRules)
        {
            var actionRule = actionRules.FirstOrDefault(rule => rule.Name.StartsWith(continuousActionRuleNameSetting.Value, StringComparison.Ordinal) || rule.Name.StartsWith(motionActionRuleNameSetting.Value, StringComparison.Ordinal));

            // No rule with either prefix means there is nowhere to copy a storage ID from, so it
            // throws.
            if (actionRule == null)
            {
                throw new VapixException("New default action rule could not be created");
            }

            // Only the V1 RecordToLocalStorage action and the V2 RecordToLocalStorageUnlimited
            // action are read for a storage ID. Any other action type on the first matching rule
            // throws, even if a later rule would match.
            if (actionRule.Action is Telvonex.Vapix.ActionRules.Actions.V1.RecordToLocalStorage)
            {
                var defaultAction = actionRule.Action as Telvonex.Vapix.ActionRules.Actions.V1.RecordToLocalStorage;
                return defaultAction.StorageId;
            }

            if (actionRule.Action is Telvonex.Vapix.ActionRules.Actions.V2.RecordToLocalStorageUnlimited)
            {
                var defaultAction = actionRule.Action as Telvonex.Vapix.ActionRules.Actions.V2.RecordToLocalStorageUnlimited;
                return defaultAction.StorageId;
            }
            throw new VapixException("Could not locate the correct storage ID");
        }
    }
}
