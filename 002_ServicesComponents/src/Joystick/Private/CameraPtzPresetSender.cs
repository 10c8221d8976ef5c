/*
 * Takes preset indexes one at a time from the waiter and sends each to the camera only after the
 * previous goto has finished, so presets are reached in the order they were added. A
 * VapixException is logged and skipped. OperationCanceledException stops the loop quietly, and any
 * other exception leaves the task faulted.
 */
namespace Services.Components.Joystick.Private
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;

    using Services.Components.Cameras;
    using Services.Components.MechanicalPtz;

    /// <summary>
    /// Sends the camera to each preset index given, until canceled. A preset the camera does not
    /// have is logged and the next one is sent.
    /// </summary>
    internal class CameraPtzPresetSender : ICameraPtzPresetSender
    {
        #region Dependencies

        private readonly IPtzService ptzService;

        #endregion

        public CameraPtzPresetSender(IPtzService ptzService)
        {
            Parameter.RequiresNotNull(ptzService, "ptzService");

            this.ptzService = ptzService;
        }

        public async Task StartSendingGotoPresetAsync(Camera camera, IItemWaiter<int> presetIndexCollection, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");
            Parameter.RequiresNotNull(presetIndexCollection, "presetIndexCollection");

            var device = new PtzDevice(camera.Id, camera.Address, camera.Port, camera.Credentials, camera.VideoSourceIndex);
            try
            {
                while (true)
                {
                    // The waiter is not given ct. With ItemWaiter, canceling the waiter's own
                    // token is what ends the wait here, while ct only cancels a goto already in
                    // progress.
                    var presetIndex = await presetIndexCollection.TakeAsync();
                    try
                    {
                        // The index is passed on as it came, with no range check, so a negative or
                        // unknown index is left for the camera to refuse.
                        await this.ptzService.GotoPresetAsync(device, presetIndex, ct);
                    }
                    catch (VapixException e)
                    {
                        Log.Warn("Could not send camera {0} to preset {1}: {2}", camera.SerialNumber, presetIndex, e.Message);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Info("Stopped sending presets to camera {0}", camera.SerialNumber);
            }
        }
    }
}
