/*
 * Drives IAudioConfigurationService against a simulated camera on port 9731. It switches audio on
 * and off, then changes the simulated parameters to reach the other statuses.
 */
namespace Tests.Services.AudioConfiguration
{
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Autofac;

    using global::Services.Components.AudioConfiguration;
    using global::Services.Components.Cameras;

    using Xunit;

    public class AudioConfigurationServiceTests
    {
        [Fact]
        public async Task AudioIsTurnedOnAsAacAndOffAndItsStatusIsTold()
        {
            var simulated = TestCameras.AddFactoryCamera(9731, "ACCC91");
            // The camera reaches the simulated device through the loopback address, with the port
            // and serial number the device was added with.
            var camera = new Camera(CameraId.NewId(), "Gate", "127.0.0.1", 9731, "ACCC91", new NetworkCredential("root", "pass"), 0);
            using (var container = Container.Build())
            {
                var audio = container.Resolve<IAudioConfigurationService>();
                // A freshly added factory camera reports audio as disabled before anything has
                // been set.
                Assert.Equal(CameraAudioStatus.Disabled, await audio.GetAudioStatusAsync(camera, CancellationToken.None));

                await audio.SetAudioAsync(camera, true, CancellationToken.None);
                Assert.Equal(CameraAudioStatus.Enabled, await audio.GetAudioStatusAsync(camera, CancellationToken.None));
                // Reading the parameter straight from the simulated device shows that enabling
                // audio set the encoding to aac.
                Assert.Equal("aac", simulated.GetParameters(new[] { "AudioSource.A0.AudioEncoding" })["AudioSource.A0.AudioEncoding"]);

                await audio.SetAudioAsync(camera, false, CancellationToken.None);
                Assert.Equal(CameraAudioStatus.Disabled, await audio.GetAudioStatusAsync(camera, CancellationToken.None));
                // With firmware 5.40.1 the status becomes OldFirmware instead of Disabled, so the
                // firmware check wins over the on or off state.
                simulated.SetParameters(new System.Collections.Generic.Dictionary<string, string> { { "Properties.Firmware.Version", "5.40.1" } });
                Assert.Equal(CameraAudioStatus.OldFirmware, await audio.GetAudioStatusAsync(camera, CancellationToken.None));
                // An audio format of g711 makes the status NotSupported.
                simulated.SetParameters(new System.Collections.Generic.Dictionary<string, string> { { "Properties.Audio.Format", "g711" } });
                Assert.Equal(CameraAudioStatus.NotSupported, await audio.GetAudioStatusAsync(camera, CancellationToken.None));
            }
        }
    }
}
