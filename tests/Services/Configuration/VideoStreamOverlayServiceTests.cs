/*
 * Writes an overlay on an installed camera through the overlay service and reads it back. It
 * checks that the text and the date and time settings come back in the client's format, while the
 * device keeps the date format in its own parameter syntax.
 */
namespace Tests.Services.Configuration
{
    using Autofac;

    using global::Services.Components.Configuration.Cameras;

    using Telvonex.Vapix;

    using Xunit;

    public class VideoStreamOverlayServiceTests
    {
        [Fact]
        public void TheOverlayWrittenIsReadBackInTheClientsDateFormat()
        {
            using (var container = Container.Build())
            {
                var camera = InstalledCameras.Add(container, 8816, "ACCE56");
                var service = container.Resolve<IVideoStreamOverlayService>();
                var configuration = container.Resolve<IConfigurationTaskBuilder>().GetCameraConfigurationAsync(camera).Result;

                // The write takes the current configuration snapshot and returns a new one, whose
                // status is checked below.
                var written = service.SetVideoStreamOverlayAsync(camera, configuration, new OverlaySettings("Gate 2", true, "DD.MM.YYYY", "12", false)).Result;
                var overlay = service.GetOverlaySettingsAsync(camera).Result;

                Assert.Equal(ConfigurationStatus.Ok, written.Status);
                Assert.Equal("Gate 2", overlay.OverlayText);
                Assert.True(overlay.ShowDateTime);
                Assert.Equal("DD.MM.YYYY", overlay.DateFormat);
                Assert.Equal("12", overlay.TimeFormat);
                // The simulated camera does not support a background colour, and the read-back
                // settings report that.
                Assert.False(overlay.BackgroundColorSupported);
                // On the device, DD.MM.YYYY is stored as %d.%m.%Y, so the service converts the
                // format when writing and again when reading.
                Assert.Equal("%d.%m.%Y", SimulatedCameras.Find(InstalledCameras.ToVapixCamera(camera)).GetParameters(new[] { "Image.OwnDateFormat" })["Image.OwnDateFormat"]);
            }
        }
    }
}
