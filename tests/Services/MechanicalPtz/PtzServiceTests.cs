/*
 * Drives a simulated PTZ camera through the PTZ service: centering on a picture point, stepping,
 * zooming, continuous moves, and presets by name and by number. After each step it reads the
 * camera's pan, tilt, zoom or speeds back.
 */
namespace Tests.Services.MechanicalPtz
{
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.MechanicalPtz;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Ptz;

    using Tests.Services.MediaStreaming;

    using Xunit;

    public class PtzServiceTests
    {
        [Fact]
        public async Task TheCameraCentersMovesZoomsAndGoesToItsPresets()
        {
            var camera = TestCameras.AddFactoryCamera(9131, "ACCC00009131");
            camera.PtzCapabilities = new PtzCapabilities(true, true, false);
            camera.AddPtzPreset("Door", 0, 0, 1);
            camera.AddPtzPreset("Window", 90, -30, 2000);
            using (var container = Container.Build())
            {
                var service = container.Resolve<IPtzService>();
                var device = new PtzDevice(CameraId.NewId(), "127.0.0.1", 9131, RecordingCamera.Credentials, 0);

                // The point (480, 120) in a 640x480 picture lies right of and above the centre,
                // and the camera ends at pan 15, tilt 11.25.
                await service.CenterAsync(device, new PtzCenterCoordinates(480, 120, 640, 480));
                Assert.Equal(new[] { 15, 11.25 }, new[] { camera.Pan, camera.Tilt });
                await service.MoveAsync(device, PtzDirection.Left);
                await service.ZoomAsync(device, 4999);
                // A left step takes pan from 15 to -15 and leaves tilt alone. The zoom request of
                // 4999 is read back as 5000.
                Assert.Equal(new[] { -15, 11.25, 5000 }, new[] { camera.Pan, camera.Tilt, camera.Zoom });

                await service.ContinuousPanTiltMoveAsync(device, 40, -20, CancellationToken.None);
                await service.ContinuousZoomAsync(device, -10, CancellationToken.None);
                // Continuous moves only set speeds: pan 40, tilt -20, zoom -10.
                Assert.Equal(new[] { 40, -20, -10 }, new[] { camera.PanSpeed, camera.TiltSpeed, camera.ZoomSpeed });
                Thread.Sleep(50);
                await service.ContinuousPanTiltMoveAsync(device, 0, 0, CancellationToken.None);
                await service.ContinuousZoomAsync(device, 0, CancellationToken.None);
                // After 50 ms of motion, the zero speeds stop the camera. Each axis has moved in
                // the direction of its speed: pan up from -15, tilt down from 11.25, zoom down
                // from 5000.
                Assert.True(camera.Pan > -15 && camera.Tilt < 11.25 && camera.Zoom < 5000);

                // Preset names come back in the order the presets were added.
                Assert.Equal(new[] { "Door", "Window" }, await service.GetPresetNamesAsync(device));
                await service.GotoPresetAsync(device, "Window");
                Assert.Equal(new[] { 90, -30, 2000.0 }, new[] { camera.Pan, camera.Tilt, camera.Zoom });
                // Preset number 0 lands on the Door position (0, 0, 1), the first preset added.
                await service.GotoPresetAsync(device, 0, CancellationToken.None);
                Assert.Equal(new[] { 0, 0, 1.0 }, new[] { camera.Pan, camera.Tilt, camera.Zoom });
                // A preset name the camera lacks surfaces as a VapixProtocolException.
                await Assert.ThrowsAsync<VapixProtocolException>(() => service.GotoPresetAsync(device, "Garage"));
            }
        }
    }
}
