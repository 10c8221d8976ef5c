/*
 * Carries a single discovered device, which must not be null, as the data of a device event.
 */
using System;
using Telvonex.Core.Contracts;

namespace Core.Components.Discovery
{
    public class DiscoveredDeviceEventArgs : EventArgs
    {
        public DiscoveredDeviceEventArgs(DiscoveredDevice device)
        {
            Parameter.RequiresNotNull(device, nameof(device));
            Device = device;
        }

        public DiscoveredDevice Device { get; private set; }
    }
}
