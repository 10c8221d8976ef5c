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
    ///     The members of <see cref="ActionRuleService" />.
    /// </summary>
    public interface IActionRuleService
    {
        /// <summary>
        /// Lists action rules filtering on exact name.
        /// </summary>
        /// <param name="device">Communication interface for camera.</param>
        /// <param name="actionRuleNames">The name templates that all must be included in the result.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>A list of action rules.</returns>
        Task<IList<ActionRule>> ListActionRulesFilterOnNameAsync(VapixDevice device, IList<string> actionRuleNames, CancellationToken ct);

        /// <summary>
        /// Lists all recording action rules on a device.
        /// </summary>
        /// <param name="device">Communication interface for camera.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>All groups of the service in a list.</returns>
        Task<IEnumerable<ActionRule>> ListAllRecordingActionRulesOnDeviceAsync(VapixDevice device, CancellationToken ct);

        /// <summary>
        /// Updates action rules.
        /// </summary>
        /// <param name="device">The camera.</param>
        /// <param name="actionRules">The action rules.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>An indication of whether the task was successfully completed.</returns>
        Task UpdateActionRulesAsync(VapixDevice device, IEnumerable<ActionRule> actionRules, CancellationToken ct);

        /// <summary>
        /// Disables action rules.
        /// </summary>
        /// <param name="device">The camera.</param>
        /// <param name="ruleNamesToDisable">The rule names to set disabled.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>An indication of whether the task was successfully completed.</returns>
        Task<bool> DisableActionRulesAsync(VapixDevice device, IEnumerable<string> ruleNamesToDisable, CancellationToken ct);

        /// <summary>
        /// Determines whether a low-rule is present on a device.
        /// </summary>
        /// <param name="camera">The device.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>A value indicating whether a low-rule is present.</returns>
        Task<bool> IsLowActionRulePresentAsync(VapixCamera camera, CancellationToken ct);

        /// <summary>
        /// Updates the stream profile of low actionrule on action rules, or add an actionrule if it is missing.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="isMultistreamingEnabled">Indicates whether multistreaming should be enabled.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>An indication of whether the task was completed successfully.</returns>
        Task UpdateLowActionRuleSwitchAsync(VapixCamera device, bool isMultistreamingEnabled, CancellationToken ct);

        /// <summary>
        /// Checks whether multistreaming is supported for a device.
        /// </summary>
        /// <param name="camera">The device.</param>
        /// <param name="resolutions">Sizes for video stream resolutions.</param>
        /// <param name="isStorageSet">Indicates whether storage is set for multistreaming should be enabled.</param>
        /// <returns>A value indicating whether multistreaming is supported for a device.</returns>
        bool IsMultistreamingSupported(VapixCamera camera, IEnumerable<Resolution> resolutions, bool isStorageSet);

        /// <summary>
        /// Updates low actionrules if they are present.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>An indication of whether the task was completed successfully.</returns>
        Task UpdateLowActionRulesIfPresentAsync(VapixCamera device, CancellationToken ct);

        /// <summary>
        /// Creates a clone of an action-rule with a changed stream profile.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="actionRule">The action rule to clone.</param>
        /// <param name="newStreamProfileName">The stream profile to change to.</param>
        /// <returns>A cloned action rule.</returns>
        ActionRule TryUpdateActionRuleWithStreamProfile(VapixCamera camera, ActionRule actionRule, string newStreamProfileName);

        /// <summary>
        /// Gets all action rule template IDs.
        /// </summary>
        /// <param name="device">Communication interface for camera.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>A list of strings.</returns>
        Task<IList<string>> GetActionRuleTemplateIdsAsync(VapixDevice device, CancellationToken ct);

        /// <summary>
        /// Removes action rules.
        /// </summary>
        /// <param name="device">The camera.</param>
        /// <param name="actionRules">The action rules.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>An indication of whether the task was successfully completed.</returns>
        Task RemoveActionRulesAsync(VapixDevice device, IEnumerable<ActionRule> actionRules, CancellationToken ct);

        /// <summary>
        /// Removes all acc action rules on device.
        /// </summary>
        /// <param name="device">Communication interface for camera.</param>
        /// <param name="ct">Token that can be used to interrupt the operation.</param>
        /// <returns>An indication of whether the task was successfully completed.</returns>
        Task RemoveAllAccActionRulesOnDeviceAsync(VapixDevice device, CancellationToken ct);
    }
}
