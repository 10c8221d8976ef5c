/*
 * Converts between a video source's recording rules on the camera and ScheduledRecordConfiguration
 * objects. Reading picks the rules named as that source's continuous or motion rule and maps their
 * record action and conditions into configurations. Writing fetches the camera's event
 * descriptions and action template ids, builds one rule with the record rule builder, sends it
 * through the action rule service, then refreshes the low stream rules. The parameters overload
 * can also switch the low rule afterwards. Every camera call here passes CancellationToken.None,
 * so none can be cancelled from this class.
 */
namespace Services.Components.RecordConfiguration.Private
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix.ActionRules;
    using Telvonex.Vapix.ActionRules.Actions.V1;
    using Telvonex.Vapix.ActionRules.Actions.V2;

    using Services.Components.Cameras;
    using Services.Components.MotionDetection.Vmd;

    /// <summary>
    /// A recording rule of a video source is the rule named by the record rule name builder; its
    /// record action gives the storage, buffers and profile, its first condition the motion kind.
    /// </summary>
    internal class ScheduledRecordingService : IScheduledRecordingService
    {
        #region Dependencies

        private readonly IActionRuleClient actionRuleClient;
        private readonly IActionRuleService actionRuleService;
        private readonly IRecordActionRuleBuilder recordActionRuleBuilder;
        private readonly IRecordActionRuleNameBuilder recordActionRuleNameBuilder;
        private readonly IRecordActionRuleParser recordActionRuleParser;

        #endregion

        public ScheduledRecordingService(IActionRuleClient actionRuleClient, IActionRuleService actionRuleService, IRecordActionRuleBuilder recordActionRuleBuilder, IRecordActionRuleNameBuilder recordActionRuleNameBuilder, IRecordActionRuleParser recordActionRuleParser)
        {
            this.actionRuleClient = actionRuleClient;
            this.actionRuleService = actionRuleService;
            this.recordActionRuleBuilder = recordActionRuleBuilder;
            this.recordActionRuleNameBuilder = recordActionRuleNameBuilder;
            this.recordActionRuleParser = recordActionRuleParser;
        }

        /// <summary>
        /// Because of yield return this runs lazily: the null check and the name lookups happen
        /// only when the result is first enumerated, not at the call.
        /// </summary>
        public IEnumerable<ScheduledRecordConfiguration> ParseActionRulesToRecordConfigurations(IEnumerable<ActionRule> actionRules, int videoSourceIndex, bool isMultiplePortDevice, bool isMultipleViewDevice)
        {
            Parameter.RequiresNotNull(actionRules, "actionRules");

            var continuousName = this.recordActionRuleNameBuilder.GetContinuousActionRuleName(videoSourceIndex, isMultiplePortDevice, isMultipleViewDevice);
            var motionName = this.recordActionRuleNameBuilder.GetMotionActionRuleName(videoSourceIndex, isMultiplePortDevice, isMultipleViewDevice);
            // Rules with duplicated names each yield their own configuration. If the continuous
            // and motion names were equal, every match would count as continuous.
            foreach (var rule in actionRules.Where(r => r.Name == continuousName || r.Name == motionName))
            {
                var v1 = rule.Action as RecordToLocalStorage;
                var v2 = rule.Action as RecordToLocalStorageUnlimited;
                // Rules without a V1 or V2 record action are logged and skipped, so the result can
                // have fewer entries than matching rules.
                if (v1 == null && v2 == null)
                {
                    Log.Warn("Rule {0} does not record", rule.Name);
                    continue;
                }

                // Only the continuous name gives Continuous; any other matching rule is the motion
                // rule, and its kind comes from its first condition.
                var type = rule.Name == continuousName ? RecordingType.Continuous : GetMotionType(rule);
                // Storage id and buffers come from whichever action version is present, with V1
                // checked first.
                yield return new ScheduledRecordConfiguration(
                    type,
                    v1 != null ? v1.StorageId : v2.StorageId,
                    rule.IsEnabled,
                    this.recordActionRuleParser.ParseActionRuleStreamProfileName(rule),
                    rule.ScheduleIds,
                    v1 != null ? v1.PreBuffer : v2.PreBuffer,
                    v1 != null ? v1.PostBuffer : v2.PostBuffer,
                    rule.ConditionDescriptions);
            }
        }

        public async Task SetScheduledRecordConfigurationAsync(VapixCamera camera, ScheduledRecordConfiguration configuration, MotionDetectionWindow motionDetectionWindow, bool isStorageUpdated)
        {
            Parameter.RequiresNotNull(camera, "camera");
            Parameter.RequiresNotNull(configuration, "configuration");

            Log.Info("Setting {0} recording on {1}, storage updated: {2}", configuration.RecordingType, camera, isStorageUpdated);
            // Both are fetched before building so the builder gets the conditions and action
            // templates this camera offers.
            var topics = await this.actionRuleClient.GetEventDescriptionsAsync(camera, CancellationToken.None);
            var templateIds = await this.actionRuleService.GetActionRuleTemplateIdsAsync(camera, CancellationToken.None);
            // Only the first active schedule id is passed on, so a configuration with several
            // schedules writes a rule with just one of them. A null schedule list or a null window
            // gives a null id.
            var rule = this.recordActionRuleBuilder.CreateActionRule(
                camera,
                topics,
                templateIds,
                configuration.RecordingType,
                configuration.StorageId,
                configuration.StreamProfileName,
                configuration.IsEnabled,
                configuration.PreBuffer,
                configuration.PostBuffer,
                configuration.ActiveScheduleIds == null ? null : configuration.ActiveScheduleIds.FirstOrDefault(),
                motionDetectionWindow == null ? null : motionDetectionWindow.Id,
                configuration.ConditionDescriptions);

            await this.actionRuleService.UpdateActionRulesAsync(camera, new[] { rule }, CancellationToken.None);
            // The low rules are refreshed only after the recording rule has been written.
            await this.actionRuleService.UpdateLowActionRulesIfPresentAsync(camera, CancellationToken.None);
        }

        public async Task SetScheduledRecordConfigurationAsync(ScheduledRecordParameters parameters)
        {
            Parameter.RequiresNotNull(parameters, "parameters");

            await this.SetScheduledRecordConfigurationAsync(parameters.VapixDevice, parameters.ScheduledRecordConfiguration, parameters.MotionDetectionWindow, parameters.IsStorageUpdated);
            // The low rule switch runs only when the parameters say it changed, and always after
            // the recording rule has been written.
            if (parameters.HasLowSwitchChanged)
            {
                await this.actionRuleService.UpdateLowActionRuleSwitchAsync(parameters.VapixDevice, parameters.IsMultistreamingEnabled, CancellationToken.None);
            }
        }

        /// <summary>
        /// Maps the first condition's topic by exact string equality to video motion, PIR or
        /// enhanced motion. A rule with no conditions, or any other topic, becomes CustomTrigger.
        /// </summary>
        private static RecordingType GetMotionType(ActionRule rule)
        {
            var trigger = rule.ConditionDescriptions.FirstOrDefault();
            var topic = trigger == null ? null : trigger.TopicExpression;
            if (topic == RuleConditionApi.VideoMotionDetectionTopic)
            {
                return RecordingType.VideoMotion;
            }

            if (topic == RuleConditionApi.PirMotionDetectionTopic)
            {
                return RecordingType.PirMotion;
            }

            return topic == RuleConditionApi.EnhancedMotionDetectionTopic ? RecordingType.EnhancedVideoMotion : RecordingType.CustomTrigger;
        }
    }
}
