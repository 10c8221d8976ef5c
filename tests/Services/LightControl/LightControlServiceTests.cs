/*
 * Tests the light control service on two simulated factory cameras: one given light control
 * parameters, one left as shipped. It checks detection, then turning the light on with an
 * intensity and off again.
 */
namespace Tests.Services.LightControl
{
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.LightControl;

    using Xunit;

    public class LightControlServiceTests
    {
        [Fact]
        public async Task ACamerasLightIsTurnedOnAndOffAndACameraWithoutOneHasNone()
        {
            var simulated = TestCameras.AddFactoryCamera(9741, "ACCCA1");
            // These parameters give the first camera one light, L0, switched off at intensity 100.
            simulated.SetParameters(new Dictionary<string, string> { { "Properties.LightControl.LightControl", "yes" }, { "LightControl.L0.Activated", "no" }, { "LightControl.L0.Intensity", "100" } });
            TestCameras.AddFactoryCamera(9742, "ACCCA2");
            var camera = NewCamera(9741, "ACCCA1");
            using (var container = Container.Build())
            {
                var light = container.Resolve<ILightControlService>();
                Assert.True(await light.GetLightExistsAsync(camera));
                // The second camera keeps its factory parameters and so reports no light.
                Assert.False(await light.GetLightExistsAsync(NewCamera(9742, "ACCCA2")));

                await light.TurnLightOnAsync(camera, 40, CancellationToken.None);
                Assert.True(await light.IsLightOnAsync(camera, CancellationToken.None));
                // Turning on with 40 writes that intensity to L0.
                Assert.Equal("40", simulated.GetParameters(new[] { "LightControl.L0.Intensity" })["LightControl.L0.Intensity"]);

                await light.TurnLightOffAsync(camera, CancellationToken.None);
                Assert.False(await light.IsLightOnAsync(camera, CancellationToken.None));
            }
        }

        /// <summary>
        /// Builds a camera at the local host with the factory account root/pass.
        /// </summary>
        private static Camera NewCamera(int port, string serialNumber)
        {
            return new Camera(CameraId.NewId(), "Porch", "127.0.0.1", port, serialNumber, new NetworkCredential("root", "pass"), 0);
        }
    }
}
