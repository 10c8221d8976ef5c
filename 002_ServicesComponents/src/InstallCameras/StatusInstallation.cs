/*
 * Installs an action rule on a camera so that its status LED reacts when the recording storage
 * becomes unavailable. InstallStatusAsync skips cameras that cannot record or already have a disk
 * installed, then picks the storage id and calls ChangeStatusIndicatorStorageAsync. That method
 * lists the device's rules and removes any rule with the configured LED rule name. It then queries
 * action templates and event descriptions to choose an LED action version and a disk event, and
 * adds the new rule. If LED or event support is missing, the chain ends with a completed task and
 * nothing is added.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using Telvonex.Vapix;
using Telvonex.Vapix.ActionRules;
using Telvonex.Vapix.ActionRules.Actions.V1;
using Telvonex.Vapix.ActionRules.Actions.V2;
using Telvonex.Vapix.ActionRules.Events;
using Core.Components.Settings;
using Services.Components.InstallCameras.Private;
using Services.Components.RecordConfiguration;
using Action = Telvonex.Vapix.ActionRules.Actions.Action;


namespace Services.Components.InstallCameras
{
    public class StatusInstallation : IStatusInstallation
    {
        private readonly IActionRuleClient actionRuleClient;
        /// <summary>
        /// The same configured name is used to find the old rule to remove and to name the new one,
        /// so a rename of the setting leaves rules under the previous name in place.
        /// </summary>
        private readonly ILedActionRuleNameSetting ledActionRuleNameSetting;
        private readonly IRuleConditionExistService ruleConditionService;

        public StatusInstallation(
            IActionRuleClient actionRuleClient,
            ILedActionRuleNameSetting ledActionRuleNameSetting,
            IRuleConditionExistService ruleConditionService)
        {
            this.actionRuleClient = actionRuleClient;
            this.ledActionRuleNameSetting = ledActionRuleNameSetting;
            this.ruleConditionService = ruleConditionService;
        }

        /// <exception cref="CameraInstallException">Failed to install action rule</exception>
        public async Task InstallStatusAsync(InstallCamera camera)
        {
            Parameter.RequiresNotNull(camera, "camera");

            Log.Info("Configuring action rules for status indication on camera: {0}", camera);

            // Cameras that cannot record have no storage to watch, so no rule is installed.
            if (!camera.IsRecordable)
            {
                Log.Info("The camera cannot record, ignoring");
                return;
            }

            if (camera.IsDiskAlreadyInstalled)
            {
                Log.Info("The camera has already been installed, not installing disk again");
                return;
            }

            // A true IsStorageToUseSDCard gives SD_DISK, otherwise NetworkShare, and this id
            // becomes part of the storage event condition.
            string diskId = camera.IsStorageToUseSDCard ? StatusActionRuleApi.SdDiskId : StatusActionRuleApi.NetworkShareId;

            try
            {
                await ChangeStatusIndicatorStorageAsync(camera.Address, camera.Port, camera.Credentials, diskId);
            }
            catch (VapixException exception)
            {
                string msg = String.Format(CultureInfo.InvariantCulture, "Could not list action rules for camera {0} Error: {1}", camera, exception);
                Log.Warn(msg);
                // The VapixException is kept as the inner exception, so the caller sees the single
                // exception type documented above with the device error attached.
                throw new CameraInstallException(msg, exception);
            }

            Log.Info("Status indication installed on camera {0}", camera);
        }

        /// <exception cref="VapixException">Could not list camera action rules</exception>
        public async Task ChangeStatusIndicatorStorageAsync(string address, int port, NetworkCredential credentials, string diskId)
        {
            // A new device handle is built for each call from the address, port and credentials,
            // so this method can also be called directly without an InstallCamera.
            var device = new VapixDevice(address, port, credentials);
            try
            {
                var listResult = await actionRuleClient.ListActionRulesAsync(device, System.Threading.CancellationToken.None);
                await RemoveOldAndCreateNewRuleAsync(listResult, device, diskId);
            }
            catch (VapixException exception)
            {
                string msg = string.Format(CultureInfo.InvariantCulture, "Could not list action rules for camera {0}:{1} Error: {2}", address, port, exception);
                Log.Warn(msg);
                // A bare throw keeps the original stack trace; only the log line is added here.
                throw;
            }
        }

        private Task RemoveOldAndCreateNewRuleAsync(System.Collections.Generic.IList<ActionRule> listResult, VapixDevice device, string diskId)
        {
            // FirstOrDefault picks just the first rule with a matching name, so if two rules share
            // the name, one of them is left on the camera.
            ActionRule statusOldRule = listResult.FirstOrDefault(rule => rule.Name == ledActionRuleNameSetting.Value);
            if (statusOldRule != null)
            {
                Log.Info("Action rule already exists for storage status, trying to remove and add new.");
                // Removal runs before the template query, so the new rule is only added after the
                // old one has been removed.
                return actionRuleClient.RemoveActionRuleAsync(device, statusOldRule, System.Threading.CancellationToken.None)
                    .Then(() => actionRuleClient.GetActionTemplateIdsAsync(device, System.Threading.CancellationToken.None))
                    .Then(result => AddActionRuleAsync(device, diskId, result));
            }

            // No old rule, just add new
            return actionRuleClient.GetActionTemplateIdsAsync(device, System.Threading.CancellationToken.None)
                .Then(result => AddActionRuleAsync(device, diskId, result));
        }

        private Task AddActionRuleAsync(VapixDevice device, string diskId, System.Collections.Generic.IList<string> actionTemplateIds)
        {
            // A null result means neither LED template is offered, and that case is logged and
            // ends without error.
            Action ledAction = GetLedAction(actionTemplateIds);
            if (ledAction == null)
            {
                Log.Warn("Camera {0}:{1} does not support LED actions", device.Address, device.Port);
                // A completed task is returned rather than a fault, so InstallStatusAsync still
                // logs the camera as installed.
                return TaskBuilder.FromIsCompleted();
            }

            var eventDescriptions = actionRuleClient.GetEventDescriptionsAsync(device, System.Threading.CancellationToken.None);

            return eventDescriptions
                .Then(result => CreateDiskNotAvailableRule(diskId, ledAction, result))
                .Then(actionRule => actionRule != null ? actionRuleClient.AddActionRuleAsync(device, actionRule, System.Threading.CancellationToken.None) : TaskBuilder.FromIsCompleted());
        }

        private static Action GetLedAction(System.Collections.Generic.IList<string> actionTemplateIds)
        {
            // V1 is checked first, so a camera that offers both templates gets LedActionV1.
            if (actionTemplateIds.Contains(LedControl.TemplateId))
            {
                return StatusActionRuleApi.LedActionV1;
            }

            if (actionTemplateIds.Contains(LedControlUnlimited.TemplateId))
            {
                return StatusActionRuleApi.LedActionV2;
            }

            return null;
        }

        private ActionRule CreateDiskNotAvailableRule(string diskId, Action ledAction, System.Collections.Generic.IList<Topic> eventDescriptions)
        {
            EventDescription diskNotAvailableEvent;

            // The disruption event is preferred. The availability event is the fallback, and it is
            // passed false where the disruption event is passed true.
            if (ruleConditionService.SupportsStorageDisruptionEvent(eventDescriptions))
            {
                diskNotAvailableEvent = RuleConditionApi.StorageDisruptionEvent(diskId, true);
            }
            else if (ruleConditionService.SupportsStorageAvailableEvent(eventDescriptions))
            {
                diskNotAvailableEvent = RuleConditionApi.StorageAvailableEvent(diskId, false);
            }
            else
            {
                Log.Error("No known event possibilities detected.");
                return null;
            }

            // The rule is locked, has no stop action or duration, and has one start condition, the
            // chosen disk event.
            return new ActionRule(
                name: ledActionRuleNameSetting.Value,
                isLocked: true,
                startAction: ledAction,
                stopAction: null,
                duration: null,
                doneActionStartCondition: null,
                startConditions: new[]
                {
                    diskNotAvailableEvent
                });
        }
    }
}
