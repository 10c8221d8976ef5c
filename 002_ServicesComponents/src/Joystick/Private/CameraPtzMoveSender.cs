/*
 * Builds one PtzDevice from the camera and reuses it for every movement taken from the waiter, so
 * moves reach the camera in the order they were added, and each is sent only after the previous
 * one has finished. The loop has no exit of its own. It ends through an
 * OperationCanceledException, or through any exception other than VapixException, which leaves the
 * task faulted.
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
    /// Sends each joystick movement to the camera as a continuous pan, tilt and zoom, until
    /// canceled. A move the camera refuses is logged and the next one is sent.
    /// </summary>
    internal class CameraPtzMoveSender : ICameraPtzMoveSender
    {
        #region Dependencies

        private readonly IPtzService ptzService;

        #endregion

        public CameraPtzMoveSender(IPtzService ptzService)
        {
            Parameter.RequiresNotNull(ptzService, "ptzService");

            this.ptzService = ptzService;
        }

        public async Task StartSendingCameraMovementsAsync(Camera camera, IItemWaiter<CameraMovement> movements, CancellationToken ct)
        {
            Parameter.RequiresNotNull(camera, "camera");
            Parameter.RequiresNotNull(movements, "movements");

            var device = new PtzDevice(camera.Id, camera.Address, camera.Port, camera.Credentials, camera.VideoSourceIndex);
            try
            {
                while (true)
                {
                    // TakeAsync gets no token, because ct only reaches the PTZ calls. With
                    // ItemWaiter, the loop ends here while waiting once the waiter's own token is
                    // canceled.
                    var movement = await movements.TakeAsync();
                    try
                    {
                        // Zoom is sent after pan and tilt. When the pan-tilt call throws a
                        // VapixException, the zoom of that same movement is skipped and the loop
                        // goes on to the next movement.
                        await this.ptzService.ContinuousPanTiltMoveAsync(device, movement.PanSpeed, movement.TiltSpeed, ct);
                        await this.ptzService.ContinuousZoomAsync(device, movement.ZoomSpeed, ct);
                    }
                    catch (VapixException e)
                    {
                        Log.Warn("Could not move camera {0}: {1}", camera.SerialNumber, e.Message);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Info("Stopped sending movements to camera {0}", camera.SerialNumber);
            }
        }
    }
}
