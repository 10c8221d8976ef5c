namespace Tests.Services.Configuration
{
    using System.Net;

    using Autofac;

    using global::Services.Components.CameraCapabilities;
    using global::Services.Components.Cameras;
    using global::Services.Components.InstallCameras;

    using Telvonex.Vapix;

    /// <summary>
    ///     A factory camera on which the client installed its stream profiles and recording rules
    ///     (SD card storage), known to the capabilities cache.
    /// </summary>
    internal static class InstalledCameras
    {
        public static Camera Add(IContainer container, int port, string serialNumber)
        {
            var simulated = TestCameras.AddFactoryCamera(port, serialNumber);
            var camera = new Camera(CameraId.NewId(), serialNumber, "127.0.0.1", port, serialNumber, new NetworkCredential("root", "pass"), 0);
            container.Resolve<IStreamProfileActionRuleInstallation>().InstallAsync(ToVapixCamera(camera), SimulatedCamera.SdCardDiskId).Wait();
            container.Resolve<ICapabilitiesService>().AddCameras(new[] { camera });
            return camera;
        }

        public static VapixCamera ToVapixCamera(Camera camera)
        {
            return CameraConvert.ToVapixCamera(camera, false, false);
        }
    }
}
