namespace Services.Components.CameraDiscovery.Private
{
    /// <summary>
    ///     BRIDGE until CameraCapabilities (issue 8) lets ExistingDeviceFilter into the build: its
    ///     answer while no camera's capabilities are known, which is that the device may be added.
    ///     Delete this file when ExistingDeviceFilter comes in.
    /// </summary>
    internal class CapabilitylessDeviceFilter : IExistingDeviceFilter
    {
        public bool IsAlreadyAdded(string serialNumber)
        {
            return true;
        }
    }
}
