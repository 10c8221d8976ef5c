/*
 * Immutable description of one discovered device: every value comes through the constructor, and
 * the setters are private.
 */
namespace Core.Components.SsdpDiscovery
{
    using System;

    public class SsdpDevice
    {
        /// <summary>
        /// Nothing is validated, so any argument may be null. The argument order differs from the
        /// property order, with modelName placed before uniqueDeviceName and addressBase, so
        /// positional callers must follow this signature.
        /// </summary>
        public SsdpDevice(string name, string manufacturer, string address, string deviceType, Uri deviceDescriptionAddress, string modelName,  string uniqueDeviceName, string addressBase, string serialNumber)
        {
            this.Name = name;
            this.Manufacturer = manufacturer;
            this.Address = address;
            this.DeviceType = deviceType;
            this.DeviceDescriptionAddress = deviceDescriptionAddress;
            this.ModelName = modelName;
            this.UniqueDeviceName = uniqueDeviceName;
            this.AddressBase = addressBase;
            this.SerialNumber = serialNumber;
        }

        public string Name { get; private set; }

        public string Manufacturer { get; private set; }

        public string Address { get; private set; }

        public string DeviceType { get; private set; }

        public Uri DeviceDescriptionAddress { get; private set; }

        public string AddressBase { get; private set; }

        public string ModelName { get; private set; }

        public string UniqueDeviceName { get; private set; }

        public string SerialNumber { get; private set; }
    }
}
