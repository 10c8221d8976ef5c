/*
 * Contract for device discovery that hands each found device's connection info to a caller
 * callback, in filtered and unfiltered variants. It also reports whether a static network
 * interface is available.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core;
using Telvonex.Core.DependencyInjection;
using Services.Components.DeviceConnection;

namespace Services.Components.CameraDiscovery
{
    public interface IDeviceDiscoveryService
    {
        Task GetDeviceAddressesAsync(Action<DeviceConnectionInfo> deviceFoundAction, CancellationToken ct);
        Task GetDevicesUnfilteredAsync(Action<DeviceConnectionInfo> deviceFoundAction, CancellationToken ct);
        bool IsStaticNetworkInterfaceAvailable();
    }
}
