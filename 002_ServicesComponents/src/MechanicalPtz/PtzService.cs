/*
 * Forwards pan, tilt, zoom and preset requests for a device to the injected PTZ client, which is
 * the only state the class holds. Every method first checks its arguments. It then builds a fresh
 * VAPIX video source from the device's address, port, credentials and video source index, and
 * passes it to the matching client call. The continuous moves and the index-based preset jump pass
 * on the caller's cancellation token. The other calls use CancellationToken.None, so they cannot
 * be cancelled from here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Vapix;
using Telvonex.Vapix.Ptz;

namespace Services.Components.MechanicalPtz
{
    public class PtzService : IPtzService
    {
        /// <summary>
        /// Set once in the constructor and shared by every call.
        /// </summary>
        private readonly IPtzClient ptzClient;

        public PtzService(IPtzClient ptzClient)
        {
            this.ptzClient = ptzClient;
        }

        public Task CenterAsync(PtzDevice device, PtzCenterCoordinates centerCoordinates)
        {
            device.RequiresNotNull();
            centerCoordinates.RequiresNotNull();

            // The final flag is true only for a positive video source index: index 0 gives false,
            // index 2 gives true. Every method builds its source this same way.
            var videoSource = new VapixVideoSource(device.Address, device.Port, device.Credentials, device.VideoSourceIndex, device.VideoSourceIndex > 0);
            return ptzClient.CenterAsync(videoSource, centerCoordinates, CancellationToken.None);
        }

        public Task MoveAsync(PtzDevice device, PtzDirection direction)
        {
            device.RequiresNotNull();

            var videoSource = new VapixVideoSource(device.Address, device.Port, device.Credentials, device.VideoSourceIndex, device.VideoSourceIndex > 0);
            return ptzClient.MoveAsync(videoSource, direction, CancellationToken.None);
        }

        public Task ContinuousPanTiltMoveAsync(PtzDevice device, int panSpeed, int tiltSpeed, CancellationToken ct)
        {
            device.RequiresNotNull();

            var videoSource = new VapixVideoSource(device.Address, device.Port, device.Credentials, device.VideoSourceIndex, device.VideoSourceIndex > 0);
            return ptzClient.ContinuousPanTiltMoveAsync(videoSource, panSpeed, tiltSpeed, ct);
        }

        public Task ZoomAsync(PtzDevice device, int steps)
        {
            device.RequiresNotNull();

            var videoSource = new VapixVideoSource(device.Address, device.Port, device.Credentials, device.VideoSourceIndex, device.VideoSourceIndex > 0);
            return ptzClient.ZoomAsync(videoSource, steps, CancellationToken.None);
        }

        public async Task ContinuousZoomAsync(PtzDevice device, int zoomSpeed, CancellationToken ct)
        {
            device.RequiresNotNull();

            var videoSource = new VapixVideoSource(device.Address, device.Port, device.Credentials, device.VideoSourceIndex, device.VideoSourceIndex > 0);
            // A zero speed sends the same zero-speed request twice in a row; any other speed sends
            // it once.
            if (zoomSpeed == 0)
            {
                await ptzClient.ContinuousZoomAsync(videoSource, zoomSpeed, ct);
            }
            await ptzClient.ContinuousZoomAsync(videoSource, zoomSpeed, ct);
        }

        public async Task<IList<string>> GetPresetNamesAsync(PtzDevice device)
        {
            device.RequiresNotNull();

            var videoSource = new VapixVideoSource(device.Address, device.Port, device.Credentials, device.VideoSourceIndex, device.VideoSourceIndex > 0);
            var presetNames = await ptzClient.GetPresetNamesAsync(videoSource, CancellationToken.None);
            // The client's list is returned reversed, so names received as A, B, C reach the
            // caller as C, B, A.
            var presetNamesInCorrectOrder = presetNames.Reverse().ToList();
            return presetNamesInCorrectOrder;
        }

        public Task GotoPresetAsync(PtzDevice device, string presetName)
        {
            device.RequiresNotNull();
            presetName.RequiresNotNullOrWhiteSpace();

            var videoSource = new VapixVideoSource(device.Address, device.Port, device.Credentials, device.VideoSourceIndex, device.VideoSourceIndex > 0);
            return ptzClient.GotoPresetAsync(videoSource, presetName, CancellationToken.None);
        }

        public Task GotoPresetAsync(PtzDevice device, int presetIndex, CancellationToken ct)
        {
            device.RequiresNotNull();
            // Negative indexes are rejected before any request is built; zero is allowed.
            Parameter.Requires(presetIndex >= 0, "presetIndex cannot be less than 0.");

            var videoSource = new VapixVideoSource(device.Address, device.Port, device.Credentials, device.VideoSourceIndex, device.VideoSourceIndex > 0);
            return ptzClient.GotoPresetAsync(videoSource, presetIndex, ct);
        }
    }
}
