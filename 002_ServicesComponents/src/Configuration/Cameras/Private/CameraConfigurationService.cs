/*
 * For each distinct device, lists its recording rules, keeps the enabled ones and hands them back
 * to UpdateActionRulesAsync; devices are handled one after another, each awaited before the next.
 */
namespace Services.Components.Configuration.Cameras.Private
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;

    using Services.Components.Cameras;
    using Services.Components.RecordConfiguration;

    /// <summary>
    /// Restarts recording by putting each enabled recording rule back on the device (removed and
    /// added again), so the recordings go on with the camera's new clock.
    /// </summary>
    internal class CameraConfigurationService : ICameraConfigurationService
    {
        #region Dependencies

        private readonly IActionRuleService actionRuleService;

        #endregion

        public CameraConfigurationService(IActionRuleService actionRuleService)
        {
            this.actionRuleService = actionRuleService;
        }

        public async Task RestartRecordingRulesAsync(IEnumerable<Camera> cameras)
        {
            Parameter.RequiresNotNull(cameras, "cameras");

            // Cameras sharing an address and port count as one device; two views of one device at
            // the same address and port are visited once, through the first of them.
            foreach (var camera in cameras.Distinct((first, second) => first.Address == second.Address && first.Port == second.Port))
            {
                var device = CameraConvert.ToVapixDevice(camera);
                try
                {
                    var rules = await this.actionRuleService.ListAllRecordingActionRulesOnDeviceAsync(device, CancellationToken.None);
                    // Disabled rules are left out, so they are not passed to the update.
                    var enabledRules = rules.Where(rule => rule.IsEnabled).ToList();
                    Log.Info("Restarting {0} recording rules on {1}", enabledRules.Count, camera);
                    await this.actionRuleService.UpdateActionRulesAsync(device, enabledRules, CancellationToken.None);
                }
                catch (VapixException e)
                {
                    // Only a VapixException is absorbed and the loop goes on with the next device;
                    // any other exception ends the loop and faults the returned task.
                    Log.Warn("Could not restart the recording rules of {0}: {1}", camera, e);
                }
            }
        }
    }
}
