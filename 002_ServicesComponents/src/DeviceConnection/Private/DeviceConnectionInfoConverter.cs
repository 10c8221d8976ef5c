using System.Globalization;
using Telvonex.RemoteAccess.Signing;
using Services.Components.Cameras;
using Services.Components.LogInLogOut;

namespace Services.Components.DeviceConnection.Private
{
    /// <summary>
    /// This class is responsable for transforming the ConnectionInfo instance that idenfities a device to a 
    /// ConnectionInfo that can be used to connect to the device through a remote connection. 
    /// </summary>
    internal class DeviceConnectionInfoConverter : IConnectionInfoConverter
    {
        private const string RemoteAccessAddress = "{0}.{1}.{2}";
        private const int DefaultHttpPort = 80;
        
        private readonly IHashCalculator hashCalculator;
        private readonly IRemoteAccessTopLevelDomainNameSetting domainNameSetting;

        /// <param name="hashCalculator">The calculator used to calculate the hash for the remote connection.</param>
        /// <param name="domainNameSetting">The setting that contains the top level domanin of the remote connection.</param>
        public DeviceConnectionInfoConverter(IHashCalculator hashCalculator, IRemoteAccessTopLevelDomainNameSetting domainNameSetting)
        {
            this.hashCalculator = hashCalculator;
            this.domainNameSetting = domainNameSetting;
        }

        public DeviceConnectionInfo ConvertToRemote(DeviceConnectionInfo connectionInfo)
        {
            var serialNumber = connectionInfo.SerialNumber;
            // The hash and the host name both use the upper-case form, so "abc1" and "ABC1" map to
            // one address; invariant casing keeps that independent of the current culture.
            var uppercaseSerialNumber = serialNumber.ToUpperInvariant();

            var hash = hashCalculator.ComputeHash(uppercaseSerialNumber);
            // For example serial ABC1, hash h1 and domain example.net give "ABC1.h1.example.net".
            var hostAddress = string.Format(CultureInfo.InvariantCulture, RemoteAccessAddress, uppercaseSerialNumber, hash, domainNameSetting.Value);
            // Always port 80, whatever port the incoming connection info carried.
            var connectionInfoToReturn = new ConnectionInfo(hostAddress, DefaultHttpPort);

            // The original serial number, not the upper-case one, is kept for identifying the
            // device.
            return new DeviceConnectionInfo(serialNumber, connectionInfoToReturn);
        }
    }
}
