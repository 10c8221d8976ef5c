/*
 * Works out the admin page URL for an SSDP device by falling back through its addresses in turn.
 */
namespace Services.Components.NetworkShares
{
    using System.IO;
    using Telvonex.Core.Contracts;
    using Core.Components.SsdpDiscovery;

    internal class AdminPageHelper : IAdminPageHelper
    {
        public string GetAdminPage(SsdpDevice device)
        {
            Parameter.RequiresNotNull(device, "device");

            const string expectedUriSchema = "http://";

            // Address wins when it parses as an absolute URI, then AddressBase.
            if (System.Uri.TryCreate(device.Address, System.UriKind.Absolute, out var deviceAddress))
            {
                return deviceAddress.ToString();
            }

            if (System.Uri.TryCreate(device.AddressBase, System.UriKind.Absolute, out var deviceAddressBase))
            {
                return deviceAddressBase.ToString();
            }

            return Path.Combine(expectedUriSchema, device.DeviceDescriptionAddress.Host);
        }
    }
}
