/*
 * Carries what was found out about a network storage device, including the share names listed on
 * it and whether listing them failed. No constructor argument is checked.
 */
namespace Services.Components.NetworkShares
{
    using System.Collections.Generic;

    public class NetworkShareDevice
    {
        /// <summary>
        /// networkShares is stored as the given reference, so a lazily built sequence is evaluated
        /// again each time NetworkShares is enumerated.
        /// </summary>
        public NetworkShareDevice(string name, string manufacturer, string address, string adminPageAddress, string hostAddress, string modelName, bool hasListNetworkSharesError, IEnumerable<string> networkShares)
        {
            Name = name;
            Manufacturer = manufacturer;
            Address = address;
            AdminPageAddress = adminPageAddress;
            HostAddress = hostAddress;
            ModelName = modelName;
            this.HasListNetworkSharesError = hasListNetworkSharesError;
            this.NetworkShares = networkShares;
        }

        public string Name
        {
            get;
            private set;
        }

        public string Manufacturer
        {
            get;
            private set;
        }

        public string Address
        {
            get;
            private set;
        }

        public string AdminPageAddress
        {
            get;
            private set;
        }


        public string HostAddress
        {
            get;
            private set;
        }

        public string ModelName
        {
            get;
            private set;
        }

        /// <summary>
        /// This is the only property with a public setter, so the error flag can be changed after
        /// the object is built.
        /// </summary>
        public bool HasListNetworkSharesError
        {
            get;
            set;
        }

        public IEnumerable<string> NetworkShares
        {
            get;
            private set;
        }
    }
}
