/*
 * Exercises ICapabilitiesService and IResolutionsService against simulated cameras on local ports.
 * It covers capabilities read after a camera is added, a retry once an unreachable camera appears,
 * failure after removal, and a resolution cache that keeps its old answer until cleared. Each test
 * uses its own port, so the simulated devices do not collide.
 */
namespace Tests.Services.CameraCapabilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Services.Components.CameraCapabilities;
    using global::Services.Components.Cameras;
    using global::Services.Components.StreamProfiles;

    using Telvonex.Vapix;
    using Telvonex.Vapix.Ptz;

    using Xunit;

    public class CapabilitiesServiceTests
    {
        [Fact]
        public void ACamerasCapabilitiesAreReadOnceItIsAdded()
        {
            var simulated = TestCameras.AddFactoryCamera(8821, "ACCE61");
            // The PTZ flags are set on the simulated device before the camera is added, so the
            // first read already sees them.
            simulated.PtzCapabilities = new PtzCapabilities(true, true, false);
            // Giving the device a PIR sensitivity parameter is expected to make HasPirSupport
            // true.
            simulated.SetParameters(new Dictionary<string, string> { { "PIRSensor.Sensitivity", "50" } });
            var camera = NewCamera(8821, "ACCE61");
            using (var container = Container.Build())
            {
                var service = container.Resolve<ICapabilitiesService>();
                service.AddCameras(new[] { camera });

                var capabilities = service.GetCapabilitiesAsync(camera.Id).Result;

                Assert.Equal(1, capabilities.VideoSourceCount);
                Assert.True(capabilities.HasPtzSupport);
                Assert.True(capabilities.HasZoomSupport);
                Assert.True(capabilities.HasPirSupport);
                Assert.True(capabilities.HasApplicationSupport);
                Assert.Equal(AspectRatio.SixteenByNine, capabilities.NativeAspectRatio);
                // The factory camera lists five resolutions, the same count the resolution test
                // below reads before it changes the list.
                Assert.Equal(5, capabilities.Resolutions.Count());
            }
        }

        [Fact]
        public void AnUnreachableCameraIsRetriedUntilItAnswersAndARemovedOneFails()
        {
            var camera = NewCamera(8822, "ACCE62");
            // With no simulated device at this port, the first capabilities read fails with
            // NoContactException.
            SimulatedCameras.Remove("127.0.0.1", 8822);
            using (var container = Container.Build())
            {
                // Autofac passes the 0.5 only to a constructor parameter with the same name,
                // reconnectInterval, and the short interval keeps the retry quick.
                var service = container.Resolve<ICapabilitiesService>(new NamedParameter("reconnectInterval", 0.5));
                service.AddCameras(new[] { camera });
                var first = service.GetCapabilitiesAsync(camera.Id);

                var error = Assert.Throws<AggregateException>(() => first.Wait());
                // Once the device exists again, a later request gets the capabilities when the
                // retry reaches it.
                TestCameras.AddFactoryCamera(8822, "ACCE62");
                var retried = service.GetCapabilitiesAsync(camera.Id).Result;
                service.RemoveCameras(new[] { camera });

                Assert.IsType<NoContactException>(error.InnerException);
                Assert.Equal(1, retried.VideoSourceCount);
                // After RemoveCameras a request for the same id fails with CameraRemovedException
                // instead of NoContactException.
                Assert.IsType<CameraRemovedException>(Assert.Throws<AggregateException>(() => service.GetCapabilitiesAsync(camera.Id).Wait()).InnerException);
            }
        }

        [Fact]
        public void ResolutionsAreCachedPerAddressAndPortUntilCleared()
        {
            var simulated = TestCameras.AddFactoryCamera(8823, "ACCE63");
            var camera = NewCamera(8823, "ACCE63");
            using (var container = Container.Build())
            {
                var service = container.Resolve<IResolutionsService>();
                var device = new VapixDevice(camera.Address, camera.Port, camera.Credentials);
                // Clearing first makes the next count come from the device and not from an earlier
                // cache entry for this address and port.
                service.ClearCache(camera);

                var before = service.GetResolutionsAsync(device, 0, CancellationToken.None).Result.Count();
                simulated.SetParameters(new Dictionary<string, string> { { "Properties.Image.Resolution", "1920x1080,1280x720" } });
                // The changed parameter is not seen here, because the answer still comes from the
                // cache.
                var cached = service.GetResolutionsAsync(device, 0, CancellationToken.None).Result.Count();
                service.ClearCache(camera);

                Assert.Equal(5, before);
                Assert.Equal(5, cached);
                // After clearing, the two resolutions now set on the device are read.
                Assert.Equal(2, service.GetResolutionsAsync(device, 0, CancellationToken.None).Result.Count());
            }
        }

        /// <summary>
        /// Uses the serial number as the camera name as well, on the loopback address with the same
        /// root credentials for every camera.
        /// </summary>
        private static Camera NewCamera(int port, string serialNumber)
        {
            return new Camera(CameraId.NewId(), serialNumber, "127.0.0.1", port, serialNumber, new NetworkCredential("root", "pass"), 0);
        }
    }
}
