namespace Services.Components.RecordConfiguration
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Actions;
    using Telvonex.Vapix.ActionRules.Actions.V1;
    using Telvonex.Vapix.ActionRules.Actions.V2;

    using Services.Components.Cameras;
    using Services.Components.StreamProfiles;

    /// <summary>
    /// Provides a class for adding or removing action rules on a device.
    /// </summary>
    public class ActionRuleService : IActionRuleService
    {
        private const char EqualSign = '=';

        private readonly IActionRuleClient actionRuleClient;
        private readonly IMotionActionRuleNameSetting motionActionRuleNameSetting;
        private readonly IContinuousActionRuleNameSetting continuousActionRuleNameSetting;
        private readonly ILowActionRuleNameSetting lowActionRuleNameSetting;
        private readonly InstallCameras.ILedActionRuleNameSetting ledActionRuleNameSetting;
        private readonly IStreamProfileSettingsService streamProfileSettingsService;
        private readonly IStreamProfileService streamProfileService;
        private readonly ILowActionNameSetting lowActionNameSetting;
        private readonly IRecordActionRuleParser recordActionRuleParser;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionRuleService"/> class.
        /// </summary>
        /// <param name="actionRuleClient">A client capable of performing operation to the device.</param>
        /// <param name="motionActionRuleNameSetting">The name the motion action rule should have.</param>
        /// <param name="continuousActionRuleNameSetting">The name the continuous action rule should have.</param>
        /// <param name="lowActionRuleNameSetting">The name the low action rule should have.</param>
        /// <param name="ledActionRuleNameSetting">The name the led action rule should have.</param>
        /// <param name="streamProfileSettingsService">The stream profile settings service to obtain default stream profiles.</param>
        /// <param name="streamProfileService">A service capable of managing stream profiles on device level.</param>
        /// <param name="lowActionNameSetting">A setting capable of supplying the name of the low action</param>
        /// <param name="recordActionRuleParser">A parser capable of reading the stream profile name of a record action rule.</param>
        public ActionRuleService(
            IActionRuleClient actionRuleClient,
            IMotionActionRuleNameSetting motionActionRuleNameSetting,
            IContinuousActionRuleNameSetting continuousActionRuleNameSetting,
            ILowActionRuleNameSetting lowActionRuleNameSetting,
            InstallCameras.ILedActionRuleNameSetting ledActionRuleNameSetting,
            IStreamProfileSettingsService streamProfileSettingsService,
            IStreamProfileService streamProfileService,
            ILowActionNameSetting lowActionNameSetting,
            IRecordActionRuleParser recordActionRuleParser)
        {
            this.actionRuleClient = actionRuleClient;
            this.motionActionRuleNameSetting = motionActionRuleNameSetting;
            this.continuousActionRuleNameSetting = continuousActionRuleNameSetting;
            this.lowActionRuleNameSetting = lowActionRuleNameSetting;
            this.ledActionRuleNameSetting = ledActionRuleNameSetting;
            this.streamProfileSettingsService = streamProfileSettingsService;
            this.streamProfileService = streamProfileService;
            this.lowActionNameSetting = lowActionNameSetting;
            this.recordActionRuleParser = recordActionRuleParser;
        }

        /// <summary>
        /// Lists action rules filtering on exact name.
        /// </summary>
        /// <param name="device">Communication interface for camera.</param>
        /// <param name="actionRuleNames">The name templates that all must be included in the result.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>A list of action rules.</returns>
        public Task<IList<ActionRule>> ListActionRulesFilterOnNameAsync(VapixDevice device, IList<string> actionRuleNames, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));
            Parameter.RequiresNotNull(actionRuleNames, nameof(actionRuleNames));

            return this.GetActionRulesByExactNameAsync(device, actionRuleNames, ct);
        }

        /// <summary>
        /// Lists all recording action rules on a device.
        /// </summary>
        /// <param name="device">Communication interface for camera.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>All groups of the service in a list.</returns>
        public async Task<IEnumerable<ActionRule>> ListAllRecordingActionRulesOnDeviceAsync(VapixDevice device, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));

            string[] actionRuleNames = { this.continuousActionRuleNameSetting.Value, this.motionActionRuleNameSetting.Value, this.lowActionRuleNameSetting.Value };
            var allActionRules = await this.actionRuleClient.ListActionRulesAsync(device, ct);

            // The match is by substring, so any rule whose name contains one of the configured
            // names is returned, not just exact matches.
            return allActionRules.Where(rule => actionRuleNames.Any(rule.Name.Contains)).ToList();
        }

        /// <summary>
        /// Updates action rules.
        /// </summary>
        /// <param name="device">The camera.</param>
        /// <param name="actionRules">The action rules.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>An indication of whether the task was successfully completed.</returns>
        public async Task UpdateActionRulesAsync(VapixDevice device, IEnumerable<ActionRule> actionRules, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));
            Parameter.RequiresNotNull(actionRules, nameof(actionRules));

            if (actionRules.Any())
            {
                Log.Info("Updates action rules on device {0}", device);
                var actionRuleNames = actionRules.Select(rule => rule.Name).ToList();
                // Rules are replaced by removing the existing ones with the same names and then
                // adding the given ones. Names that do not exist yet are simply added.
                var existingActionRules = await this.GetActionRulesByExactNameAsync(device, actionRuleNames, ct);

                // Removal must happen before adding, because rules are looked up by name and
                // duplicates would otherwise remain.
                await this.RemoveActionRulesAsync(device, existingActionRules, ct);
                await this.AddActionRulesAsync(device, actionRules, ct);
            }
        }

        /// <summary>
        /// Disables action rules.
        /// </summary>
        /// <param name="device">The camera.</param>
        /// <param name="ruleNamesToDisable">The rule names to set disabled.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>An indication of whether the task was successfully completed.</returns>
        public async Task<bool> DisableActionRulesAsync(VapixDevice device, IEnumerable<string> ruleNamesToDisable, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));
            Parameter.RequiresNotNull(ruleNamesToDisable, nameof(ruleNamesToDisable));

            IList<ActionRule> rules = await this.GetActionRulesByExactNameAsync(device, ruleNamesToDisable, ct);
            return await this.DisableActionRulesAsync(device, rules, ct);
        }

        /// <summary>
        /// Determines whether a low-rule is present on a device.
        /// </summary>
        /// <param name="camera">The device.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>A value indicating whether a low-rule is present.</returns>
        public async Task<bool> IsLowActionRulePresentAsync(VapixCamera camera, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, nameof(camera));

            var lowActionRules = await this.RetrieveLowActionRulesAsync(camera, ct);
            return lowActionRules.Any();
        }

        /// <summary>
        /// Updates the stream profile of low actionrule on action rules, or add an actionrule if it is missing.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="isMultistreamingEnabled">Indicates whether multistreaming should be enabled.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>An indication of whether the task was completed successfully.</returns>
        public async Task UpdateLowActionRuleSwitchAsync(VapixCamera device, bool isMultistreamingEnabled, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));

            if (isMultistreamingEnabled)
            {
                // When enabling, nothing happens on devices that cannot multistream, and any
                // existing low rules are left untouched.
                if (IsMultiStreamingPossibleForDevice(device))
                {
                    await this.UpdateLowActionRulesAsync(device, ct);
                }
            }
            else
            {
                // When disabling, the low rules are removed regardless of device capability.
                var existingLowRules = await this.RetrieveLowActionRulesAsync(device, ct);
                await this.RemoveActionRulesAsync(device, existingLowRules, ct);
            }
        }

        /// <summary>
        /// Checks whether multistreaming is supported for a device.
        /// </summary>
        /// <param name="camera">The device.</param>
        /// <param name="resolutions">Sizes for video stream resolutions.</param>
        /// <param name="isStorageSet">Indicates whether storage is set for multistreaming should be enabled.</param>
        /// <returns>A value indicating whether multistreaming is supported for a device.</returns>
        public bool IsMultistreamingSupported(VapixCamera camera, IEnumerable<Resolution> resolutions, bool isStorageSet)
        {
            if (isStorageSet)
            {
                // Both conditions must hold: storage must be set and at least one resolution must
                // be high enough. Empty resolutions give false.
                if (resolutions.Any(resolution => resolution.IsHighEnoughForMultistream) && IsMultiStreamingPossibleForDevice(camera))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates low actionrules if they are present.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>An indication of whether the task was completed successfully.</returns>
        public async Task UpdateLowActionRulesIfPresentAsync(VapixCamera device, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));

            if (IsMultiStreamingPossibleForDevice(device))
            {
                // Low rules are only refreshed when one already exists. No new one is created
                // here.
                bool lowRulesPresent = await this.IsLowActionRulePresentAsync(device, ct);
                if (lowRulesPresent)
                {
                    await this.UpdateLowActionRulesAsync(device, ct);
                }
            }
        }

        /// <summary>
        /// Creates a clone of an action-rule with a changed stream profile.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="actionRule">The action rule to clone.</param>
        /// <param name="newStreamProfileName">The stream profile to change to.</param>
        /// <returns>A cloned action rule.</returns>
        public ActionRule TryUpdateActionRuleWithStreamProfile(VapixCamera camera, ActionRule actionRule, string newStreamProfileName)
        {
            if (actionRule == null)
            {
                return null;
            }

            // Keeps the rule name, action name and enabled state, and changes only the stream
            // options.
            return TryUpdateActionRuleWithStreamProfile(camera, actionRule, newStreamProfileName, actionRule.Name, actionRule.Action.Name, actionRule.IsEnabled);
        }

        /// <summary>
        /// Gets all action rule template IDs.
        /// </summary>
        /// <param name="device">Communication interface for camera.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>A list of strings.</returns>
        public Task<IList<string>> GetActionRuleTemplateIdsAsync(VapixDevice device, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));
            Log.Info("Getting action template IDs.");
            return this.actionRuleClient.GetActionTemplateIdsAsync(device, ct);
        }

        /// <summary>
        /// Removes action rules.
        /// </summary>
        /// <param name="device">The camera.</param>
        /// <param name="actionRules">The action rules.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>An indication of whether the task was successfully completed.</returns>
        public async Task RemoveActionRulesAsync(VapixDevice device, IEnumerable<ActionRule> actionRules, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));
            Parameter.RequiresNotNull(actionRules, nameof(actionRules));

            foreach (var actionRule in actionRules)
            {
                Log.Info("Removing action rule {0} on {1}", actionRule.Name, device);
                await this.actionRuleClient.RemoveActionRuleAsync(device, actionRule, ct);
            }
        }

        /// <summary>
        /// Removes all acc action rules on device.
        /// </summary>
        /// <param name="device">Communication interface for camera.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>An indication of whether the task was successfully completed.</returns>
        public async Task RemoveAllAccActionRulesOnDeviceAsync(VapixDevice device, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));

            string[] recordingActionRuleNames = { this.continuousActionRuleNameSetting.Value, this.motionActionRuleNameSetting.Value, this.lowActionRuleNameSetting.Value, this.ledActionRuleNameSetting.Value };
            var allActionRules = await this.actionRuleClient.ListActionRulesAsync(device, ct);

            // Like the listing above, this matches names by substring, and it also includes the
            // LED rule name. Any rule whose name contains one of these is removed.
            IList<ActionRule> recordingActionRules = allActionRules.Where(rule => recordingActionRuleNames.Any(rule.Name.Contains)).ToList();
            await this.RemoveActionRulesAsync(device, recordingActionRules, ct);
        }

        private static bool IsMultiStreamingPossibleForDevice(VapixCamera camera)
        {
            // Multistreaming is allowed on single-view devices, and on multiple-view devices only
            // for the first video source, index 0.
            return camera.VideoSourceIndex == 0 || !camera.IsMultipleViewDevice;
        }

        private async Task UpdateLowActionRulesAsync(VapixCamera device, CancellationToken ct)
        {
            Parameter.RequiresNotNull(device, nameof(device));

            var actionRules = await this.ListAllRecordingActionRulesOnDeviceAsync(device, ct);

            // Low rules are matched by exact name, while the list above was filtered with a
            // substring match. So a rule whose name only contains the low name counts here as a
            // non-low rule.
            var existingLowActionRules = actionRules.Where(this.IsActionRuleNameLow).ToList();
            // Only enabled rules that record a default continuous or motion profile count as
            // sources for the low rule. Disabled rules and rules recording other profiles are
            // ignored.
            var existingNonLowActionRules = actionRules.Except(existingLowActionRules).Where(rule => this.IsMotionOrContinuousEnabled(device, rule)).ToList();
            var isLowActionRuleNeeded = await this.IsLowRuleNeededAsync(device, existingNonLowActionRules, ct);
            if (isLowActionRuleNeeded)
            {
                await this.EnableLowActionRulesAsync(device, existingNonLowActionRules, existingLowActionRules, ct);
            }
            else if (actionRules.Any())
            {
                await this.CreateDisabledLowActionRulesAsync(device, actionRules, ct);
            }
        }

        private static ActionRule TryUpdateActionRuleWithStreamProfile(
            VapixCamera camera,
            ActionRule actionRule,
            string newStreamProfileName,
            string newActionRuleName,
            string newActionName,
            bool isEnabled)
        {
            Parameter.RequiresNotNull(camera, nameof(camera));
            Parameter.RequiresNotNull(newStreamProfileName, nameof(newStreamProfileName));
            Parameter.RequiresNotNull(newActionRuleName, nameof(newActionRuleName));
            Parameter.RequiresNotNull(newActionName, nameof(newActionName));

            if (actionRule == null)
            {
                return null;
            }

            // Every clone gets the new profile and camera options. Pre and post buffers, storage
            // and trigger settings are copied unchanged from the source action.
            string streamOptions = BuildStreamOptions(camera, newStreamProfileName);
            Telvonex.Vapix.ActionRules.Actions.Action cloneAction = null;

            var recordToLocalStorage = actionRule.Action as RecordToLocalStorage;
            if (recordToLocalStorage != null)
            {
                cloneAction = new RecordToLocalStorage(
                    newActionName,
                    streamOptions,
                    recordToLocalStorage.PreBuffer,
                    recordToLocalStorage.PostBuffer,
                    recordToLocalStorage.IsRunningAsLongAsActive,
                    recordToLocalStorage.StorageId);
            }

            var recordToLocalStorageUnlimited = actionRule.Action as RecordToLocalStorageUnlimited;
            if (recordToLocalStorageUnlimited != null)
            {
                cloneAction = new RecordToLocalStorageUnlimited(
                    newActionName,
                    streamOptions,
                    recordToLocalStorageUnlimited.PreBuffer,
                    recordToLocalStorageUnlimited.PostBuffer,
                    recordToLocalStorageUnlimited.StorageId);
            }

            // Only the two record-to-local-storage action types can be cloned. Any other action
            // type yields null, and callers skip or log it.
            if (cloneAction == null)
            {
                return null;
            }

            return new ActionRule(
                newActionRuleName,
                isEnabled,
                cloneAction,
                actionRule.FailoverAction,
                actionRule.ActivationTimeout,
                actionRule.StartEventDescription,
                actionRule.ConditionDescriptions,
                actionRule.ScheduleIds);
        }

        private async Task<IEnumerable<ActionRule>> RetrieveLowActionRulesAsync(VapixDevice device, CancellationToken ct)
        {
            return await this.GetActionRulesByExactNameAsync(device, new[] { this.lowActionRuleNameSetting.Value }, ct);
        }

        /// <summary>
        /// The device rules are replaced by removing them and then adding them back with IsEnabled
        /// set to false. The remove must come first so the re-added rules do not clash by name with
        /// the existing ones. If an add fails after the remove, that rule is lost from the device.
        /// Returns false only when there was nothing to disable.
        /// </summary>
        private async Task<bool> DisableActionRulesAsync(
            VapixDevice device,
            IEnumerable<ActionRule> rulesToDisable,
            CancellationToken ct)
        {
            if (!rulesToDisable.Any())
            {
                return false;
            }

            // The projection is deferred and is materialized only at the add below, after the
            // removal. It copies every field of the original rule except the enabled flag.
            var actionRulesSetNotActive = rulesToDisable.Select(
                actionRule => new ActionRule(
                    actionRule.Name,
                    false,
                    actionRule.Action,
                    actionRule.FailoverAction,
                    actionRule.ActivationTimeout,
                    actionRule.StartEventDescription,
                    actionRule.ConditionDescriptions,
                    actionRule.ScheduleIds));

            await this.RemoveActionRulesAsync(device, rulesToDisable, ct);
            await this.AddActionRulesAsync(device, actionRulesSetNotActive.ToList(), ct);

            return true;
        }

        private bool IsActionRuleNameLow(ActionRule rule)
        {
            return rule.Name.Equals(this.lowActionRuleNameSetting.Value);
        }

        private bool IsActionRuleWithLowStreamProfile(ActionRule rule)
        {
            // The parsed profile name only has to contain the low profile prefix, not equal it.
            return this.recordActionRuleParser.ParseActionRuleStreamProfileName(rule).Contains(this.streamProfileSettingsService.GetDefaultLowProfileNamePrefix());
        }

        private bool IsMotionOrContinuousEnabled(VapixCamera device, ActionRule rule)
        {
            var streamProfileName = this.recordActionRuleParser.ParseActionRuleStreamProfileName(rule);
            return rule.IsEnabled && (streamProfileName == this.streamProfileSettingsService.GetDefaultContinuousProfileName(device) || streamProfileName == this.streamProfileSettingsService.GetDefaultMotionProfileName(device));
        }

        private async Task<bool> IsLowRuleNeededAsync(VapixCamera device, IEnumerable<ActionRule> enabledRules, CancellationToken ct)
        {
            // This is true when the enabled rules carry more than one distinct name, for example
            // both a continuous and a motion rule. In that case no low rule is made. On an empty
            // sequence it is false, and First is never evaluated.
            bool hasDifferentRuleNames = enabledRules.Contains(rule => rule.Name != enabledRules.First().Name);
            bool isAnyRuleLowStreamProfile = enabledRules.Any(this.IsActionRuleWithLowStreamProfile);
            // A low rule is needed only when there is exactly one kind of enabled recording rule,
            // that rule does not already record a low stream profile, and the high profile's
            // resolution is large enough. A missing high profile yields an unknown resolution,
            // which decides the result.
            if (enabledRules.Any() && !hasDifferentRuleNames && !isAnyRuleLowStreamProfile)
            {
                var maxResolution = await this.GetHighProfileResolutionAsync(device, ct);
                return maxResolution.IsHighEnoughForMultistream;
            }

            return false;
        }

        private async Task EnableLowActionRulesAsync(VapixCamera device, IEnumerable<ActionRule> enabledRules, IEnumerable<ActionRule> lowRules, CancellationToken ct)
        {
            var lowActionRules = new List<ActionRule>();
            foreach (var actionRule in enabledRules)
            {
                // The low profile name prefix is used as the stream profile name itself. The
                // source rule's enabled state is kept, and every clone gets the same low rule and
                // action names.
                var lowActionRule = TryUpdateActionRuleWithStreamProfile(device, actionRule, this.streamProfileSettingsService.GetDefaultLowProfileNamePrefix(), this.lowActionRuleNameSetting.Value, this.lowActionNameSetting.Value, actionRule.IsEnabled);
                if (lowActionRule != null)
                {
                    lowActionRules.Add(lowActionRule);
                }
            }

            // The old low rules are removed before the new ones are added. The new rules reuse the
            // low rule name, and an empty enabled set leaves the device with no low rule.
            await this.RemoveActionRulesAsync(device, lowRules, ct);
            await this.AddActionRulesAsync(device, lowActionRules, ct);
        }

        private async Task CreateDisabledLowActionRulesAsync(VapixCamera device, IEnumerable<ActionRule> actionRules, CancellationToken ct)
        {
            // This picks rules by the exact low rule name. An existing low rule is disabled in
            // place rather than created again.
            var lowRules = actionRules.Where(this.IsActionRuleNameLow).ToList();
            if (lowRules.Any())
            {
                // Only the enabled low rules are rewritten. If every one is already disabled, the
                // helper gets an empty set and does nothing.
                await this.DisableActionRulesAsync(device, lowRules.Where(rule => rule.IsEnabled), ct);
            }
            else
            {
                // With no low rule present, a disabled one is cloned from the first recording rule
                // listed. The caller must ensure the list is not empty, because First throws on an
                // empty sequence.
                var actionRule = TryUpdateActionRuleWithStreamProfile(device, actionRules.First(), this.streamProfileSettingsService.GetDefaultLowProfileNamePrefix(), this.lowActionRuleNameSetting.Value, this.lowActionNameSetting.Value, false);
                if (actionRule == null)
                {
                    Log.Warn("Cannot clone action rule");
                    return;
                }

                await this.AddActionRulesAsync(device, new[] { actionRule }, ct);
            }
        }

        private async Task AddActionRulesAsync(VapixDevice device, IEnumerable<ActionRule> actionRules, CancellationToken ct)
        {
            foreach (var actionRule in actionRules)
            {
                Log.Info("Adding action rule {0} enabled={1} on {2}", actionRule.Name, actionRule.IsEnabled, device);
                await this.actionRuleClient.AddActionRuleAsync(device, actionRule, ct);
            }
        }

        private async Task<IList<ActionRule>> GetActionRulesByExactNameAsync(VapixDevice device, IEnumerable<string> actionRuleNames, CancellationToken ct)
        {
            var allActionRules = await this.actionRuleClient.ListActionRulesAsync(device, ct);
            // Matching uses exact, case-sensitive ordinal equality. Rules are listed from the
            // device on every call.
            return allActionRules.Where(rule => actionRuleNames.Any(actionRuleName => rule.Name.Equals(actionRuleName))).ToList();
        }

        private async Task<Resolution> GetHighProfileResolutionAsync(VapixCamera device, CancellationToken ct)
        {
            var highStreamProfile = await this.streamProfileService.TryGetStreamProfileAsync(device, this.streamProfileSettingsService.GetDefaultHighProfileNamePrefix(), ct);

            return highStreamProfile == null ? Resolution.UnknownResolution : highStreamProfile.VideoResolution;
        }

        /// <summary>
        /// Builds the stream options string. For a multiple-port device, the camera number is the
        /// 1-based source index. For example, with profile "p" and index 2 the result is
        /// "streamprofile=p&amp;camera=3". Otherwise the result is "streamprofile=p" only.
        /// </summary>
        private static string BuildStreamOptions(VapixCamera device, string streamProfileName)
        {
            var streamOptions = "streamprofile" + EqualSign + streamProfileName;
            if (device.IsMultiplePortDevice)
            {
                streamOptions += '&';
                streamOptions += "camera" + EqualSign;
                streamOptions += device.VideoSourceIndex + 1;
            }

            return streamOptions;
        }
    }
}
