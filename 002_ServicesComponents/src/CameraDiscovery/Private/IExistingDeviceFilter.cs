/*
 * Decides from a serial number whether a device may be added.
 */
namespace Services.Components.CameraDiscovery.Private
{
    internal interface IExistingDeviceFilter
    {
        bool CanBeAdded(string serialNumber);
    }
}
