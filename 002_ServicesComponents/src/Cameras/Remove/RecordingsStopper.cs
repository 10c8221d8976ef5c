/*
 * One step in a chain of removal operations: it disables the camera's recording rules on the
 * device, then hands the camera to the next operation and returns that result. Rule names come
 * from the video source index and two capability flags. A VapixException or CameraRemovedException
 * while disabling is only logged, so removal goes on; any other exception leaves the method before
 * the next operation runs.
 */
namespace Services.Components.Cameras.Remove
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;

    using Services.Components.CameraCapabilities;
    using Services.Components.RecordConfiguration;

    /// <summary>
    /// Disables the camera's continuous and motion recording rules of its video source (and the
    /// low stream rule of source 0), then runs the next operation. A camera that cannot be reached
    /// is removed all the same.
    /// </summary>
    internal class RecordingsStopper : IRecordingsStopper
    {
        #region Dependencies

        private readonly IRemoveCameraOperation removeCameraOperation;
        private readonly IActionRuleService actionRuleService;
        private readonly IRecordActionRuleNameBuilder recordActionRuleNameBuilder;
        private readonly ILowActionRuleNameSetting lowActionRuleNameSetting;
        private readonly ICapabilitiesService capabilitiesService;

        #endregion

        public RecordingsStopper(IRemoveCameraOperation removeCameraOperation, IActionRuleService actionRuleService, IRecordActionRuleNameBuilder recordActionRuleNameBuilder, ILowActionRuleNameSetting lowActionRuleNameSetting, ICapabilitiesService capabilitiesService)
        {
            Parameter.RequiresNotNull(removeCameraOperation, "removeCameraOperation");
            this.removeCameraOperation = removeCameraOperation;
            this.actionRuleService = actionRuleService;
            this.recordActionRuleNameBuilder = recordActionRuleNameBuilder;
            this.lowActionRuleNameSetting = lowActionRuleNameSetting;
            this.capabilitiesService = capabilitiesService;
        }

        public async Task<bool> RemoveAsync(Camera cameraToRemove, CancellationToken ct)
        {
            Parameter.RequiresNotNull(cameraToRemove, "cameraToRemove");

            Log.Info("Stopping recordings of camera: {0}", cameraToRemove);
            try
            {
                // Capabilities are looked up by id; a CameraRemovedException from here is logged
                // by the second catch and the rules are left untouched.
                var capabilities = await this.capabilitiesService.GetCapabilitiesAsync(cameraToRemove.Id);
                var index = cameraToRemove.VideoSourceIndex;
                var ruleNames = new List<string>
                {
                    this.recordActionRuleNameBuilder.GetContinuousActionRuleName(index, capabilities.IsMultiplePortDevice, capabilities.HasMultipleViews),
                    this.recordActionRuleNameBuilder.GetMotionActionRuleName(index, capabilities.IsMultiplePortDevice, capabilities.HasMultipleViews)
                };
                // Only source 0 also carries the low stream rule: index 0 gives three names, index
                // 2 gives two.
                if (index == 0)
                {
                    ruleNames.Add(this.lowActionRuleNameSetting.Value);
                }

                // The device is reached at the camera's current address and port with its own
                // credentials.
                var device = new VapixDevice(cameraToRemove.Address, cameraToRemove.Port, cameraToRemove.Credentials);
                // The token reaches only this call; the capabilities lookup above does not take
                // it.
                await this.actionRuleService.DisableActionRulesAsync(device, ruleNames, ct);
            }
            catch (VapixException e)
            {
                Log.Warn("Could not stop the recordings of camera {0}: {1}", cameraToRemove, e);
            }
            catch (CameraRemovedException e)
            {
                Log.Warn("No capabilities of camera {0}, recordings not stopped: {1}", cameraToRemove, e);
            }

            // Runs whether disabling succeeded or one of the two caught exceptions was logged.
            return await this.removeCameraOperation.RemoveAsync(cameraToRemove, ct);
        }
    }
}
