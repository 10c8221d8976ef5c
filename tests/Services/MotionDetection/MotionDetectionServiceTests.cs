/*
 * Checks motion detection settings on simulated factory cameras. The default window starts absent,
 * is added once, is found again by a second call and is gone after removal. Sensitivity and the
 * include and exclude windows are written and read back, and an empty exclude window clears the
 * earlier one.
 */
namespace Tests.Services.MotionDetection
{
    using System.Drawing;
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Services.Components.Cameras;
    using global::Services.Components.MotionDetection.Vmd;

    using Telvonex.Vapix;

    using Xunit;

    public class MotionDetectionServiceTests
    {
        [Fact]
        public void TheDefaultWindowIsAddedOnceFoundAndRemoved()
        {
            TestCameras.AddFactoryCamera(8852, "ACCE92");
            var source = new VapixVideoSource("127.0.0.1", 8852, new NetworkCredential("root", "pass"), 0, false);
            using (var container = Container.Build())
            {
                // Every call below runs before any assert, so all the results are captured first.
                var service = container.Resolve<IMotionDetectionService>();

                var before = service.GetDefaultMotionDetectionWindowAsync(source, CancellationToken.None).Result;
                var added = service.GetOrAddDefaultMotionDetectionWindowAsync(source, CancellationToken.None).Result;
                // The second call must find the window the first one added. Equal below shows that
                // no second window was made.
                var again = service.GetOrAddDefaultMotionDetectionWindowAsync(source, CancellationToken.None).Result;
                // Removing the default window means a later default lookup returns null again.
                service.RemoveMotionDetectionWindowAsync(source, added, CancellationToken.None).Wait();

                Assert.Null(before);
                Assert.Equal("ACC_MotionWindow", added.Name);
                Assert.False(added.IsExclude);
                Assert.Equal(added, again);
                Assert.Null(service.GetDefaultMotionDetectionWindowAsync(source, CancellationToken.None).Result);
            }
        }

        [Fact]
        public void SensitivityAndWindowsAreWrittenAndReadBack()
        {
            TestCameras.AddFactoryCamera(8853, "ACCE93");
            // Serial and port match the simulated camera added just before.
            var camera = new Camera(CameraId.NewId(), "Hall", "127.0.0.1", 8853, "ACCE93", new NetworkCredential("root", "pass"), 0);
            var include = new Rectangle(1000, 2000, 5000, 6000);
            using (var container = Container.Build())
            {
                var service = container.Resolve<IMotionDetectionService>();

                // The factory camera's settings are read first, and their sensitivity is expected
                // to be Medium.
                var initial = service.GetMotionDetectionSettingsAsync(camera, CancellationToken.None).Result;
                service.SetMotionDetectionSettingsAsync(camera, new MotionDetectionSettings(include, new Rectangle(100, 100, 300, 300), MotionDetectionSensitivity.High), CancellationToken.None).Wait();
                var written = service.GetMotionDetectionSettingsAsync(camera, CancellationToken.None).Result;
                // The include window stays the same while the exclude window is set to
                // Rectangle.Empty, which must read back as empty.
                service.SetMotionDetectionSettingsAsync(camera, new MotionDetectionSettings(include, Rectangle.Empty, MotionDetectionSensitivity.Low), CancellationToken.None).Wait();
                var final = service.GetMotionDetectionSettingsAsync(camera, CancellationToken.None).Result;

                Assert.Equal(MotionDetectionSensitivity.Medium, initial.Sensitivity);
                Assert.Equal(include, written.IncludeWindow);
                Assert.Equal(new Rectangle(100, 100, 300, 300), written.ExcludeWindow);
                Assert.Equal(MotionDetectionSensitivity.High, written.Sensitivity);
                Assert.Equal(Rectangle.Empty, final.ExcludeWindow);
                Assert.Equal(MotionDetectionSensitivity.Low, final.Sensitivity);
                // The settings that are read back keep the Camera instance that was passed in.
                Assert.Same(camera, final.Camera);
            }
        }
    }
}
