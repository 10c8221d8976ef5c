/*
 * Sets capture frequencies through the service on two simulated factory cameras. It then reads the
 * resulting flag and frequency parameters straight from the simulated cameras.
 */
namespace Tests.Services.ImageConfiguration
{
    using System.Net;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.ImageConfiguration;

    using Telvonex.Vapix;

    using Xunit;

    public class CaptureFrequencyServiceTests
    {
        [Fact]
        public async Task TheRegionsMainsFrequencyIsSetOnceAndAMixedRegionLeavesItAsItIs()
        {
            var camera = TestCameras.AddFactoryCamera(9721, "ACCC81");
            var mixed = TestCameras.AddFactoryCamera(9722, "ACCC82");
            using (var container = Container.Build())
            {
                var service = container.Resolve<ICaptureFrequencyService>();

                // The first call on 9721 sets 60Hz and marks the frequency as set. The second
                // call, with a different value, leaves that result unchanged.
                await service.SetCaptureFrequencyAsync(Device(9721), 244);
                await service.SetCaptureFrequencyAsync(Device(9721), 94);
                // This value leaves the second camera's flag at "no" and its frequency at 50Hz.
                await service.SetCaptureFrequencyAsync(Device(9722), 122);

                Assert.Equal(new[] { "yes", "60Hz" }, Frequency(camera));
                Assert.Equal(new[] { "no", "50Hz" }, Frequency(mixed));
            }
        }

        /// <summary>
        /// Builds a fresh client for the local port with the factory account root/pass.
        /// </summary>
        private static VapixDevice Device(int port)
        {
            return new VapixDevice("127.0.0.1", port, new NetworkCredential("root", "pass"));
        }

        private static string[] Frequency(SimulatedCamera camera)
        {
            // Returns the flag first and the frequency second, matching the order of the expected
            // arrays.
            var parameters = camera.GetParameters(new[] { "System.CaptureFrequencySet", "ImageSource.I0.CaptureFrequency" });
            return new[] { parameters["System.CaptureFrequencySet"], parameters["ImageSource.I0.CaptureFrequency"] };
        }
    }
}
