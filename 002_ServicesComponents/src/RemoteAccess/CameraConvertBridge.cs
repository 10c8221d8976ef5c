namespace Services.Components.Cameras
{
    using Telvonex.Vapix;

    /// <summary>
    ///     BRIDGE until Cameras/CameraConvert.cs comes into the build (it waits for InstallCameras'
    ///     InstallCamera): its ToVapixDevice, as written there. Delete this file when it does.
    /// </summary>
    public static class CameraConvert
    {
        public static VapixDevice ToVapixDevice(Camera camera)
        {
            return new VapixDevice(camera.Address, camera.Port, camera.Credentials, VapixSecurityMode.None);
        }
    }
}
