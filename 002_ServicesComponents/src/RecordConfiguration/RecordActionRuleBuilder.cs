/*
 * Builds one camera action rule that records a stream to local storage. It picks a record action
 * template the device supports, then builds storage-state conditions from the device's available
 * event topics. Depending on the recording type, it puts a motion trigger in front of them or
 * swaps them for the caller's own conditions. The rule and action names come from the injected
 * name builder, and the stream options are built from the profile name and, on multi-port devices,
 * a one-based camera number.
 */
using System.Collections.Generic;
using System.Linq;
using Telvonex.Core.Contracts;
using Telvonex.Vapix;
using Telvonex.Vapix.ActionRules;
using Telvonex.Vapix.ActionRules.Actions;
using Telvonex.Vapix.ActionRules.Actions.V1;
using Telvonex.Vapix.ActionRules.Actions.V2;
using Telvonex.Vapix.ActionRules.Events;
using Services.Components.Cameras;

namespace Services.Components.RecordConfiguration
{
    public class RecordActionRuleBuilder : IRecordActionRuleBuilder
    {
        private const char EqualSign = '=';

        private readonly IRecordActionRuleNameBuilder actionRuleNameBuilder;
        private readonly IRuleConditionExistService ruleConditionExistService;

        public RecordActionRuleBuilder(IRecordActionRuleNameBuilder actionRuleNameBuilder, IRuleConditionExistService ruleConditionExistService)
        {
            this.actionRuleNameBuilder = actionRuleNameBuilder;
            this.ruleConditionExistService = ruleConditionExistService;
        }

        public ActionRule CreateActionRule(VapixCamera device, IEnumerable<Topic> availableConditions, IList<string> supportedActionTemplates, RecordingType recordingType, string diskId, string streamProfileName, bool isEnabled, int preBuffer = 0, int postBuffer = 0, string scheduleId = null, string motionDetectionWindowId = null, IEnumerable<EventDescription> currentConditionDescriptions = null)
        {
            Parameter.RequiresNotNull(diskId);
            Parameter.RequiresNotNull(streamProfileName);
            Parameter.Requires(preBuffer >= 0, "preBuffer must not be a negative number");
            Parameter.Requires(postBuffer >= 0, "postBuffer must not be a negative number");

            Action recordAction;

            // RecordToLocalStorage is checked first, so a device that lists both templates gets it
            // rather than the unlimited variant.
            if (supportedActionTemplates.Contains(RecordToLocalStorage.TemplateId))
            {
                recordAction = new RecordToLocalStorage(
                    actionRuleNameBuilder.GetActionName(recordingType),
                    BuildStreamOptions(device, streamProfileName),
                    preBuffer,
                    postBuffer,
                    true,
                    diskId);
            }
            else if (supportedActionTemplates.Contains(RecordToLocalStorageUnlimited.TemplateId))
            {
                recordAction = new RecordToLocalStorageUnlimited(
                    actionRuleNameBuilder.GetActionName(recordingType),
                    BuildStreamOptions(device, streamProfileName),
                    preBuffer,
                    postBuffer,
                    diskId);
            }
            else
            {
                // Unsupported devices fail here, before any storage-condition lookup.
                throw new VapixException("Device does not support record actions");
            }
            
            // This runs for every recording type, including custom triggers that later discard the
            // result. A device with no usable storage event therefore throws even when custom
            // conditions are given.
            var evd = CreateStorageConditions(diskId, availableConditions);

            string ruleName;
            if (recordingType == RecordingType.VideoMotion)
            {
                // Inserting at index 0 puts the motion trigger ahead of the storage conditions in
                // the rule's condition list.
                evd.Insert(0, RuleConditionApi.VideoMotionDetectionEvent(motionDetectionWindowId));
                ruleName = actionRuleNameBuilder.GetMotionActionRuleName(device.VideoSourceIndex, device.IsMultiplePortDevice, device.IsMultipleViewDevice);
            }
            else if (recordingType == RecordingType.PirMotion)
            {
                evd.Insert(0, RuleConditionApi.PirMotionDetectionEvent());
                ruleName = actionRuleNameBuilder.GetMotionActionRuleName(device.VideoSourceIndex, device.IsMultiplePortDevice, device.IsMultipleViewDevice);
            }
            else if (recordingType == RecordingType.EnhancedVideoMotion)
            {
                evd.Insert(0, RuleConditionApi.EnhancedMotionDetectionEvent());
                ruleName = actionRuleNameBuilder.GetMotionActionRuleName(device.VideoSourceIndex, device.IsMultiplePortDevice, device.IsMultipleViewDevice);
            }
            else if (recordingType == RecordingType.Continuous)
            {
                // Continuous rules keep only the storage conditions, with no motion trigger.
                ruleName = actionRuleNameBuilder.GetContinuousActionRuleName(device.VideoSourceIndex, device.IsMultiplePortDevice, device.IsMultipleViewDevice);
            }
            else  //custom trigger
            {
                // When current descriptions are given, they replace the storage conditions
                // entirely. When they are null, the rule falls back to the storage conditions
                // alone.
                if (currentConditionDescriptions != null)
                    evd = currentConditionDescriptions.ToList();

                // Custom triggers take the same rule name as the three motion types.
                ruleName = actionRuleNameBuilder.GetMotionActionRuleName(device.VideoSourceIndex, device.IsMultiplePortDevice, device.IsMultipleViewDevice);
            }

            // With no schedule id, scheduleIds stays null instead of becoming an empty list.
            IList<string> scheduleIds = null;
            if (scheduleId != null)
                scheduleIds = new List<string> { scheduleId };

            return new ActionRule(ruleName, isEnabled, recordAction, eventConditions: evd, scheduleIds: scheduleIds);
        }

        private IList<EventDescription> CreateStorageConditions(string diskId, IEnumerable<Topic> availableConditions)
        {
            
            // When the device supports the storage disruption event, that single condition is used
            // alone and the available/locked/full checks are skipped.
            if (ruleConditionExistService.SupportsStorageDisruptionEvent(availableConditions))
            {
                return new List<EventDescription> { RuleConditionApi.StorageDisruptionEvent(diskId, false) };
            }

            var evd = new List<EventDescription>();
            // Each of the three events is added on its own, so the list can hold one, two or three
            // conditions, in the order available, locked, full.
            if (ruleConditionExistService.SupportsStorageAvailableEvent(availableConditions))
            {
                evd.Add(RuleConditionApi.StorageAvailableEvent(diskId));
            }
            if (ruleConditionExistService.SupportsStorageLockedEvent(availableConditions))
            {
                evd.Add(RuleConditionApi.StorageLockedEvent(diskId, false));
            }
            if (ruleConditionExistService.SupportsStorageFullEvent(availableConditions))
            {
                evd.Add(RuleConditionApi.StorageFullEvent(diskId, false));
            }

            if (!evd.Any())
            {
                // Neither the disruption event nor any of the three separate events was found.
                throw new VapixProtocolException("No appropriate storage events to trigger on.");
            }
            return evd;
        }

        private static string BuildStreamOptions(VapixCamera device, string streamProfileName)
        {
            // For profile "Quality" on a multi-port device with VideoSourceIndex 2, this gives
            // "streamprofile=Quality&camera=3". On a single-port device it is just
            // "streamprofile=Quality".
            var options = "streamprofile" + EqualSign + streamProfileName;
            if (device.IsMultiplePortDevice)
            {
                options += "&";
                options += "camera" + EqualSign;
                // VideoSourceIndex is zero-based, and the camera option is one-based.
                options += (device.VideoSourceIndex + 1);
            }

            return options;
        }
    }
}
