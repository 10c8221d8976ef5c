/*
 * Reads and writes the email notification action rules for tampering and storage disruption on the
 * cameras that the camera service lists. Each public method starts one task per camera and awaits
 * them together with TaskEx.WhenAll, then returns one result per camera. Each per-camera step
 * builds a VapixDevice from the camera's address, port and credentials. It checks that the device
 * offers the SendImagesFixed action template and supports the rule type, then hands the work to
 * the tampering or disruption rule service. A VapixException is caught per camera, logged as a
 * warning and turned into a failure result, so the other cameras in the batch are still handled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.Vapix;
using Telvonex.Vapix.ActionRules;
using Telvonex.Vapix.ActionRules.Actions.V2;
using Telvonex.Vapix.ActionRules.Recipients;
using Services.Components.CameraCapabilities;
using Services.Components.Cameras;
using Services.Components.RecordConfiguration;

namespace Services.Components.EmailNotification.Private
{
    internal class EmailNotificationService : IEmailNotificationService
    {
        private readonly IActionRuleClient actionRuleClient;
        private readonly IActionRuleService actionRuleService;
        private readonly INotifyDisruptionRuleService storageDisruptionRuleService;
        private readonly INotifyTamperingRuleService tamperingRuleService;
        private readonly ICapabilitiesService capabilitiesService;
        private readonly ICameraService cameraService;
        /// <summary>
        /// Holds the motion and continuous recording rule names; the storage disruption update
        /// looks up rules with these names to find which storage the camera records to.
        /// </summary>
        private readonly IEnumerable<string> recordingRuleNames;

        public EmailNotificationService(IActionRuleClient actionRuleClient, 
            IActionRuleService actionRuleService,
            ICameraService cameraService,
            INotifyDisruptionRuleService storageDisruptionRuleService, 
            INotifyTamperingRuleService tamperingRuleService,
            IContinuousActionRuleNameSetting continuousActionRuleNameSetting,
            IMotionActionRuleNameSetting motionActionRuleNameSetting,
            ICapabilitiesService capabilitiesService)
        {
            this.actionRuleClient = actionRuleClient;
            this.actionRuleService = actionRuleService;
            this.storageDisruptionRuleService = storageDisruptionRuleService;
            this.tamperingRuleService = tamperingRuleService;
            this.capabilitiesService = capabilitiesService;
            this.cameraService = cameraService;
            this.recordingRuleNames = new List<string> { motionActionRuleNameSetting.Value, continuousActionRuleNameSetting.Value };
        }

        /// <summary>
        /// Starts one query per camera at the same time, with no deduplication by serial number.
        /// The result order follows cameraService.Cameras, because WhenAll keeps task order.
        /// </summary>
        public async Task<IEnumerable<CameraNotificationConfiguration>> ListNotificationConfigurationsAsync(CancellationToken ct)
        {
            var tasks = new List<Task<CameraNotificationConfiguration>>();
            foreach (var camera in cameraService.Cameras)
            {
                tasks.Add(GetCameraNotificationConfigurationAsync(camera, ct));
            }

            return await TaskEx.WhenAll(tasks);
        }

        public async Task<IEnumerable<EmailNotificationResult>> AddOrUpdateTamperingRulesAsync(bool isEnabled, EmailNotificationConfiguration configuration, CancellationToken ct)
        {
            var tasks = new List<Task<EmailNotificationResult>>();
            var camerasToBeUpdated = new List<Camera>();
            var resultsOfNotSupported = new List<EmailNotificationResult>();

            // Cameras that share a serial number are treated as one device, and capabilities are
            // fetched once per group from its first camera. Example: cameras with serials A, A, B
            // where A is multiview. Only the first A camera is queued, and B is queued on its own;
            // a non-multiview group queues all of its members.
            foreach (var cameraGroup in cameraService.Cameras.GroupBy(c => c.SerialNumber))
            {
                try
                {
                    // Capability lookups are awaited one group at a time and are not given the
                    // cancellation token; only the rule updates below run concurrently.
                    var capabilities = await capabilitiesService.GetCapabilitiesAsync(cameraGroup.First().Id);
                    if (capabilities.HasMultipleViews)
                    {
                        // Multiview-capable cameras have multiple VAPIX instances (virtual network
                        // interfaces) sharing one network. Since all instances can trigger the 
                        // rules on each other, a rule with the same name will be duplicated across
                        // the instances. However, we can only list (detect) data on the primary
                        // instance.
                        //
                        // To prevent the rule on each multiview-capable camera from being updated
                        // multiple times, only the primary instance is added to the list of cameras
                        // to be updated.  
                        camerasToBeUpdated.Add(cameraGroup.First());
                    }
                    else
                    {
                        camerasToBeUpdated.AddRange(cameraGroup);
                    }
                }
                catch (VapixException e)
                {
                    Log.Warn("Failed to get capabilities for {0}:{1}", cameraGroup.First().Address, e);
                    // If the capability lookup fails, every camera in the group gets a failure
                    // result and none of them is queued for an update.
                    resultsOfNotSupported.AddRange(cameraGroup.Select(camera => new EmailNotificationResult(camera.Name, false)));
                }
            }

            foreach (var camera in camerasToBeUpdated)
            {
                tasks.Add(UpdateTamperingRuleAsync(camera, isEnabled, configuration, ct));
            }

            var results = await TaskEx.WhenAll(tasks);
            // Results from the updated cameras come first and the capability failures are appended
            // after them, so the order does not match cameraService.Cameras.
            return results.Concat(resultsOfNotSupported);
        }

        public async Task<IEnumerable<EmailNotificationResult>> AddOrUpdateStorageDisruptionRulesAsync(bool isEnabled, EmailNotificationConfiguration configuration, CancellationToken ct)
        {
            // Keeps one camera per serial number whatever its capabilities, unlike the tampering
            // path, which keeps every member of a group that is not multiview.
            var uniqueCameras = cameraService.Cameras.Distinct((c1, c2) => c1.SerialNumber == c2.SerialNumber);
            var tasks = new List<Task<EmailNotificationResult>>();

            foreach (var camera in uniqueCameras)
            {
                tasks.Add(UpdateStorageDisruptionRuleAsync(camera, isEnabled, configuration, ct));
            }

            return await TaskEx.WhenAll(tasks);
        }

        /// <summary>
        /// Removal goes to every listed camera, including cameras that share a serial number, and
        /// the per-camera result comes straight from the disruption rule service.
        /// </summary>
        public async Task<IEnumerable<EmailNotificationResult>> RemoveStorageDisruptionRulesAsync(CancellationToken ct)
        {
            var tasks = new List<Task<EmailNotificationResult>>();

            foreach (var camera in cameraService.Cameras)
            {
                tasks.Add(storageDisruptionRuleService.RemoveStorageDisruptionRuleAsync(camera, ct));
            }

            return await TaskEx.WhenAll(tasks);
        }

        /// <summary>
        /// As with storage disruption removal, every listed camera is visited and the tampering
        /// rule service supplies each result.
        /// </summary>
        public async Task<IEnumerable<EmailNotificationResult>> RemoveTamperingRulesAsync(CancellationToken ct)
        {
            var tasks = new List<Task<EmailNotificationResult>>();

            foreach (var camera in cameraService.Cameras)
            {
                tasks.Add(tamperingRuleService.RemoveTamperingRuleAsync(camera, ct));
            }

            return await TaskEx.WhenAll(tasks);
        }

        /// <summary>
        /// Email counts as supported only when the device lists the SendImagesFixed template id.
        /// Any VapixException from the listing call passes up to the caller's catch block.
        /// </summary>
        private async Task<bool> IsEmailSupportedAsync(VapixDevice device, CancellationToken ct)
        {
            var actionTemplateIds = await actionRuleClient.GetActionTemplateIdsAsync(device, ct);
            return actionTemplateIds.Any(c => c.Equals(SendImagesFixed.TemplateId));
        }

        private async Task<EmailNotificationResult> UpdateStorageDisruptionRuleAsync(Camera camera, bool isEnabled, EmailNotificationConfiguration configuration, CancellationToken ct)
        {
            try
            {
                var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
                var isEmailSupported = await IsEmailSupportedAsync(device, ct);
                // Both support checks always run one after the other, even when email support is
                // already known to be missing.
                var isStorageDisruptionSupported = await storageDisruptionRuleService.IsStorageDisruptionSupportedAsync(device, ct);
                if (isEmailSupported && isStorageDisruptionSupported)
                {
                    // Looks for a motion or continuous recording rule, because the disruption rule
                    // needs the storage id that recording uses.
                    var rules = await actionRuleService.ListActionRulesFilterOnNameAsync(device, recordingRuleNames.ToList(), ct);
                    // When no recording rule exists, no disruption rule is written, yet the camera
                    // still reports success below.
                    if (rules.Any())
                    {
                        // Only the first matching recording rule is used. Its storage id is taken
                        // when its action records to local storage, limited or not; any other
                        // action type reports failure for the camera.
                        var action = rules.First().Action;
                        string storageId;
                        if (action is Telvonex.Vapix.ActionRules.Actions.V1.RecordToLocalStorage)
                        {
                            storageId = ((Telvonex.Vapix.ActionRules.Actions.V1.RecordToLocalStorage)action).StorageId;
                        }
                        else if (action is RecordToLocalStorageUnlimited)
                        {
                            storageId = ((RecordToLocalStorageUnlimited)action).StorageId;
                        }
                        else
                        {
                            return new EmailNotificationResult(camera.Name, false);
                        }

                        // The recipient data is converted from the shared configuration for each
                        // camera, and isEnabled decides whether the rule is switched on.
                        await storageDisruptionRuleService.UpdateStorageDisruptionRuleAsync(storageId, device, NotificationDataConverter.GetRecipientData(configuration), isEnabled, ct);
                    }
                }

                // True means no VapixException occurred. It is also returned when email or storage
                // disruption is unsupported and nothing was written.
                return new EmailNotificationResult(camera.Name, true);
            }
            catch (VapixException ex)
            {
                Log.Warn("Storage disruption rule on {0} could not be updated: {1}", camera.Address, ex);
            }

            return new EmailNotificationResult(camera.Name, false);
        }

        private async Task<EmailNotificationResult> UpdateTamperingRuleAsync(Camera camera, bool isEnabled, EmailNotificationConfiguration configuration, CancellationToken ct)
        {
            try
            {
                var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
                var isEmailSupported = await IsEmailSupportedAsync(device, ct);
                var isTamperingSupported = await tamperingRuleService.IsTamperingSupportedAsync(device, ct);
                if (isEmailSupported && isTamperingSupported)
                {
                    // The tampering service is given the camera rather than the device, since the
                    // tampering rule name is derived per camera.
                    await tamperingRuleService.UpdateTamperingRuleAsync(camera, NotificationDataConverter.GetRecipientData(configuration), isEnabled, ct);
                }

                // As with storage disruption, success is reported even when the support checks
                // skipped the update.
                return new EmailNotificationResult(camera.Name, true);
            }
            catch (VapixException ex)
            {
                Log.Warn("The tampering rule on {0} could not be updated: {1}", camera.Address, ex);
            }

            return new EmailNotificationResult(camera.Name, false);
        }

        private async Task<CameraNotificationConfiguration> GetCameraNotificationConfigurationAsync(Camera camera, CancellationToken ct)
        {
            // The device is built outside the try block, so only the remote calls below are
            // covered by the VapixException handler.
            var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
            try
            {
                var isEmailSupported = await IsEmailSupportedAsync(device, ct);
                if (!isEmailSupported)
                {
                    // All flags are false and no data is returned when email is unsupported; the
                    // fifth flag is set only in the catch block below.
                    return new CameraNotificationConfiguration(camera, false, false, false, false, false, null);
                }

                var isStorageDisruptionSupported = await storageDisruptionRuleService.IsStorageDisruptionSupportedAsync(device, ct);
                var isTamperingSupported = await tamperingRuleService.IsTamperingSupportedAsync(device, ct);
                // At least one of the two rule types must be supported before any rules are
                // listed.
                if (!(isStorageDisruptionSupported || isTamperingSupported))
                {
                    return new CameraNotificationConfiguration(camera, false, false, false, false, false, null);
                }

                // Listing is filtered to the camera-specific tampering rule name and the fixed
                // storage disruption rule name.
                var ruleNames = new List<string>
                {
                    tamperingRuleService.GetTamperingActionRuleName(camera),
                    NotifyDisruptionRuleService.StorageDisruptionActionRuleName
                };

                var rules = await actionRuleService.ListActionRulesFilterOnNameAsync(device, ruleNames, ct);

                // A rule counts as active only if its name matches, its recipient is SmtpExtended
                // and it is enabled. A disabled rule, or one with another recipient type, is
                // reported as not configured.
                var tamperingRule = rules.FirstOrDefault(rule => rule.Name == tamperingRuleService.GetTamperingActionRuleName(camera) && rule.Action.Recipient is SmtpExtended && rule.IsEnabled);
                var storageDisruptionRule = rules.FirstOrDefault(rule => rule.Name == NotifyDisruptionRuleService.StorageDisruptionActionRuleName && rule.Action.Recipient is SmtpExtended && rule.IsEnabled);

                SmtpExtended ruleData = null;
                // The storage disruption rule's recipient is preferred. When both rules are
                // active, the recipient data comes from the disruption rule; when neither is
                // active, null is passed to GetConfigurationData.
                if (storageDisruptionRule != null)
                {
                    ruleData = (SmtpExtended)storageDisruptionRule.Action.Recipient;
                }
                else if (tamperingRule != null)
                {
                    ruleData =(SmtpExtended)tamperingRule.Action.Recipient;
                }

                // The enabled flags come from the matched rules, and the supported flags come from
                // the device checks, so a supported rule type can still show as disabled.
                return new CameraNotificationConfiguration(
                    camera, 
                    tamperingRule != null, 
                    storageDisruptionRule != null, 
                    isTamperingSupported,
                    isStorageDisruptionSupported,
                    false,
                    NotificationDataConverter.GetConfigurationData(ruleData));
            }
            catch (VapixException ex)
            {
                Log.Warn("Unable to get camera notification configuration {0}", ex);
                // A VapixException here produces a configuration with the fifth flag set to true,
                // all other flags false and no data, which marks the camera as failed instead of
                // merely unsupported.
                return new CameraNotificationConfiguration(camera, false, false, false, false, true, null);
            }
        }
    }
}
