using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.ActionRules;
using Telvonex.Vapix.ActionRules.Actions.V2;
using Telvonex.Vapix.ActionRules.Recipients;
using Services.Components.Cameras;
using Services.Components.RecordConfiguration;

namespace Services.Components.EmailNotification.Private
{
    #region Using Directives

    #endregion Using Directives

    /// <summary>
    /// When a storage disruption occurs, the camera will record and send an email.
    /// The main action in the rule that is used is "Send images with fixed filename".
    /// </summary>
    internal class NotifyDisruptionRuleService : INotifyDisruptionRuleService
    {
        #region Private Fields

        /// <summary>
        /// The rule and action names are fixed, so each camera holds at most one such rule; removal
        /// finds it again by this exact name, so renaming it leaves older rules behind.
        /// </summary>
        private const string StorageDisruptionRuleName = "ACC_NotifyDisruption";
        private const string StorageDisruptionActionName = "ACC_NotifyDisruptionAction";
        /// <summary>
        /// Appended to the image request; the leading ampersand means it joins an existing query
        /// string. Only camera 1 is requested here, unlike the tampering rule, which picks the
        /// channel.
        /// </summary>
        private const string StreamOptions = "&videocodec=jpeg&camera=1";
        /// <summary>
        /// The percent fields are filled by the camera with date and time, so each mailed image
        /// gets a distinct name.
        /// </summary>
        private const string FileName = "storage_disruption_image_%F-%H-%M-%S.jpg";
        /// <summary>
        /// One image per mail, taken one unit before and one after the event.
        /// </summary>
        private const int ImagesPerMail = 1;
        private const int PreDuration = 1;
        private const int PostDuration = 1;
        // Always set maxImages to 1, it is the same restriction as the imagesPerMail. 
        // For some reason this parameter is still required.
        private const int MaxImages = 1;
        private const int QualityOfService = 0;
        private const int MaxSequenceNumber = 1;

        private readonly IActionRuleService actionRuleService;
        private readonly IActionRuleClient actionRuleClient;
        private readonly IRuleConditionExistService ruleConditionService;

        #endregion //Private Fields

        #region Constructors
        /// <summary>
        /// Component constructor
        /// </summary>
        public NotifyDisruptionRuleService(
            IActionRuleService actionRuleService,
            IActionRuleClient actionRuleClient,
            IRuleConditionExistService ruleConditionService)
        {
            this.actionRuleService = actionRuleService;
            this.actionRuleClient = actionRuleClient;
            this.ruleConditionService = ruleConditionService;
        }

        #endregion //Constructors

        #region INotifyDisruptionRuleService
        /// <summary>
        /// Exposes the fixed rule name so callers can match or filter the same rule this class
        /// creates.
        /// </summary>
        public static string StorageDisruptionActionRuleName => StorageDisruptionRuleName;

        /// <summary>
        /// Enable or disable StorageDisruption Rule to camera
        /// </summary>
        /// <param name="diskId">the disk to watch for disruptions</param>
        /// <param name="device">the camera device</param>
        /// <param name="recipient">the recipient to which the rule will be sent</param>
        /// <param name="isEnabled">if true, the rule will be enabled</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns></returns>
        public Task UpdateStorageDisruptionRuleAsync(string diskId,
            VapixDevice device, SmtpExtended recipient, bool isEnabled, CancellationToken ct)
        {
            // The action recipe is identical for every disk; only the condition below varies with
            // diskId.
            var actions = new SendImagesFixed(recipient, StorageDisruptionActionName, ImagesPerMail, PreDuration,
                           PostDuration, FileName, QualityOfService, MaxSequenceNumber, StreamOptions, MaxImages);

            var actionRules = new List<ActionRule>
            {
                new ActionRule(StorageDisruptionRuleName, isEnabled, actions,
                    conditionEvents: RuleConditionApi.StorageDisruptionEvent(diskId, true))
            };

            // Enabling and disabling both go through the same update, so a disabled rule stays on
            // the camera until RemoveStorageDisruptionRuleAsync is called.
            return actionRuleService.UpdateActionRulesAsync(device, actionRules, ct);
        }

        public async Task<bool> IsStorageDisruptionSupportedAsync(VapixDevice device,
                CancellationToken ct)
        {
            // The camera's own event list decides support, so this costs a round trip to the
            // device on every call.
            var eventDescriptions = await actionRuleClient.GetEventDescriptionsAsync(device, ct);
            return ruleConditionService.SupportsStorageDisruptionEvent(eventDescriptions);
        }

        /// <summary>
        /// Remove StorageDisruption Rule to camera
        /// </summary>
        /// <param name="camera">camera</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns>EmailNotificationResult</returns>
        public async Task<EmailNotificationResult> RemoveStorageDisruptionRuleAsync(Camera camera,
                CancellationToken ct)
        {
            try
            {
                // The device is built inside the try so that connection failures reported as
                // VapixException also yield a false result instead of throwing.
                var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);

                var filterNames = new List<string> {StorageDisruptionActionRuleName};
                var actionRules = await actionRuleService
                    .ListActionRulesFilterOnNameAsync(device, filterNames, ct);

                // An empty list means nothing to remove and still counts as success.
                foreach (var actionRule in actionRules)
                {
                    await actionRuleClient.RemoveActionRuleAsync(device, actionRule, ct);
                }

                return new EmailNotificationResult(camera.Name, true);
            }
            catch (VapixException e)
            {
                // Only VapixException is caught; cancellation and other errors still propagate to
                // the caller.
                Log.Warn("Storage disruption rule on {0} could not be removed: {1}",
                    camera.Address, e);
                return new EmailNotificationResult(camera.Name, false);
            }
        }
        #endregion //INotifyDisruptionRuleService
    }
}
