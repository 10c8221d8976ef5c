/*
 * Checks the VMD2 service against a camera at port 8851. An installed application is started,
 * configured with include and exclude areas, read back and stopped, and a second stop gives Error.
 * Without the application, with no camera at the port, or with a wrong password, the calls give
 * Error, NoContact and InvalidCredentials.
 */
namespace Tests.Services.MotionDetection
{
    using System.Drawing;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Xml.Linq;

    using Autofac;

    using global::Services.Components.MotionDetection.Vmd2;

    using Telvonex.Vapix;

    using Xunit;

    public class Vmd2ServiceTests
    {
        /// <summary>
        /// Both tests use this device, so each one registers its own camera at 8851 before
        /// resolving the service.
        /// </summary>
        private static readonly VapixDevice Device = new VapixDevice("127.0.0.1", 8851, new NetworkCredential("root", "pass"));

        [Fact]
        public void TheInstalledApplicationIsStartedConfiguredAndStopped()
        {
            // The application comes preinstalled with a configuration that holds one rule named
            // detection_0.
            TestCameras.AddFactoryCamera(8851, "ACCE91").InstallApplication("VideoMotionDetection", XDocument.Parse("<config><namedObjects /><rules><rule name=\"detection_0\" /></rules></config>"));
            var area = new[] { new PointF(0.5f, 0.5f), new PointF(0.5f, -0.5f), new PointF(-0.5f, -0.5f) };
            using (var container = Container.Build())
            {
                var service = container.Resolve<IVmd2Service>();

                // Results are collected first and asserted afterwards.
                var started = service.InstallAndStartAsync(Device, CancellationToken.None).Result;
                service.UpdateConfigurationAsync(Device, new Vmd2Configuration(area, new[] { new PointF(0.1f, 0.1f) }), CancellationToken.None).Wait();
                var configuration = service.GetConfigurationAsync(Device, CancellationToken.None).Result;
                var stopped = service.StopAsync(Device, CancellationToken.None).Result;

                Assert.Equal(Vmd2Status.Ok, started);
                // The include area reads back as exactly the three points written, in the same
                // order.
                Assert.Equal(area, configuration.IncludeArea.ToArray());
                Assert.Equal(new[] { new PointF(0.1f, 0.1f) }, configuration.ExcludeArea.ToArray());
                Assert.Equal(Vmd2Status.Ok, stopped);
                // A stop on an application that is already stopped gives Error.
                Assert.Equal(Vmd2Status.Error, service.StopAsync(Device, CancellationToken.None).Result);
            }
        }

        [Fact]
        public void WithoutThePackageInTheEntryAssemblyOrTheCameraTheInstallFails()
        {
            TestCameras.AddFactoryCamera(8851, "ACCE91");
            using (var container = Container.Build())
            {
                var service = container.Resolve<IVmd2Service>();

                // This camera has no application installed, and the install gives Error.
                Assert.Equal(Vmd2Status.Error, service.InstallAndStartAsync(Device, CancellationToken.None).Result);
                // Nothing listens at port 8859, so the install gives NoContact.
                Assert.Equal(Vmd2Status.NoContact, service.InstallAndStartAsync(new VapixDevice("127.0.0.1", 8859, Device.Credentials), CancellationToken.None).Result);
                // The credentials check surfaces through StopAsync as InvalidCredentials.
                Assert.Equal(Vmd2Status.InvalidCredentials, service.StopAsync(new VapixDevice("127.0.0.1", 8851, new NetworkCredential("root", "wrong")), CancellationToken.None).Result);
            }
        }
    }
}
